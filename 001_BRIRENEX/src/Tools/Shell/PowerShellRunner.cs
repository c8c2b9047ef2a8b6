/*
 * Runs a PowerShell command as a hidden child process and returns its exit code, its trimmed
 * output streams and whether a timeout stopped it. ExecuteAsync prefixes the command with UTF-8
 * encoding settings, passes it Base64-encoded, collects both streams through event handlers, and
 * waits with an optional timeout and caller cancellation. On either of these the process tree is
 * killed. IsSuccess counts a run as successful only when it did not time out and exited with zero.
 */
using System.Diagnostics;
using System.Text;

namespace Tools.Shell;

public sealed record PowerShellResult(int ExitCode, string StandardOutput, string StandardError, bool TimedOut)
{
    public bool IsSuccess => !TimedOut && ExitCode == 0;
}

public sealed class PowerShellRunner
{
    private readonly string _executablePath;

    public PowerShellRunner(string? executablePath = null)
    {
        // Without a path, Windows uses powershell.exe and other systems use pwsh, both found on
        // PATH.
        _executablePath = executablePath ?? (OperatingSystem.IsWindows() ? "powershell.exe" : "pwsh");
    }

    public async Task<PowerShellResult> ExecuteAsync(string command, TimeSpan? timeout = null, string? workingDirectory = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(command);

        // The prefix makes PowerShell write UTF-8, matching the UTF-8 decoding set on the
        // redirected streams below.
        var script = "[Console]::OutputEncoding = [System.Text.Encoding]::UTF8; $OutputEncoding = [System.Text.Encoding]::UTF8; " + command;
        // -EncodedCommand expects Base64 of UTF-16LE text, which Encoding.Unicode produces; this
        // keeps quotes and special characters in the command from being reinterpreted on the
        // command line.
        var encodedCommand = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));

        var startInfo = new ProcessStartInfo
        {
            FileName = _executablePath,
            Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand {encodedCommand}",
            WorkingDirectory = workingDirectory ?? Environment.CurrentDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using var process = new Process { StartInfo = startInfo };
        var stdOutBuilder = new StringBuilder();
        var stdErrBuilder = new StringBuilder();

        process.OutputDataReceived += (_, eventArgs) =>
        {
            if (eventArgs.Data is not null) stdOutBuilder.AppendLine(eventArgs.Data);
        };

        process.ErrorDataReceived += (_, eventArgs) =>
        {
            if (eventArgs.Data is not null) stdErrBuilder.AppendLine(eventArgs.Data);
        };

        if (!process.Start())
        {
            throw new InvalidOperationException($"Konnte '{_executablePath}' nicht starten.");
        }

        // Asynchronous reading can only begin after Start. Both streams are drained at the same
        // time, so a full pipe cannot stall the child.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        var timedOut = false;

        try
        {
            if (timeout is { } timeSpan)
            {
                using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeoutCts.CancelAfter(timeSpan);

                try
                {
                    await process.WaitForExitAsync(timeoutCts.Token);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // Reached only when the timeout fired the linked token, not the caller. Caller
                    // cancellation falls through to the outer catch, which kills the process and
                    // rethrows.
                    timedOut = true;
                    TryKillProcessTree(process);

                    // Waits without a token so the killed process has fully exited before ExitCode
                    // is read.
                    await process.WaitForExitAsync(CancellationToken.None);
                }
            }
            else
            {
                await process.WaitForExitAsync(cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
            TryKillProcessTree(process);
            throw;
        }

        // The parameterless WaitForExit also waits for the redirected-stream handlers to finish,
        // so both builders are complete before ToString.
        process.WaitForExit();

        return new PowerShellResult(
            ExitCode: process.ExitCode,
            StandardOutput: stdOutBuilder.ToString().TrimEnd(),
            StandardError: stdErrBuilder.ToString().TrimEnd(),
            TimedOut: timedOut);
    }

    private static void TryKillProcessTree(Process process)
    {
        try
        {
            // With entireProcessTree, processes started by the script are ended as well.
            if (!process.HasExited) process.Kill(entireProcessTree: true);
        }
        catch
        {
            // Prozess konnte bereits beendet sein.
        }
    }
}
