/*
 * Wraps command-line tools and IPv4 arithmetic for the WireGuard controller. It starts wg,
 * wg-quick, ip, curl/wget, PowerShell and other processes to create and derive keys, to locate the
 * install and config folders, to find the server's public IP and to collect the host's 10.x
 * subnets. RunCommand and TryRunAndRead are the two process runners, and both return text or a
 * fallback value instead of throwing. IpToUint and FindeNaechsteFreieIpAdresse let
 * GetNextFreeWireGuardIP step past the highest allowed IP reported by `wg show`.
 * FindNextFreeListenPort merges database ports with live UDP listeners, and GetInterfaceDetails
 * renders one interface as HTML inside a JSON result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;

using Azure.Core;



using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Identity.Client;

using Serilog;

using TerminalManagementsystem.Data;

using BRIRENEX.Konnektor.Services.WireGuard;



namespace BRIRENEX.Konnektor.Models
{
    public partial class WireGuardController : Controller
    {
        /// <summary>
        /// Erstellt mehrere Wireguard-Keys via wg &lt;Unterbefehl&gt; auf Linux oder wg.exe auf Windows mit begrenzter Parallelität.
        /// </summary>
        private async Task<string[]> GenerateBatchKeys(string wgSubCommand, int count)
        {
            // On Linux, all keys come from a single bash process that loops count times. On other
            // systems, each key is a separate wg process, and the processes run concurrently under
            // a semaphore.
            if (OperatingSystem.IsLinux())
            {
                // The subcommand is spliced into a bash -c string, so it may contain only
                // lowercase letters; anything else returns an empty array without running
                // anything. A null value is checked as an empty string.
                if (!Regex.IsMatch(wgSubCommand ?? string.Empty, "^[a-z]*$"))
                    return Array.Empty<string>();

                // Linux Shell-Command, um alle Keys in einem einzigen Shell-Aufruf zu generieren
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "bash",
                    Arguments = $"-c \"for i in $(seq {count}); do wg {wgSubCommand}; done\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using Process process = new Process { StartInfo = psi };
                process.Start();
                // Stdout is read to the end before waiting for exit, so the child cannot stall on
                // a full output pipe while this side waits for it.
                string output = await process.StandardOutput.ReadToEndAsync();
                await process.WaitForExitAsync();

                // Split by newlines and clean up
                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                             .Select(k => k.Trim())
                             .Where(k => !string.IsNullOrEmpty(k))
                             .ToArray();
            }
            else
            {
                // Windows Konkurrenz-Limitierung (abhängig von CPU-Knoten des VPS)
                var semaphore = new SemaphoreSlim(Environment.ProcessorCount * 2);
                // Each task writes only its own index, so the array needs no locking, and result
                // order follows the index, not completion order.
                var results = new string[count];

                // Select with an async lambda starts every task, and ToArray makes sure all of
                // them are created. The semaphore, with twice the processor count as slots (16 on
                // an 8-core host), keeps that many wg processes running at most.
                var tasks = Enumerable.Range(0, count).Select(async i =>
                {
                    await semaphore.WaitAsync();
                    try
                    {
                        // RunCommand allows 10 seconds. On timeout or failure, its "Fehler: ..."
                        // text lands in this slot instead of an exception being raised.
                        results[i] = (await RunCommand("wg", wgSubCommand, 10000)).Trim();
                    }
                    finally
                    {
                        // Releasing in finally keeps a failing command from holding a slot, which
                        // would otherwise stall the tasks still waiting.
                        semaphore.Release();
                    }
                }).ToArray();

                // With count 0, no tasks exist and an empty array is returned at once.
                await Task.WhenAll(tasks);
                return results;
            }
        }

        /// <summary>
        /// Ableiten der batch-public-keys aus ausgewählten private-keys mittels Pipe ohne Shell-Injection-Risiko auf Windows/Linux.
        /// </summary>
        private async Task<string[]> GenerateBatchPublicKeys(string[] privateKeys)
        {
            // On Linux, the private keys go to one bash loop through stdin, so key material
            // travels as input data, never as command-line text.
            if (OperatingSystem.IsLinux())
            {
                // The script reads one line at a time and pipes it into wg pubkey, so each input
                // line produces one output line in the same order.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "bash",
                    Arguments = "-c \"while IFS= read -r key; do echo \\\"$key\\\" | wg pubkey; done\"",
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using Process process = new Process { StartInfo = psi };
                process.Start();
                // The stdout read starts before any input is written. Otherwise, with a large
                // batch, bash could block on a full stdout pipe while this side blocks writing
                // stdin.
                Task<string> outputTask = process.StandardOutput.ReadToEndAsync();

                foreach (string key in privateKeys)
                {
                    // Each key is written as one line, matching the `read -r` loop on the other
                    // side.
                    await process.StandardInput.WriteLineAsync(key);
                }
                // Closing stdin ends the bash read loop. Without it bash waits for more input, and
                // the stdout read started above never finishes.
                process.StandardInput.Close();

                string output = await outputTask;
                await process.WaitForExitAsync();

                return output.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                             .Select(k => k.Trim())
                             .Where(k => !string.IsNullOrEmpty(k))
                             .ToArray();
            }
            else
            {
                // This uses the same bounded fan-out as GenerateBatchKeys. Each slot is filled by
                // GeneratePublicKey for the private key at that index, so results[i] belongs to
                // privateKeys[i].
                var semaphore = new SemaphoreSlim(Environment.ProcessorCount * 2);
                var results = new string[privateKeys.Length];

                var tasks = Enumerable.Range(0, privateKeys.Length).Select(async i =>
                {
                    await semaphore.WaitAsync();
                    try
                    {
                        results[i] = await GeneratePublicKey(privateKeys[i]);
                    }
                    finally
                    {
                        // Releasing in finally frees the slot even when GeneratePublicKey throws,
                        // so the remaining tasks can still run.
                        semaphore.Release();
                    }
                }).ToArray();

                await Task.WhenAll(tasks);
                return results;
            }
        }
        /// <summary>
        /// Ermittelt den WireGuard-Konfigurationsordner aus dem Installationspfad.
        /// </summary>
        public static async Task<string> GetWireGuardConfigFolderPath()
        {
            // The folder is derived from where wg was found, and an empty executable path is
            // handled separately on each platform below.
            string executablePath = await GetWireGuardExecutablePath();
            string folderPath = string.Empty;

            if (OperatingSystem.IsWindows())
            {
                // The first Windows candidate is Data\Configurations beside wg.exe; for example,
                // C:\Program Files\WireGuard\wg.exe gives C:\Program
                // Files\WireGuard\Data\Configurations. An empty executable path gives an empty
                // candidate, which fails the existence check.
                folderPath = string.IsNullOrEmpty(executablePath) ? string.Empty : Path.Combine(Path.GetDirectoryName(executablePath), "Data", "Configurations");

                if (!Directory.Exists(folderPath))
                {
                    // If the folder beside wg.exe is missing, the ProgramData folder is tried,
                    // then the roaming AppData folder. The AppData path is kept without a check
                    // here, because the final Directory.Exists decides.
                    folderPath = @"C:\ProgramData\WireGuard\Configurations";

                    if (!Directory.Exists(folderPath))
                    {
                        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        folderPath = Path.Combine(appData, "WireGuard", "Configurations");
                    }
                }
            }
            else if (OperatingSystem.IsLinux())
            {
                // Linux defaults to /etc/wireguard and switches only when wg lives under
                // /usr/local or /opt/wireguard. An empty executable path matches neither prefix.
                folderPath = "/etc/wireguard"; // Standard

                if (executablePath.StartsWith("/usr/local"))
                {
                    folderPath = "/usr/local/etc/wireguard";
                }
                else if (executablePath.StartsWith("/opt/wireguard"))
                {
                    folderPath = "/opt/wireguard/configs"; // Beispiel für Custom-Build
                }
            }

            // The returned path always exists; otherwise the result is an empty string. On an OS
            // that is neither Windows nor Linux, folderPath stays empty, and the method returns an
            // empty string.
            return Directory.Exists(folderPath) ? folderPath : string.Empty;
        }

        /// <summary>
        /// Ermittelt einen gültigen Public-Endpoint (eingehende Verbindungen).
        /// Bevorzugt IMMER die echte öffentliche IP des Servers.
        /// Reihenfolge:
        /// 1) Public-IP via Web
        /// 2) Windows: PowerShell Invoke-RestMethod
        /// 3) Linux: curl/wget
        /// 4) WireGuardConfig:EndPoint
        /// </summary>
        private async Task<(bool ok, string allowedIPs, string msg)> ResolvePublicEndpointIp()
        {
            // 1) Public-IP bevorzugen
            try
            {
                // One client with a 3-second timeout serves all three lookups, so this step can
                // take about 9 seconds when every service hangs.
                using var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(3) };

                var endpoints = new[]
                {
                    "https://api.ipify.org",
                    "https://checkip.amazonaws.com",
                    "https://ifconfig.me/ip"
                };

                // The first body that IPAddress.TryParse accepts wins, whether IPv4 or IPv6.
                // Exceptions and non-address bodies move on to the next URL.
                foreach (var url in endpoints)
                {
                    try
                    {
                        var r = await http.GetStringAsync(url);
                        var ipText = (r ?? "").Trim();
                        if (IPAddress.TryParse(ipText, out _)) return (true, ipText, $"Public-IP via Web ({url}).");
                    }
                    catch { }
                }
            }
            catch { }

            // 2) Windows: PowerShell Fallback
            try
            {
                // The second PowerShell call runs only when the first returns null, meaning no
                // output, a timeout of 4 seconds, or a start failure.
                if (OperatingSystem.IsWindows())
                {
                    var ps = TryRunAndRead("powershell",
                        "-NoProfile -Command \"(Invoke-RestMethod -UseBasicParsing 'https://api.ipify.org').ToString()\"",
                        4000)
                        ?? TryRunAndRead("powershell",
                        "-NoProfile -Command \"(Invoke-RestMethod -UseBasicParsing 'https://checkip.amazonaws.com').ToString()\"",
                        4000);

                    // PowerShell output is trimmed and must parse as an address. Otherwise the
                    // code falls through to the Linux check and then to the configuration value.
                    if (!string.IsNullOrWhiteSpace(ps))
                    {
                        var v = ps.Trim();
                        if (IPAddress.TryParse(v, out _)) return (true, v, "Public-IP via PowerShell.");
                    }
                }

                // 3) Linux Fallback
                if (OperatingSystem.IsLinux())
                {
                    // The chain advances only on null from TryRunAndRead. A non-empty but
                    // non-address answer from an earlier command ends the chain, and the code
                    // falls through to the configuration value.
                    var curl = TryRunAndRead("curl", "-s https://api.ipify.org", 4000)
                            ?? TryRunAndRead("wget", "-qO- https://api.ipify.org", 4000)
                            ?? TryRunAndRead("curl", "-s https://checkip.amazonaws.com", 4000)
                            ?? TryRunAndRead("wget", "-qO- https://checkip.amazonaws.com", 4000);

                    if (!string.IsNullOrWhiteSpace(curl))
                    {
                        var v = curl.Trim();
                        if (IPAddress.TryParse(v, out _))return (true, v, "Public-IP via Linux curl/wget.");
                    }
                }
            }
            catch { }

            // 4) Letzter Fallback: Konfig
            string fromConfig = (_configuration["WireGuardConfig:EndPoint"] ?? "").Trim();


            // The configuration value is used only if it parses as an IP address. A blank value
            // and a host name each fail with their own message. The tuple element named allowedIPs
            // carries the address.
            if (String.IsNullOrWhiteSpace(fromConfig))
            {
                return (false, null, $"Public-IP konnte nicht ermittelt werden und WireGuardConfig:EndPoint ist leer/nicht gesetzt.");
            }

            if (!IPAddress.TryParse(fromConfig, out _))
            {
                return (false, null, $"WireGuardConfig:EndPoint ist keine gültige IP: '{fromConfig}'");
            }

            return (true, fromConfig, $"Public-IP aus WireGuardConfig:EndPoint (Fallback).");
        }

        /// <summary>
        /// Runs a process synchronously and returns its trimmed stdout. It returns null when the
        /// process does not start, runs past timeoutMs, prints nothing, or throws, which is what
        /// makes the `??` fallback chains above work.
        /// </summary>
        private static string TryRunAndRead(string fileName, string arguments, int timeoutMs)
        {
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var p = System.Diagnostics.Process.Start(psi);
                if (p == null) return null;

                // Both streams are read asynchronously before waiting, so a process that writes a
                // lot cannot block on a full pipe. The stderr text is read only to drain the pipe.
                var stdoutTask = p.StandardOutput.ReadToEndAsync();
                var stderrTask = p.StandardError.ReadToEndAsync();

                // WaitForExit returns false after timeoutMs. The whole process tree is then
                // killed, and null is returned so callers try their next option.
                if (!p.WaitForExit(timeoutMs))
                {
                    try { p.Kill(true); } catch { }
                    return null;
                }

                // The process has exited by now, so GetResult only waits for the reader to reach
                // the end of stdout.
                var stdout = (stdoutTask.GetAwaiter().GetResult() ?? "").Trim();
                return string.IsNullOrWhiteSpace(stdout) ? null : stdout;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Liest lokale IPv4-Subnetze (nur 10.x.x.x) der physischen/virtualisierten Linux-Adapter und Routen ein,
        /// um permanent zugewiesene/blockierte Gateways automatisch zu erkennen, selbst wenn diese nirgends in docker-compose.yml hardcodiert sind.
        /// </summary>
        private List<IpRange> GetExcluded10NetworksOnLinux()
        {
            // Collects distinct 10.x.x.x network ranges from interface addresses, routing entries
            // and two environment variables, in that order. Ranges are deduplicated by exact start
            // and end.
            var ranges = new List<IpRange>();

            void AddCidrRange(string ipStr, int prefix)
            {
                // Holt nur Blöcke der unternehmensweiten 10er-Schaltungen ab.
                if (!ipStr.StartsWith("10.", StringComparison.Ordinal)) return;
                // Prefixes outside 0..32 are dropped. Prefix 0 is handled apart from the shift
                // because C# masks a uint shift count to five bits, and a shift by 32 would leave
                // the mask all ones.
                if (prefix < 0 || prefix > 32) return;

                try
                {
                    var ipObj = ParseIpv4(ipStr);
                    uint ipNum = IpToUInt(ipObj);

                    // Netzwerkmaske berechnen
                    uint mask = prefix == 0 ? 0 : uint.MaxValue << (32 - prefix);
                    uint start = ipNum & mask;
                    uint end = start | ~mask;

                    if (!ranges.Any(ap => ap.Start == start && ap.End == end))
                    {
                        ranges.Add(new IpRange(start, end));
                    }
                }
                catch { }
            }

            // On other operating systems, no probing is done and the list stays empty.
            if (!OperatingSystem.IsLinux()) return ranges;

            // 1) Read Interface IPs (e.g. `ip -o -4 addr show`)
            var outIf = TryRunAndRead("ip", "-o -4 addr show", 2500);
            if (!string.IsNullOrWhiteSpace(outIf))
            {
                var lines = outIf.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    var m = Regex.Match(line, @"\binet\s+(\d+\.\d+\.\d+\.\d+)/(\d+)\b");
                    if (m.Success && int.TryParse(m.Groups[2].Value, out int prefix))
                    {
                        AddCidrRange(m.Groups[1].Value, prefix);
                    }
                }
            }

            // 2) Read System Routes (häufig wird docker0/conf config dort registriert)
            var outRoute = TryRunAndRead("ip", "route show", 2500);
            if (!string.IsNullOrWhiteSpace(outRoute))
            {
                var lines = outRoute.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    var m = Regex.Match(line, @"^(\d+\.\d+\.\d+\.\d+)/(\d+)\b");
                    if (m.Success && int.TryParse(m.Groups[2].Value, out int prefix))
                    {
                        AddCidrRange(m.Groups[1].Value, prefix);
                    }
                }
            }

            // 3) Zusätzliche Umgebungsvariable überschreiben/einpflegen, falls auf dem VPS strikt verlangt
            foreach (var envName in new[] { "VIRTUAL_SUBNET", "KT_ENDPOINT_SUBNET" })
            {
                var envVal = Environment.GetEnvironmentVariable(envName);
                if (!string.IsNullOrWhiteSpace(envVal) && envVal.Contains('/'))
                {
                    var parts = envVal.Split('/');
                    if (int.TryParse(parts[1], out int envPrefix))
                    {
                        AddCidrRange(parts[0].Trim(), envPrefix);
                    }
                }
            }

            // The list may be empty if the ip commands fail, because TryRunAndRead then returns
            // null and those steps are skipped.
            return ranges;
        }

        /// <summary>
        /// Prüft, ob WireGuard installiert ist und liefert den vollständigen wg.exe-Pfad zurück.
        /// </summary>
        public static async Task<string> GetWireGuardExecutablePath(bool? check = null)
        {
            // Lookup order is the PATH search first, then a fixed list of install locations. The
            // first path that exists as a file wins.
            if (OperatingSystem.IsLinux())
            {
                // `which wg`
                string path = await RunCommand("which", "wg");
                // The command output must name an existing file, so RunCommand's "Fehler: ..."
                // text and empty output both fall through to the fixed list.
                if (!string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
                {
                    return path;
                }

                // Prüfen in anderen Verzeichnissen
                string[] possiblePaths = new[]
                {
                    "/usr/bin/wg",
                    "/usr/local/bin/wg",
                    "/opt/wireguard/wg"
                };

                foreach (var p in possiblePaths)
                {
                    if (System.IO.File.Exists(p))
                        return p;
                }
            }
            else if (OperatingSystem.IsWindows())
            {
                // Prüfen via PATH
                string path = await RunCommand("where", "wg.exe");
                // `where` prints one line per match, so several matches form a multi-line string
                // that fails File.Exists, and the fixed list is used instead.
                if (!string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
                {
                    return path;
                }

                // Prüfen in Standardpfaden
                string[] windowsPaths = new[]
                {
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WireGuard", "wg.exe"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "WireGuard", "wg.exe"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WireGuard", "wg.exe"),
                    @"C:\ProgramData\WireGuard\wg.exe"
                };

                foreach (var p in windowsPaths)
                {
                    if (System.IO.File.Exists(p))
                        return p;
                }
            }

            // An empty string means wg was not found, or the OS is neither Linux nor Windows.
            return string.Empty;
        }

        /// <summary>
        /// Prüft, ob WireGuard installiert ist und liefert den vollständigen wg-quick-Pfad zurück.
        /// </summary>
        public static async Task<string> GetWireGuardQuickExecutablePath()
        {
            // Uses the same lookup order as GetWireGuardExecutablePath. On Windows, it looks for
            // wireguard.exe instead of wg-quick.
            if (OperatingSystem.IsLinux())
            {
                // `which wg-quick`
                string path = await RunCommand("which", "wg-quick");
                if (!string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
                {
                    return path;
                }

                // Prüfen in anderen Verzeichnissen
                string[] possiblePaths = new[]
                {
                    "/usr/bin/wg-quick",
                    "/usr/local/bin/wg-quick",
                    "/opt/wireguard/wg-quick"
                };

                foreach (var p in possiblePaths)
                {
                    if (System.IO.File.Exists(p))
                        return p;
                }
            }
            else if (OperatingSystem.IsWindows())
            {
                // Prüfen via PATH
                string path = await RunCommand("where", "wireguard.exe");
                // As in the wg lookup, error text or several `where` matches fail File.Exists and
                // fall through to the fixed list.
                if (!string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
                {
                    return path;
                }

                // Prüfen in Standardpfaden
                string[] windowsPaths = new[]
                {
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WireGuard", "wireguard.exe"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "WireGuard", "wireguard.exe"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WireGuard", "wireguard.exe"),
                    @"C:\ProgramData\WireGuard\wireguard.exe"
                };

                foreach (var p in windowsPaths)
                {
                    if (System.IO.File.Exists(p))
                        return p;
                }
            }

            // An empty string means no candidate file exists.
            return string.Empty;
        }

        /// <summary>
        /// Prüft, ob WireGuard auf dem System installiert ist.
        /// </summary>
        public static async Task<bool> IsWireGuardInstalled()
        {

            // Installed here means only that GetWireGuardExecutablePath found an existing wg file.
            string executablePath = await GetWireGuardExecutablePath(true);

            return !string.IsNullOrWhiteSpace(executablePath);
        }

        /// <summary>
        /// Führt einen Systembefehl plattformübergreifend (Linux / Windows) aus und gibt die Standardausgabe zurück.
        /// </summary>
        private static async Task<string> RunCommand(string command, string args, int timeoutMs = 10000)
        {
            // Any exception, such as a missing program or process start failure, becomes a
            // "Fehler: <message>" string. Callers therefore get text in every case and must tell
            // errors apart by content.
            try
            {
                ProcessStartInfo psi  = new ProcessStartInfo
                {
                    FileName = command,
                    Arguments = args,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using Process? process = Process.Start(psi);

                // Lese Streams parallel zur Verhinderung von Pipe-Überläufen
                var stdoutTask = process.StandardOutput.ReadToEndAsync();
                // Both streams are drained at the same time, so a process that fills stderr cannot
                // block while stdout is still being read.
                var stderrTask = process.StandardError.ReadToEndAsync();

                // After timeoutMs, the token cancels WaitForExitAsync, which throws
                // OperationCanceledException into the handler below.
                using var cts = new CancellationTokenSource(timeoutMs);

                try
                {
                    await process.WaitForExitAsync(cts.Token);
                }
                catch (OperationCanceledException)
                {
                    try
                    {
                        // Kill(true) ends the child processes as well. Errors are ignored because
                        // the process may already have exited.
                        process.Kill(true);
                    }
                    catch { }

                    Log.Warning($"RunCommand => Timeout nach {timeoutMs} ms: {command} {args}");
                    return $"Fehler: Timeout nach {timeoutMs} ms";
                }

                // Stdout is complete only after exit. The stderr text is awaited so its reader
                // finishes, and it is not included in the result.
                string stdout = await stdoutTask;
                await stderrTask;

                return stdout.Trim();
            }
            catch (Exception ex)
            {
                return $"Fehler: {ex.Message}";
            }
        }

        /// <summary>
        /// Konvertiert eine IP-Adresse in eine vorzeichenlose 32-Bit-Ganzzahl.
        /// </summary>
        private static uint IpToUint(string ip)
        {
            var addressBytes = IPAddress.Parse(ip).GetAddressBytes().Reverse().ToArray();
            return BitConverter.ToUInt32(addressBytes, 0);
        }

        /// <summary>
        /// Berechnet die nächste freie IP-Adresse anhand eines vorhandenen IP-Adressstrings.
        /// </summary>
        public static string FindeNaechsteFreieIpAdresse(string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString))
                throw new ArgumentException("IP-String darf nicht leer sein.", nameof(ipString));

            // CIDR Suffix abtrennen wenn vorhanden (z.B. "/32")
            string suffix = null;
            int slashIndex = ipString.IndexOf('/');
            // Everything from the first slash onward, slash included, is reattached unchanged. The
            // prefix itself is not parsed.
            if (slashIndex >= 0)
            {
                suffix = ipString.Substring(slashIndex);
                ipString = ipString.Substring(0, slashIndex).Trim();
            }

            // TryParse verwenden, um die IP tolerant zu validieren
            if (!IPAddress.TryParse(ipString, out var ip))
                throw new ArgumentException($"Ungültige IPv4-Adresse: {ipString}", nameof(ipString));
            // TryParse also accepts IPv6, so the address family is checked separately.
            if (ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                throw new ArgumentException($"Es werden nur IPv4-Adressen unterstützt: {ipString}", nameof(ipString));

            byte[] bytes = ip.GetAddressBytes(); // Big-Endian
            if (bytes[0] == 255 && bytes[1] == 255 && bytes[2] == 255 && bytes[3] == 255)
                throw new InvalidOperationException("Für die Adresse 255.255.255.255 existiert keine nächste IPv4-Adresse.");

            // Addiere 1 mit Carry von der letzten Oktettposition nach links
            for (int i = 3; i >= 0; i--)
            {
                if (bytes[i] < 255)
                {
                    bytes[i]++;
                    break;
                }
                bytes[i] = 0;
            }

            var nextIp = new IPAddress(bytes).ToString();
            if (!string.IsNullOrEmpty(suffix))
                return nextIp + suffix;
            return nextIp;
        }

        /// <summary>
        /// Liefert die nächste freie IP-Adresse im vorhandenen WireGuardConfig-Kontext.
        /// </summary>
        public async Task<string> GetNextFreeWireGuardIP()
        {
            // Free means one above the highest allowed IP reported by `wg show`. Gaps below that
            // maximum are not reused.
            string showOutput = await RunWireGuardCommand("show");
            var ipList = new List<string>();

            foreach (var line in showOutput.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("allowed ips:", StringComparison.OrdinalIgnoreCase))
                {
                    string value = trimmed.Split(':')[1].Trim();
                    string ipOnly = value.Split('/')[0]; // ggf. entfernen von CIDR
                    if (IPAddress.TryParse(ipOnly, out _))
                    {
                        ipList.Add(ipOnly);
                    }
                }
            }

            if (ipList.Count == 0)
            {
                // With no parsable peer addresses, the result is 10.0.0.1.
                return FindeNaechsteFreieIpAdresse("10.0.0.0");
            }

            string max = ipList.OrderBy(ip => IpToUint(ip)).Last();
            return FindeNaechsteFreieIpAdresse(max);
        }

        /// <summary>
        /// Ermittelt den nächsten freien ListenPort in einem Bereich
        /// </summary>
        private int FindNextFreeListenPort(int? startPort = null, int? maxPort = null, List<WireguardConfiguration> cachedConfigs = null)
        {
            // Explicit arguments override the configured minimum and maximum, and both bounds are
            // inclusive.
            var portRange = WireGuardPortRange.FromConfiguration(_configuration);
            int rangeStart = startPort ?? portRange.Min;
            int rangeEnd = maxPort ?? portRange.Max;

            // Callers that already hold the configuration list can pass it to skip the database
            // query. AsNoTracking keeps the read out of the change tracker.
            var configs = cachedConfigs ?? _context.WireguardConfiguration.AsNoTracking().ToList();

            // Database ports outside the range are ignored because they cannot collide with a
            // candidate.
            var usedPorts = configs
                .Select(s => s.Details.ListenPort)
                .Where(p => p >= rangeStart && p <= rangeEnd)
                .ToHashSet();

            // Prüfen, ob Ports im OS/System blockiert werden (z.B. Docker oder andere Network-Stacks)
            try
            {
                // UDP listeners already bound on the host count as used, even if no database row
                // names them. If the query fails, only database ports are considered.
                var ipProps = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
                var osListeners = ipProps.GetActiveUdpListeners();
                foreach (var listener in osListeners)
                {
                    if (listener.Port >= rangeStart && listener.Port <= rangeEnd)
                    {
                        usedPorts.Add(listener.Port);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "WireGuard: Konnte aktive UDP-Listener nicht abfragen.");
            }

            // Returns the lowest free port. If start is greater than end, or every port is taken,
            // the result is -1.
            for (int port = rangeStart; port <= rangeEnd; port++)
            {
                if (!usedPorts.Contains(port))
                    return port;
            }

            return -1; // kein freier Port gefunden
        }

        /// <summary>
        /// Fills target[key] from source only when the target entry is missing or blank and the
        /// source value is non-blank. An existing non-blank value is never overwritten.
        /// </summary>
        private void TryMergeValue(Dictionary<string, string> source, string key, Dictionary<string, string> target)
        {
            if (!target.ContainsKey(key) || string.IsNullOrWhiteSpace(target[key]))
            {
                if (source.TryGetValue(key, out var val) && !string.IsNullOrWhiteSpace(val))
                {
                    target[key] = val;
                }
            }
        }

        /// <summary>
        /// Reads the trailing digits as an integer. For example, "wg003" gives 3, and a name
        /// without trailing digits gives -1.
        /// </summary>
        private int ExtractNumericSuffix(string name)
        {
            // Extrahiert Nummer z.B. von "wg003" -> 3
            Match match = Regex.Match(name, @"(\d+)$");
            if (!match.Success)
                return -1;

            return int.Parse(match.Value);
        }

        /// <summary>
        /// Flattens `wg show` text into one dictionary. A repeated field overwrites the earlier
        /// value, so with several peers only the last peer's endpoint, allowed IPs and handshake
        /// remain.
        /// </summary>
        private Dictionary<string, string> ParseWireGuardShowOutput(string content)
        {
            var data = new Dictionary<string, string>();
            var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                if (string.IsNullOrWhiteSpace(trimmed)) continue;

                // Each Substring offset equals the length of its prefix; for example, "interface:"
                // is 10 characters. The matching is case-sensitive.
                if (trimmed.StartsWith("interface:")) data["Interface"] = trimmed.Substring(10).Trim();
                else if (trimmed.StartsWith("public key:")) data["PublicKey"] = trimmed.Substring(11).Trim();
                else if (trimmed.StartsWith("listening port:")) data["ListenPort"] = trimmed.Substring(15).Trim();
                else if (trimmed.StartsWith("mtu:")) data["MTU"] = trimmed.Substring(4).Trim();
                else if (trimmed.StartsWith("dns:")) data["DNS"] = trimmed.Substring(4).Trim();
                else if (trimmed.StartsWith("endpoint:")) data["Peer_Endpoint"] = trimmed.Substring(9).Trim();
                else if (trimmed.StartsWith("allowed ips:")) data["AllowedIPs"] = trimmed.Substring(12).Trim();
                else if (trimmed.StartsWith("latest handshake:")) data["LastHandshake"] = trimmed.Substring(17).Trim();
                else if (trimmed.StartsWith("persistent keepalive:")) data["PersistentKeepalive"] = trimmed.Substring(21).Trim();
                else if (trimmed.StartsWith("transfer:"))
                {
                    // For example, `transfer: 1.2 KiB received, 3.4 KiB sent` gives TrafficRx "1.2
                    // KiB", TrafficTx "3.4 KiB" and a combined arrow string.
                    var transferVal = trimmed.Substring(9).Trim();
                    var parts = transferVal.Split(',');
                    // A transfer value that does not split into exactly two comma-separated parts
                    // is ignored.
                    if (parts.Length == 2)
                    {
                        var received = parts[0].Replace("received", "").Trim();
                        var sent = parts[1].Replace("sent", "").Trim();
                        data["TrafficRx"] = received;
                        data["TrafficTx"] = sent;
                        data["Transfer"] = $"{received} ↓ / {sent} ↑";
                    }
                }
            }

            return data;
        }

        [HttpGet]
        public async Task<IActionResult> GetInterfaceDetails(string configName = null)
        {
            // The name ends up inside a command argument string, so only letters, digits and
            // `_=+.-` are allowed. A null or empty name skips this check.
            if (!string.IsNullOrEmpty(configName) && !Regex.IsMatch(configName, @"^[A-Za-z0-9_=+.\-]+$"))
                return Json(new { content = string.Empty, error = "Ungültiger Schnittstellenname." });

            string errormessage = null;
            StringBuilder content = new StringBuilder();
            // The stored configuration row picks the branch below; null means the live interface
            // is the only source.
            var wgConfig = _context.WireguardConfiguration.Where(w=>w.Name == configName).FirstOrDefault();

            var activeSessions = await GetActiveWireGuardNames();

            try
            {
                var details = activeSessions.GetValueOrDefault(configName);

                // 3. Nutzeroberfläche befüllen (Server-Peer bzw-Konfiguration)
                if (wgConfig != null && wgConfig.RawConfigContent != null)
                {
                    var wgDet = wgConfig.Details;
                    var allowedIPs = new List<string>();
                    var peerDetails = WireGuardConfigurationDetails.ParsePerPeer(wgConfig.RawConfigContent ?? "");

                    if(peerDetails.Count() > 1)
                    {

                        foreach (var p in peerDetails)
                        {
                            if (p.AllowedIPs != null && p.AllowedIPs.Any())
                            {
                                foreach (var r in p.AllowedIPs)
                                {
                                    allowedIPs.Add(r);
                                }
                            }

                        }

                        var allowedIpString = string.Join(", ", allowedIPs);

                        // Konfig
                        var raw = wgConfig.RawConfigContent;
                       
                        var wgData = ParseWireGuardConfig(raw);
                        // PublicKey is computed from the stored PrivateKey and replaces any parsed
                        // PublicKey value.
                        if (wgData.TryGetValue("PrivateKey", out var priv) && !string.IsNullOrWhiteSpace(priv))
                        {
                            wgData["PublicKey"] = await GeneratePublicKey(priv);
                        }
                        if (allowedIpString != null)
                            wgData["AllowedIPs"] = allowedIpString;

                        // The interface name falls back to the requested configName when the
                        // parsed config has none.
                        if (!wgData.ContainsKey("Interface"))
                            wgData["Interface"] = configName;

                        string configTable = await GetConfigDetailsHtml(wgData);
                    
                        content.Append(configTable);
                    }
                    else
                    {

                        var val = $"show {configName}";
                        // Only an empty result falls back to the stored config. Any non-empty text
                        // is handed to ParseWireGuardShowOutput.
                        string outputRaw = await RunCommand("wg", val);
                        if (string.IsNullOrEmpty(outputRaw))
                        {
                            // Konfig
                            var raw = wgConfig.RawConfigContent;
                           
                            var wgData = ParseWireGuardConfig(raw);
                            if (wgData.TryGetValue("PrivateKey", out var priv) && !string.IsNullOrWhiteSpace(priv))
                            {
                                // As in the multi-peer branch, the public key is derived from the
                                // stored private key.
                                wgData["PublicKey"] = await GeneratePublicKey(priv);
                            }

                            if (!wgData.ContainsKey("Interface"))
                                wgData["Interface"] = configName;

                            string configTable = await GetConfigDetailsHtml(wgData);
                         
                            content.Append(configTable);
                        }
                        else
                        {
                            var data = ParseWireGuardShowOutput(outputRaw);
                            string table = await GetConfigDetailsHtml(data);
                         
                            content.Append(table);

                        }
                    }
                  
                }
                else
                {
                    // keine Konfiguration in der Datenbank vorhanden
                    var val = $"show {configName}";
                    string outputRaw = await RunCommand("wg", val);
                   
                    // With no stored config and no output, a placeholder paragraph is returned at
                    // once, with a null error.
                    if (string.IsNullOrEmpty(outputRaw))
                    {
                        content.Append("<p class='text-muted'>Keine aktive Schnittstelle und keine Konfigurationsdateien gefunden.</p>");
                        return Json(new { content = content.ToString(), error = errormessage });
                    }

                    var data = ParseWireGuardShowOutput(outputRaw);
                    string table = await GetConfigDetailsHtml(data);

                    content.Append(table);
                }

            }
            catch (Exception ex)
            {
                // The exception message goes into the error field, and any HTML appended before
                // the failure is still returned in content.
                errormessage = ex.Message;
            }

            return Json(new { content = content.ToString(), error = errormessage });

        }

    }
}
