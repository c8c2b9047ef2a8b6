using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using TMS.Tests.Support;

namespace TMS.Tests.WireGuard;

/// <summary>
/// The built program started inside a network namespace of its own (ip netns), so that the
/// WireGuard interfaces it brings up exist only there; the namespace's /etc/wireguard is
/// /etc/netns/&lt;ns&gt;/wireguard. The program listens on a Unix socket (Client talks to it) and
/// reaches PostgreSQL through a Unix socket that socat forwards to the server. Needs root,
/// ip, socat, wireguard-tools and wireguard-go.
/// </summary>
public sealed class NetnsProgram : IAsyncDisposable
{
    private readonly Process _program;
    private readonly Process _socat;
    private readonly StringBuilder _output = new();

    public string Namespace { get; }
    public string ConfigDirectory => $"/etc/netns/{Namespace}/wireguard";
    public HttpClient Client { get; }
    private string Directory { get; }

    private NetnsProgram(string ns, string directory, Process socat, Process program)
    {
        Namespace = ns;
        Directory = directory;
        _socat = socat;
        _program = program;
        string socket = Path.Combine(directory, "http.sock");
        var handler = new SocketsHttpHandler
        {
            CookieContainer = new CookieContainer(),
            AllowAutoRedirect = false,
            ConnectCallback = async (_, token) =>
            {
                var s = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                await s.ConnectAsync(new UnixDomainSocketEndPoint(socket), token);
                return new NetworkStream(s, ownsSocket: true);
            }
        };
        Client = new HttpClient(handler) { BaseAddress = new Uri("http://localhost"), Timeout = TimeSpan.FromSeconds(100) };
    }

    public static async Task<NetnsProgram> StartAsync(TmsDatabase database)
    {
        string ns = "tmswg" + Guid.NewGuid().ToString("N")[..8];
        string directory = Path.Combine(Path.GetTempPath(), ns);
        System.IO.Directory.CreateDirectory(directory);
        System.IO.Directory.CreateDirectory($"/etc/netns/{ns}/wireguard");
        await RunAsync("ip", "netns", "add", ns);
        await RunAsync("ip", "netns", "exec", ns, "ip", "link", "set", "lo", "up");

        var server = new NpgsqlConnectionStringBuilder(database.ConnectionString);
        var socat = Process.Start(new ProcessStartInfo("socat", $"UNIX-LISTEN:{directory}/.s.PGSQL.{server.Port},fork,mode=600 TCP:{server.Host}:{server.Port}") { UseShellExecute = false })!;
        var connection = new NpgsqlConnectionStringBuilder(database.ConnectionString) { Host = directory };

        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!);
        var info = new ProcessStartInfo("ip")
        {
            WorkingDirectory = TmsProgram.ProjectDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        foreach (string arg in new[] { "netns", "exec", ns, "dotnet", Path.Combine(TmsProgram.ProjectDirectory, "bin", configuration, "net10.0", "TMS.Konnektor.dll"), "--contentRoot", TmsProgram.ProjectDirectory })
            info.ArgumentList.Add(arg);
        info.Environment["ASPNETCORE_URLS"] = $"http://unix:{directory}/http.sock";
        info.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        info.Environment["TMS_DB_CONNECTION"] = connection.ConnectionString;
        var program = new NetnsProgram(ns, directory, socat, Process.Start(info)!);
        program._program.OutputDataReceived += (_, e) => { lock (program._output) program._output.AppendLine(e.Data); };
        program._program.ErrorDataReceived += (_, e) => { lock (program._output) program._output.AppendLine(e.Data); };
        program._program.BeginOutputReadLine();
        program._program.BeginErrorReadLine();

        var until = DateTime.UtcNow.AddSeconds(120);
        while (!File.Exists(Path.Combine(directory, "http.sock")))
        {
            if (program._program.HasExited || DateTime.UtcNow > until)
            {
                lock (program._output) throw new InvalidOperationException("Das Programm ist nicht gestartet:\n" + program._output);
            }
            await Task.Delay(200);
        }
        return program;
    }

    /// <summary>Runs a command inside the namespace and returns its output.</summary>
    public Task<string> InNamespaceAsync(params string[] command) => RunAsync(new[] { "ip", "netns", "exec", Namespace }.Concat(command).ToArray());

    public async Task LoginAsync(string benutzername, string password)
    {
        string html = await Client.GetStringAsync("/Benutzer/Login");
        string token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var response = await Client.PostAsync("/Benutzer/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Benutzername"] = benutzername,
            ["HashPw"] = password,
            ["__RequestVerificationToken"] = token
        }));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
    }

    private static async Task<string> RunAsync(params string[] command)
    {
        var info = new ProcessStartInfo(command[0]) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (string arg in command.Skip(1)) info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        string output = await process.StandardOutput.ReadToEndAsync() + await process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        return output;
    }

    public async ValueTask DisposeAsync()
    {
        Client.Dispose();
        try
        {
            foreach (var process in new[] { _program, _socat })
            {
                if (!process.HasExited)
                {
                    process.Kill(entireProcessTree: true);
                    await process.WaitForExitAsync();
                }
                process.Dispose();
            }
            // wireguard-go daemons of the namespace end with it
            foreach (string pid in (await RunAsync("ip", "netns", "pids", Namespace)).Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                try { Process.GetProcessById(int.Parse(pid.Trim())).Kill(); } catch { }
            }
        }
        finally
        {
            await RunAsync("ip", "netns", "del", Namespace);
            System.IO.Directory.Delete($"/etc/netns/{Namespace}", recursive: true);
            System.IO.Directory.Delete(Directory, recursive: true);
        }
    }
}
