/*
 * Runs the built web program as a child process inside a fresh network namespace, so the WireGuard
 * interfaces it brings up stay apart from the host, and gives tests an HTTP client that reaches it
 * over a Unix socket. StartAsync creates the namespace and its config directory, then starts socat
 * to forward a PostgreSQL Unix socket in a temp directory to the database server's TCP port. Only
 * then does it launch the program and wait until the program's HTTP socket file appears.
 * RestartAsync repeats the stop and start steps in the same namespace. DisposeAsync kills the
 * program, socat and every process left in the namespace, then deletes the namespace and both
 * directories.
 */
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
    /// <summary>
    /// Assigned by StartProgramAsync, which StartAsync calls right after construction; RestartAsync
    /// replaces it with a new process.
    /// </summary>
    private Process _program = null!;
    private readonly Process _socat;
    private readonly string _connectionString;
    /// <summary>
    /// Collects stdout and stderr from both event handlers under a lock; it grows across restarts
    /// and is only read for the start failure message.
    /// </summary>
    private readonly StringBuilder _output = new();

    public string Namespace { get; }
    public string ConfigDirectory => $"/etc/netns/{Namespace}/wireguard";
    public HttpClient Client { get; }
    /// <summary>
    /// Temp directory named like the namespace; it holds both the program's HTTP socket and the
    /// forwarded PostgreSQL socket, and is deleted on dispose.
    /// </summary>
    private string Directory { get; }
    private string Socket => Path.Combine(Directory, "http.sock");

    private NetnsProgram(string ns, string directory, Process socat, string connectionString)
    {
        Namespace = ns;
        Directory = directory;
        _socat = socat;
        _connectionString = connectionString;
        // Every connection ignores the requested host and port and opens the program's Unix
        // socket, so localhost in BaseAddress only fills the request line. Cookies are kept so a
        // login carries over to later calls, and redirects are not followed so LoginAsync can see
        // the redirect status itself.
        var handler = new SocketsHttpHandler
        {
            CookieContainer = new CookieContainer(),
            AllowAutoRedirect = false,
            ConnectCallback = async (_, token) =>
            {
                var s = new System.Net.Sockets.Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                await s.ConnectAsync(new UnixDomainSocketEndPoint(Socket), token);
                return new NetworkStream(s, ownsSocket: true);
            }
        };
        Client = new HttpClient(handler) { BaseAddress = new Uri("http://localhost"), Timeout = TimeSpan.FromSeconds(100) };
    }

    public static async Task<NetnsProgram> StartAsync(TmsDatabase database)
    {
        // A random suffix keeps parallel tests from sharing a namespace; the same name is reused
        // for the temp directory.
        string ns = "tmswg" + Guid.NewGuid().ToString("N")[..8];
        string directory = Path.Combine(Path.GetTempPath(), ns);
        System.IO.Directory.CreateDirectory(directory);
        // ip netns exec bind-mounts the files under /etc/netns/<ns> over /etc, so wg-quick inside
        // the namespace reads and writes its configs here.
        System.IO.Directory.CreateDirectory($"/etc/netns/{ns}/wireguard");
        await RunAsync("ip", "netns", "add", ns);
        await RunAsync("ip", "netns", "exec", ns, "ip", "link", "set", "lo", "up");

        var server = new NpgsqlConnectionStringBuilder(database.ConnectionString);
        // socat runs outside the namespace, so it can reach the server over the host network; it
        // listens at the path Npgsql derives from a directory host and port, forking one
        // connection per client.
        var socat = Process.Start(new ProcessStartInfo("socat", $"UNIX-LISTEN:{directory}/.s.PGSQL.{server.Port},fork,mode=600 TCP:{server.Host}:{server.Port}") { UseShellExecute = false })!;
        // A Host that is a directory makes Npgsql use the Unix socket there, which the namespaced
        // program can open because it shares the filesystem but not the network.
        var connection = new NpgsqlConnectionStringBuilder(database.ConnectionString) { Host = directory };
        var program = new NetnsProgram(ns, directory, socat, connection.ConnectionString);
        await program.StartProgramAsync();
        return program;
    }

    /// <summary>Stops the program and starts it again in the same namespace (its start runs Bootup again).</summary>
    public async Task RestartAsync()
    {
        await StopProgramAsync();
        // The socket file outlives the killed process; without deleting it, StartProgramAsync
        // would see it at once and return before the new process listens.
        File.Delete(Socket);
        await StartProgramAsync();
    }

    private async Task StartProgramAsync()
    {
        // BaseDirectory ends in bin/<configuration>/<tfm>/; after trimming the separator,
        // GetDirectoryName gives bin/<configuration> and GetFileName its last part, e.g. Debug, so
        // the program of the same build configuration is started.
        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!);
        var info = new ProcessStartInfo("ip")
        {
            WorkingDirectory = TmsProgram.ProjectDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        // ArgumentList passes each part unsplit, so paths with spaces survive.
        foreach (string arg in new[] { "netns", "exec", Namespace, "dotnet", Path.Combine(TmsProgram.ProjectDirectory, "bin", configuration, "net10.0", "TMS.Konnektor.dll"), "--contentRoot", TmsProgram.ProjectDirectory })
            info.ArgumentList.Add(arg);
        // Kestrel binds to the same Unix socket path that the Client's ConnectCallback opens and
        // the wait loop below watches for.
        info.Environment["ASPNETCORE_URLS"] = $"http://unix:{Socket}";
        info.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        info.Environment["TMS_DB_CONNECTION"] = _connectionString;
        _program = Process.Start(info)!;
        // Handlers are attached before BeginOutputReadLine, so no early line is lost; the final
        // null Data at end of stream is appended as an empty line.
        _program.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _program.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _program.BeginOutputReadLine();
        _program.BeginErrorReadLine();

        // Polls every 200 ms for up to 120 seconds, treating the socket file's existence as
        // readiness; an early exit or the timeout throws with everything the program printed.
        var until = DateTime.UtcNow.AddSeconds(120);
        while (!File.Exists(Socket))
        {
            if (_program.HasExited || DateTime.UtcNow > until)
            {
                lock (_output) throw new InvalidOperationException("Das Programm ist nicht gestartet:\n" + _output);
            }
            await Task.Delay(200);
        }
    }

    private async Task StopProgramAsync()
    {
        // The whole tree is killed so that processes started under the ip process end too.
        if (!_program.HasExited)
        {
            _program.Kill(entireProcessTree: true);
            await _program.WaitForExitAsync();
        }
        _program.Dispose();
    }

    /// <summary>Runs a command inside the namespace and returns its output.</summary>
    public Task<string> InNamespaceAsync(params string[] command) => RunAsync(new[] { "ip", "netns", "exec", Namespace }.Concat(command).ToArray());

    /// <summary>
    /// Fetches the login page for its antiforgery token, then posts the form; the cookie container
    /// carries the antiforgery cookie between both requests and the session cookie afterwards. If
    /// the regex finds no token, an empty value is posted and the redirect assertion fails.
    /// </summary>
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
        // Stdout and then stderr are concatenated into one string; the exit code is not checked,
        // so a failing command shows up only as text.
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
            await StopProgramAsync();
            _socat.Kill(entireProcessTree: true);
            await _socat.WaitForExitAsync();
            _socat.Dispose();
            // wireguard-go daemons of the namespace end with it
            foreach (string pid in (await RunAsync("ip", "netns", "pids", Namespace)).Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                // A listed process may already have ended; each failure is swallowed so the
                // remaining pids are still killed.
                try { Process.GetProcessById(int.Parse(pid.Trim())).Kill(); } catch { }
            }
        }
        finally
        {
            // Runs even when a stop step throws, so the namespace and both directories are removed
            // in either case.
            await RunAsync("ip", "netns", "del", Namespace);
            System.IO.Directory.Delete($"/etc/netns/{Namespace}", recursive: true);
            System.IO.Directory.Delete(Directory, recursive: true);
        }
    }
}
