/*
 * These tests run PowerShellRunner against a stub program found under stubs/pwsh in place of
 * PowerShell. Each test steers the stub through environment variables that set its output, error
 * text, exit code and delay, and that name a file where it writes the arguments it got. The tests
 * then check the result object and the arguments.
 */
using System.Diagnostics;
using System.Text;
using Tools.Shell;
using Xunit;

namespace Installer.Tests;

// The tests of this class run one after another (one xunit collection), so the stand-in's
// environment variables of one test do not reach another.
public class PowerShellRunnerTests : IDisposable
{
    /// <summary>
    /// Every variable a test may set is listed here so that Dispose can clear all of them,
    /// whichever ones that test used.
    /// </summary>
    private static readonly string[] StubVariables =
        ["PWSH_STUB_ARGS", "PWSH_STUB_SLEEP", "PWSH_STUB_OUT", "PWSH_STUB_ERR", "PWSH_STUB_EXIT"];

    /// <summary>
    /// GetTempFileName creates an empty file. xunit builds a new instance for each test, so each
    /// test gets its own arguments file.
    /// </summary>
    private readonly string _argsFile = Path.GetTempFileName();
    /// <summary>
    /// FindStub runs once per instance. The runner starts the stub wherever it would start
    /// PowerShell.
    /// </summary>
    private readonly PowerShellRunner _runner = new(FindStub());

    public void Dispose()
    {
        // Setting a variable to null removes it from the process environment, which later child
        // processes inherit.
        foreach (var name in StubVariables) Environment.SetEnvironmentVariable(name, null);
        File.Delete(_argsFile);
    }

    [Fact]
    public async Task ExecuteAsync_ReturnsOutputAndPassesTheCommandEncoded()
    {
        Environment.SetEnvironmentVariable("PWSH_STUB_ARGS", _argsFile);
        Environment.SetEnvironmentVariable("PWSH_STUB_OUT", "EXISTS");

        var result = await _runner.ExecuteAsync("Get-TlsEccCurve");

        Assert.True(result.IsSuccess);
        Assert.Equal("EXISTS", result.StandardOutput);
        var args = File.ReadAllLines(_argsFile);
        // args[..5] takes the first five arguments. The base64 command must come right after
        // -EncodedCommand.
        Assert.Equal(["-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass", "-EncodedCommand"], args[..5]);
        // -EncodedCommand carries base64 of UTF-16LE text, so it is decoded with Encoding.Unicode.
        // The runner puts something before the given command, joined by "; ".
        Assert.EndsWith("; Get-TlsEccCurve", Encoding.Unicode.GetString(Convert.FromBase64String(args[5])));
    }

    [Fact]
    public async Task ExecuteAsync_NonZeroExitCodeIsNoSuccess()
    {
        Environment.SetEnvironmentVariable("PWSH_STUB_ERR", "Zugriff verweigert");
        Environment.SetEnvironmentVariable("PWSH_STUB_EXIT", "5");

        var result = await _runner.ExecuteAsync("Enable-TlsEccCurve -Name 'brainpoolP256r1'");

        Assert.Equal(5, result.ExitCode);
        Assert.Equal("Zugriff verweigert", result.StandardError);
        Assert.False(result.TimedOut);
        Assert.False(result.IsSuccess);
    }

    [Fact]
    public async Task ExecuteAsync_KillsTheProcessOnTimeout()
    {
        // The stub sleeps before writing this output, so the output can only show up if the
        // process is waited for rather than killed.
        Environment.SetEnvironmentVariable("PWSH_STUB_SLEEP", "30");
        Environment.SetEnvironmentVariable("PWSH_STUB_OUT", "zu spät");

        var watch = Stopwatch.StartNew();
        var result = await _runner.ExecuteAsync("Get-NetFirewallRule", TimeSpan.FromMilliseconds(500));

        // The generous bound still lies well below the stub's sleep, so passing it shows the
        // process was ended, not awaited.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15));
        Assert.True(result.TimedOut);
        Assert.False(result.IsSuccess);
        // The stub is killed before it prints, so nothing is captured.
        Assert.Equal("", result.StandardOutput);
    }

    // stubs/pwsh at the repository root, found upwards from the test's output folder.
    private static string FindStub()
    {
        // The search walks up from the test output folder. When Parent reaches null at the file
        // system root, the loop ends and the exception below is thrown.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var stub = Path.Combine(dir.FullName, "stubs", "pwsh");
            if (File.Exists(stub)) return stub;
        }
        throw new FileNotFoundException("stubs/pwsh not found");
    }
}
