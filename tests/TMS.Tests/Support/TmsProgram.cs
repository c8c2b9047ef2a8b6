/*
 * Launches the built web program in a child process and gives tests an HTTP client bound to it.
 * StartAsync picks a free loopback port, passes the database connection and settings as
 * environment variables, and collects the process output under a lock. It returns once any HTTP
 * answer comes back. LoginAsync first fetches the login page for its antiforgery token; from then
 * on the client's cookie jar carries the antiforgery and session cookies to later requests.
 * DisposeAsync disposes the client and then kills the process tree.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace TMS.Tests.Support;

/// <summary>
/// The built program (TMS.Konnektor.dll) started as its own process on a free loopback port,
/// with its content root in the project folder, against the given database; settings are passed
/// as environment variables. Client keeps the cookies and does not follow redirects.
/// </summary>
public sealed class TmsProgram : IAsyncDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new();

    public HttpClient Client { get; }
    public Uri BaseAddress { get; }
    /// <summary>
    /// A snapshot taken under the same lock the output handlers write under.
    /// </summary>
    public string Output { get { lock (_output) return _output.ToString(); } }

    public static string RepositoryRoot
    {
        get
        {
            // Walks up from the test output folder until a directory contains
            // 002_TerminalManagementsystem.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "002_TerminalManagementsystem"))) dir = dir.Parent;
            return dir!.FullName;
        }
    }

    public static string ProjectDirectory => Path.Combine(RepositoryRoot, "002_TerminalManagementsystem", "src", "Konnektor");

    public static int FreePort()
    {
        // Port 0 lets the operating system choose a free port; the listener is stopped again so
        // the program can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private TmsProgram(Process process, Uri baseAddress)
    {
        _process = process;
        BaseAddress = baseAddress;
        // Redirects are not followed, so tests can assert on 302 answers and their Location
        // header. The cookie container keeps login state across requests.
        Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
        {
            BaseAddress = baseAddress,
            Timeout = TimeSpan.FromSeconds(100)
        };
    }

    public static async Task<TmsProgram> StartAsync(TmsDatabase database, IDictionary<string, string>? settings = null)
    {
        // Same derivation as in ConnectorProcess: the name of the folder above the
        // target-framework folder, for example Debug.
        var configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!);
        var dll = Path.Combine(ProjectDirectory, "bin", configuration, "net10.0", "TMS.Konnektor.dll");
        var baseAddress = new Uri($"http://127.0.0.1:{FreePort()}");
        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = ProjectDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        info.ArgumentList.Add(dll);
        info.ArgumentList.Add("--contentRoot");
        info.ArgumentList.Add(ProjectDirectory);
        info.Environment["ASPNETCORE_URLS"] = baseAddress.ToString();
        // Development is the default; the settings loop below runs afterwards, so a setting with
        // the same key replaces it.
        info.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        info.Environment["TMS_DB_CONNECTION"] = database.ConnectionString;
        foreach (var (key, value) in settings ?? new Dictionary<string, string>())
        {
            // Configuration keys use ':' between sections, while .NET configuration reads '__' in
            // environment variables, so a key A:B is passed as A__B.
            info.Environment[key.Replace(":", "__")] = value;
        }
        var program = new TmsProgram(Process.Start(info)!, baseAddress);
        program._process.OutputDataReceived += (_, e) => { lock (program._output) program._output.AppendLine(e.Data); };
        program._process.ErrorDataReceived += (_, e) => { lock (program._output) program._output.AppendLine(e.Data); };
        program._process.BeginOutputReadLine();
        program._process.BeginErrorReadLine();

        // The program logs Microsoft's messages from Warning on, so readiness is its first answer.
        var until = DateTime.UtcNow.AddSeconds(120);
        while (true)
        {
            try
            {
                // Any answer, whatever its status, means the server is listening; an
                // HttpRequestException means it is not yet.
                await program.Client.GetAsync("/Benutzer/Login");
                return program;
            }
            catch (HttpRequestException)
            {
            }
            // Gives up when the process has exited or 120 s have passed, with the collected output
            // in the message.
            if (program._process.HasExited || DateTime.UtcNow > until)
            {
                throw new InvalidOperationException("Das Programm ist nicht gestartet:\n" + program.Output);
            }
            await Task.Delay(300);
        }
    }

    /// <summary>The hidden antiforgery token of a page's form.</summary>
    public async Task<string> AntiforgeryTokenAsync(string path)
    {
        var html = await Client.GetStringAsync(path);
        // Relies on the hidden input's attributes appearing in the order name, type, value;
        // without a match the result is an empty string.
        return Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
    }

    /// <summary>Posts the login form as a browser would.</summary>
    public async Task<HttpResponseMessage> LoginAsync(string benutzername, string password)
    {
        // The GET also leaves the antiforgery cookie in the client's container, and that cookie
        // must pair with the posted token.
        var token = await AntiforgeryTokenAsync("/Benutzer/Login");
        // The plain password goes into the HashPw field, as the login form submits it.
        return await Client.PostAsync("/Benutzer/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Benutzername"] = benutzername,
            ["HashPw"] = password,
            ["__RequestVerificationToken"] = token
        }));
    }

    public async ValueTask DisposeAsync()
    {
        Client.Dispose();
        // Kills the whole process tree and waits for the exit before disposing the handle.
        if (!_process.HasExited)
        {
            _process.Kill(entireProcessTree: true);
            await _process.WaitForExitAsync();
        }
        _process.Dispose();
    }
}
