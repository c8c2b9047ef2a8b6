using System.Diagnostics;
using System.Text;

namespace TMS.Tests.Support;

/// <summary>
/// A local SMTP server (Debian's python3-aiosmtpd) on a free loopback port that prints every
/// mail it receives; the program sends to it through the EmailSender settings.
/// </summary>
public sealed class SmtpCapture : IAsyncDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _mails = new();

    public int Port { get; }

    public SmtpCapture()
    {
        Port = TmsProgram.FreePort();
        var info = new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l 127.0.0.1:{Port} -c aiosmtpd.handlers.Debugging stdout")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        _process = Process.Start(info)!;
        _process.OutputDataReceived += (_, e) => { lock (_mails) _mails.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
    }

    public Dictionary<string, string> Settings => new()
    {
        ["EmailSender:Host"] = "127.0.0.1",
        ["EmailSender:Port"] = Port.ToString(),
        ["EmailSender:EnableSSL"] = "0"
    };

    /// <summary>Waits until the printed mails contain the text and returns them.</summary>
    public async Task<string> WaitForAsync(string text)
    {
        var until = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            string mails;
            lock (_mails) mails = _mails.ToString();
            if (mails.Contains(text)) return mails;
            if (DateTime.UtcNow > until) throw new TimeoutException("Keine E-Mail mit \"" + text + "\":\n" + mails);
            await Task.Delay(200);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (!_process.HasExited)
        {
            _process.Kill(entireProcessTree: true);
            await _process.WaitForExitAsync();
        }
        _process.Dispose();
    }
}
