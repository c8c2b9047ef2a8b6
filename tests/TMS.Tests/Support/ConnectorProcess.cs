using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace TMS.Tests.Support;

/// <summary>
/// Starts the built connector stand-in (stubs/connector) for the given "address=vendor" list and
/// waits until the given address and port answer. The process ends with the test run.
/// </summary>
public static class ConnectorProcess
{
    public static async Task<Process> StartAsync(string connectors, string readyAddress, int readyPort)
    {
        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!);
        var dll = Path.Combine(TmsProgram.RepositoryRoot, "stubs", "connector", "bin", configuration, "net10.0", "Connector.dll");
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        info.ArgumentList.Add(dll);
        info.ArgumentList.Add("--connectors");
        info.ArgumentList.Add(connectors);
        var output = new StringBuilder();
        var process = Process.Start(info)!;
        // Output handlers run on other threads, hence the lock.
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { process.Kill(true); } catch { } };
        var until = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            try
            {
                using var tcp = new TcpClient();
                // A refused connection is retried every 200 ms while the 60 s deadline holds and
                // the process is alive; otherwise the gathered output goes into the exception.
                await tcp.ConnectAsync(readyAddress, readyPort);
                return process;
            }
            catch (SocketException) when (DateTime.UtcNow < until && !process.HasExited)
            {
                await Task.Delay(200);
            }
            catch (SocketException)
            {
                lock (output) throw new InvalidOperationException("Der Konnektor-Stand-in ist nicht gestartet:\n" + output);
            }
        }
    }
}
