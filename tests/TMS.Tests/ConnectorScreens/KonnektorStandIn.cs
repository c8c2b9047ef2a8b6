using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using TMS.Tests.Support;

namespace TMS.Tests.ConnectorScreens;

/// <summary>
/// An own process of the connector stand-in (stubs/connector) for these tests, on loopback
/// addresses of a network picked per run: .2 Secunet-type, .3 Rise-type, .4 KoCo-type, .6 Rise-type
/// for the terminal tests (which remove its terminal). Its own, so that device state changed
/// here meets no other part's tests; the classes that use it share one collection and run in turn.
/// </summary>
public static class KonnektorStandIn
{
    private static readonly string Net = $"127.{Random.Shared.Next(1, 250)}.{Random.Shared.Next(1, 250)}.";
    public static readonly string Secunet = Net + "2", Rise = Net + "3", KoCo = Net + "4", RiseTerminals = Net + "6";
    public const string Benutzer = "admin", Passwort = "Konnektor1!";
    private static readonly SemaphoreSlim Gate = new(1, 1);
    private static Process? _process;
    private static readonly StringBuilder Output = new();

    public static async Task StartAsync()
    {
        await Gate.WaitAsync();
        try
        {
            if (_process != null) return;
            var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!);
            var dll = Path.Combine(TmsProgram.RepositoryRoot, "stubs", "connector", "bin", configuration, "net10.0", "Connector.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add(dll);
            info.ArgumentList.Add("--connectors");
            info.ArgumentList.Add($"{Secunet}=SECUN,{Rise}=RISEG,{KoCo}=KOCOC,{RiseTerminals}=RISEG");
            _process = Process.Start(info)!;
            _process.OutputDataReceived += (_, e) => { lock (Output) Output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (_, e) => { lock (Output) Output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { _process.Kill(true); } catch { } };
            var until = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    using var tcp = new TcpClient();
                    await tcp.ConnectAsync(KoCo, 9443);
                    return;
                }
                catch (SocketException) when (DateTime.UtcNow < until && !_process.HasExited)
                {
                    await Task.Delay(200);
                }
                catch (SocketException)
                {
                    lock (Output) throw new InvalidOperationException("Der Konnektor-Stand-in ist nicht gestartet:\n" + Output);
                }
            }
        }
        finally
        {
            Gate.Release();
        }
    }
}
