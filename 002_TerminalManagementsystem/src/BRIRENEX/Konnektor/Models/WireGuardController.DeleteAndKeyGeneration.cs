using System.Diagnostics;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using QRCoder;
using Serilog;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using TerminalManagementsystem.Controllers;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace BRIRENEX.Konnektor.Models
{
	public partial class WireGuardController : Controller
	{
		/// <summary>
		/// Parst eine einzelne IPv4 aus verschiedenen Formen:
		/// - "10.50.10.8"
		/// - "10.50.10.8/32" (erste IP wird genutzt)
		/// </summary>
		private IPAddress? ParseAndValidateSingleIPv4(string input)
		{
			if (string.IsNullOrWhiteSpace(input)) return null;
			input = input.Trim();

			// 1) Falls "A/B" -> A nehmen
			if (input.Contains('/'))
			{
				var parts = input.Split('/', StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length != 2) return null;

				var ipStr = parts[0].Trim();
				var maskStr = parts[1].Trim();

				if (!int.TryParse(maskStr, out var mask) || mask < 0 || mask > 32)
					return null;

				// Only IPv4 is accepted; text that parses as an IPv6 address still returns null.
				return IPAddress.TryParse(ipStr, out var ip)
					&& ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
					? ip
					: null;
			}

			// 2) Reine IP
			return IPAddress.TryParse(input, out var single)
				&& single.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
				? single
				: null;
		}

		/// <summary>
		/// Prüft, ob ein UDP-Port aktuell von irgendeinem Prozess genutzt wird.
		/// </summary>
		private bool IsUdpPortInUse(int port)
		{
			// A snapshot of UDP listeners at call time; only the port number is compared, so a
			// listener on any local address counts as in use.
			var ipGlobalProps = IPGlobalProperties.GetIPGlobalProperties();
			var listeners = ipGlobalProps.GetActiveUdpListeners();
			return listeners.Any(p => p.Port == port);
		}

		/// <summary>
		/// Extrahiert IPv4-Adressen z.B. aus:
		/// - "10.50.10.8" -> 10.50.10.8
		/// - "10.50.10.8/32" -> 10.50.10.8
		/// und fügt jede gefundene 10.x.x.x als UInt32 in das HashSet ein.
		/// </summary>
		static void AddUsed10NetIp(HashSet<uint> used, string? addressField)
		{
			// A null or blank field adds nothing to the set.
			if (string.IsNullOrWhiteSpace(addressField)) return;

			// WireGuardConfigurationDetails.Address kann mehrere IPs enthalten
			// (z.B. "10.50.10.8, fd00::1"). Daher tokenisieren.
			var tokens = addressField.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

			foreach (var token in tokens)
			{
				// Each token is parsed on its own, so an exception from one token is logged and
				// the remaining tokens are still processed.
				try
				{
					var ip = ParseIpv4(token);
					var bytes = ip.GetAddressBytes();
					if (bytes.Length != 4 || bytes[0] != 10) continue;
					// Stored as uint so the allocator can compare addresses numerically and step
					// through the range with ++.
					var val = IpToUInt(ip);
					used.Add(val);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "WireGuard => AddUsed10NetIp: Fehler bei {AddressField}", token);
				}
			}
		}

		/// <summary>
		/// Ermittelt nur freie Client-IPs (10.x.x.x/32) aus der DB als Fallback:
		/// </summary>
		private List<string> GetNextFreeClientIpsFromDatabase(int peerCount, string? serverIpToReserve = null)
		{
			// Zero or negative counts throw before any database access.
			if (peerCount <= 0)
				throw new ArgumentOutOfRangeException(nameof(peerCount));

			var startVal = IpToUInt(ParseIpv4("10.0.0.1"));
			var endVal = IpToUInt(ParseIpv4("10.255.255.254"));
			var used = new HashSet<uint>();

			// — alle reservierten 10.x.x.x-IPs aus der DB sammeln —
			try
			{
				// Every configuration row is loaded into memory without change tracking, since
				// rows are only read here.
				var allConfigs = _context.WireguardConfiguration.AsNoTracking().ToList();
				foreach (var cfg in allConfigs)
				{
					// Per-config try so one malformed record is logged and the scan continues with
					// the next config.
					try
					{
						// Pro-Config-IP reservieren (Server/Gateway – kann Multi-IP sein, z.B. "10.100.20.1, fd00::1")
						AddUsed10NetIp(used, cfg.Details.Address);

						// Pro-Peer IPs parsen (AllowedIPs oder Address)
						var peerDetails = WireGuardConfigurationDetails.ParsePerPeer(cfg.RawConfigContent ?? "");

						// For each peer, AllowedIPs take precedence; Address is used only when a
						// peer has no AllowedIPs.
						foreach (var d in peerDetails)
						{
							// Bevorzugt AllowedIPs der Peers verwenden, falls vorhanden
							if (d.AllowedIPs != null && d.AllowedIPs.Any())
							{
								foreach (var a in d.AllowedIPs)
									AddUsed10NetIp(used, a);
							}
							else
							{
								AddUsed10NetIp(used, d.Address);
							}
						}
					}
					catch (Exception exCfg)
					{
						Log.Error(exCfg, "WireGuard => Fehler beim Lesen von Config {Id}", cfg.WireguardConfigurationId);
					}
				}

				// Card-terminal records are scanned by their peer sections only; unlike
				// configurations, no record-level Address is added.
				var allKtEntries = _context.WireGuardKartenterminal.AsNoTracking().ToList();
				foreach (var kt in allKtEntries)
				{
					try
					{
						var peerDetails = WireGuardConfigurationDetails.ParsePerPeer(kt.RawConfigContent ?? "");

						foreach (var d in peerDetails)
						{
							if (d.AllowedIPs != null && d.AllowedIPs.Any())
							{
								foreach (var a in d.AllowedIPs)
									AddUsed10NetIp(used, a);
							}
							else
							{
								AddUsed10NetIp(used, d.Address);
							}
						}
					}
					catch (Exception exKt)
					{
						Log.Error(exKt, "WireGuard => Fehler beim Lesen von KT {Id}", kt.WireGuardKartenterminalId);
					}
				}
			}
			catch (Exception ex)
			{
				// If loading fails, the error is logged and allocation continues with whatever
				// addresses were collected up to that point.
				Log.Error(ex, "WireGuard => Fehler beim Einlesen der DB");
			}

			// — OPTIONAL: Server/Gateway-IP reservieren (damit erster Client nicht dieselbe IP bekommt) —
			uint? reservedVal = null;
			if (!string.IsNullOrWhiteSpace(serverIpToReserve))
			{
				try
				{
					var serverIp = ParseIpv4(serverIpToReserve);
					var serverVal = IpToUInt(serverIp);
					if (serverVal >= startVal && serverVal <= endVal)
						reservedVal = serverVal;
				}
				catch (Exception exReserve)
				{
					Log.Error(exReserve, "WireGuard => Fehler beim Prüfen der reservierten Server-IP {Ip}", serverIpToReserve);
				}
			}

			// — Docker/Host-Netzwerke (Linux) einmalig einlesen —
			var excludedOs = OperatingSystemIsLinux() ? GetExcluded10NetworksOnLinux() : new List<IpRange>();

			// Fail-early: Wenn die reservierte Server-IP in einem lokalen Subnetz liegt,
			// ist WireGuard nicht erreichbar. Frühzeitiger Fehler statt stiller Fallback-Zuweisung.
			if (reservedVal.HasValue && excludedOs.Any(r => r.Contains(reservedVal.Value)))
				throw new InvalidOperationException($"Die reservierte Server-IP ({UIntToIp(reservedVal.Value)}) liegt in einem lokalen Docker/Host-Subnetz. " +
					$"Bitte wähle ein anderes WireGuard-Subnetz (z.B. 10.100.x.x/24) oder passe das Docker-Subnetz an.");

			// — Client-IPs im Bereich 10.0.0.1–10.255.255.254 suchen —
			var result = new List<string>(peerCount);
			var current = startVal;
			while (result.Count < peerCount && current <= endVal)
			{
				// Every candidate is tested against every excluded range, so a host network such
				// as a /16 is stepped over one address at a time.
				if (excludedOs.Count > 0 && excludedOs.Any(r => r.Contains(current)))
				{
					current++;
					continue;
				}

				// Bereits reservierte Server-IP überspringen
				if (reservedVal.HasValue && current == reservedVal.Value)
				{
					current++;
					continue;
				}

				if (!used.Contains(current))
					result.Add(UIntToIp(current) + "/32");

				// endVal is below uint.MaxValue, so incrementing past it ends the loop without
				// wrapping around.
				current++;
			}

			// A shortfall throws instead of returning a partial list, so callers get either
			// exactly peerCount addresses or an exception.
			if (result.Count < peerCount)
				throw new InvalidOperationException(
					"Es sind nicht genügend freie IPs im Bereich 10.0.0.1–10.255.255.254 verfügbar.");

			return result;
		}

		/// <summary>
		/// Exemplarisch in deinem WireGuardController
		/// </summary>
		[HttpPost]
		public async Task<IActionResult> ExDeleteWireGuardConfig(string configName)
		{
			// The name is checked before it is used in a path or a query; invalid names return an
			// error without touching anything.
			if (!IsValidConfigName(configName))
				return Json(new { success = false, error = "Ungültiger Schnittstellenname." });
			try
			{
				string configDir = null;
				// Linux uses the fixed /etc/wireguard directory; every other platform asks for the
				// configured folder.
				if (OperatingSystemIsLinux())
					configDir = "/etc/wireguard";
				else
					configDir = await GetWireGuardConfigFolderPath();

				string filePath = Path.Combine(configDir, configName + ".conf.dpapi");

				var activeInterfaces = await GetActiveWireGuardNames();
				// A running interface is stopped first; a failure is detected only when the result
				// value is an IDictionary whose "success" entry is false.
				if (activeInterfaces.ContainsKey(configName))
				{
					var stopResult = await DeactivateWireGuard(configName);
					if (stopResult is JsonResult jr && jr.Value is IDictionary<string, object> dict && !((bool)dict["success"]))
						return Json(new { success = false, error = "Fehler beim Deaktivieren vor dem Entfernen." });
				}

				// Only the configuration row is removed here; card-terminal and boarding rows are
				// left as they are, and no file is deleted.
				var config = await _context.WireguardConfiguration.FirstOrDefaultAsync(w => w.Name == configName);
				if (config != null)
				{
					_context.WireguardConfiguration.Remove(config);
					await _context.SaveChangesAsync();
				}

				// The refreshed grid is forwarded through its dynamic "content" property; if the
				// grid result is not a JsonResult, content is null.
				var result = await WgInterfaceGrid();
				var data = (result as JsonResult)?.Value;

				return Json(new
				{
					success = true,
					message = $"Konfiguration {configName} wurde entfernt.",
					content = data == null ? null : (object)((dynamic)data).content
				});
			}
			catch (Exception ex)
			{
				// Any exception, including one from the steps above, becomes a success=false JSON
				// reply with the message text.
				return Json(new { success = false, error = $"Fehler beim Entfernen: {ex.Message}" });
			}
		}

		[HttpPost]
		public async Task<IActionResult> DeleteWireGuardConfig(string configName)
		{
			// Unlike the variant above, this action has no surrounding try/catch, so database
			// errors propagate to the caller.
			if (!IsValidConfigName(configName))
				return Json(new { success = false, error = "Ungültiger Schnittstellenname." });

			// 1) Pfade ermitteln
			string configDir;
			// Here the check is inverted compared with the variant above: Windows resolves the
			// folder and every other platform uses /etc/wireguard.
			if (OperatingSystemIsWindows())
				configDir = await GetWireGuardConfigFolderPath();
			else
				configDir = "/etc/wireguard";

			// Stop logic reads "success" by reflection, which works with anonymous result objects.
			var activeInterfaces = await GetActiveWireGuardNames();
			if (activeInterfaces.ContainsKey(configName))
			{
				var stopResult = await DeactivateWireGuard(configName);
				// A missing "success" property or a non-bool value is not treated as a failure, and the
				// delete continues.
				if (stopResult is JsonResult jr && jr.Value?.GetType().GetProperty("success")?.GetValue(jr.Value) is bool success && !success)
					return Json(new { success = false, error = "Fehler beim Deaktivieren vor dem Entfernen." });
			}

			// 2) Datei(en) löschen
			string[] filesToTry;
			// Windows may hold a plain or a DPAPI-encrypted file, so both names are tried;
			// elsewhere only the .conf file is tried.
			if (OperatingSystemIsWindows())
			{
				filesToTry = new[]
				{
					// Unverschlüsselt
					Path.Combine(configDir, configName + ".conf"),
					// Verschlüsselt
					Path.Combine(configDir, configName + ".conf.dpapi"),
				};
			}
			else
			{
				filesToTry = new[]
				{
					Path.Combine(configDir, configName + ".conf"),
				};
			}

			foreach (var path in filesToTry)
			{
				// A missing file is skipped; a failed delete is logged and does not prevent the
				// database cleanup that follows.
				try
				{
					if (System.IO.File.Exists(path))
						System.IO.File.Delete(path);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "WireGuardController => Fehler beim Löschen der Datei {Path}", path);
				}
			}

			// 3) Aus der Datenbank löschen
			var wg = await _context.WireguardConfiguration.FirstOrDefaultAsync(w => w.Name == configName);
			// With no matching row, the action goes straight to refreshing the grid and still
			// reports success.
			if (wg != null)
			{
				// 1. Verwaiste WireGuardKartenterminal-Einträge und FK-Referenzen in Boarding aufräumen
				int wgId = wg.WireguardConfigurationId;
				// Dependent card-terminal rows are loaded so they can be removed together with
				// their configuration.
				var kts = await _context.WireGuardKartenterminal
					.Where(x => x.WireguardConfigurationId == wgId)
					.ToListAsync();
				if (kts.Any())
				{
					var ktIds = kts.Select(x => x.WireGuardKartenterminalId).ToList();
					// Boarding references are cleared before the terminals are removed, so no
					// boarding row points at a deleted terminal.
					var boardings = await _context.Boarding
						.Where(b => b.WireguardKartenterminalId.HasValue && ktIds.Contains(b.WireguardKartenterminalId.Value))
						.ToListAsync();
					foreach (var b in boardings)
						b.WireguardKartenterminalId = null;
					_context.WireGuardKartenterminal.RemoveRange(kts);
				}

				// 2. WireGuardConfiguration löschen
				_context.WireguardConfiguration.Remove(wg);
				// One SaveChangesAsync commits the cleared references and both removals together.
				await _context.SaveChangesAsync();
			}

			// 4) Aktualisierte Daten abfragen
			var result = await WgInterfaceGrid();
			// The reply's content comes from the interface grid, read after the deletion has been
			// saved.
			var data = (result as JsonResult)?.Value;

			return Json(new
			{
				success = true,
				message = $"Konfiguration \"{configName}\" wurde entfernt.",
				content = data == null ? null : (object)((dynamic)data).content
			});
		}


		/// <summary>
		/// Prüft im Abstand von intervalMilliseconds, ob die Statusdatei "status.txt" existiert
		/// und ob eine ihrer Zeilen "expectedAction;success" lautet.
		/// Wenn bis maxWaitMilliseconds nicht zutrifft, gilt der Vorgang als fehlgeschlagen.
		/// </summary>
		private async Task<bool> WaitForWireGuardStatusFileAsync(
			string configName,
			string expectedAction,
			string basePath,
			int maxWaitMilliseconds = 30_000,
			int intervalMilliseconds = 500)
		{
			// The status file is a single fixed name inside basePath; configName only appears in
			// the log message.
			string statusFilePath = Path.Combine(basePath, "status.txt");

			int waited = 0;
			// waited counts only the delays, not read time; with defaults this is at most 60 polls
			// of 500 ms.
			while (waited < maxWaitMilliseconds)
			{
				if (System.IO.File.Exists(statusFilePath))
				{
					// The file is deleted after every read attempt, so a result is never seen
					// twice by later waits.
					try
					{
						var lines = await System.IO.File.ReadAllLinesAsync(statusFilePath);
						// An empty file returns nothing here; it is deleted in finally and polling
						// continues.
						if (lines.Length > 0)
						{
							// Erwartetes Format: "Activate;success"
							var expectedPrefix = $"{expectedAction};success";
							// Lines must match exactly after trimming, ignoring case:
							// "Activate;SUCCESS" matches, "Activate;success;x" does not.
							var found = lines.Any(line => line.Trim().Equals(expectedPrefix, StringComparison.OrdinalIgnoreCase));

							if (found)
							{
								Log.Information($"WireGuardController => Statusdatei bestätigt Erfolg: {expectedPrefix}");
								return true;
							}
							else
							{
								Log.Warning($"WireGuardController => Statusdatei vorhanden, aber Inhalt nicht wie erwartet: {statusFilePath}");
								// A non-empty file without the expected line ends the wait at once
								// with false instead of polling further.
								return false;
							}
						}
					}
					finally
					{
						// Statusdatei in jedem Fall einmalig löschen, sobald wir sie gelesen haben
						try { System.IO.File.Delete(statusFilePath); } catch { }
					}
				}

				await Task.Delay(intervalMilliseconds);
				waited += intervalMilliseconds;
			}

			// Reached when no usable file appeared within maxWaitMilliseconds.
			Log.Warning($"WireGuardController => Statusdatei für {configName} nach {maxWaitMilliseconds} ms nicht gefunden oder war leer.");
			return false;
		}

		/// <summary>
		/// Ruft asynchron auf Docker-Host via Cli auf WireGuardController => DockerHost.cs
		/// </summary>
		public static async Task<string> RunDockerCommandAsync(string dockerArgs, int timeoutMs = 30_000)
		{
			// Runs the docker CLI found on the PATH, passing the arguments as one string.
			ProcessStartInfo psi = new ProcessStartInfo
			{
				FileName = "docker",
				Arguments = dockerArgs,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				CreateNoWindow = true
			};

			using (var process = Process.Start(psi)!)
			{
				// Both streams are read before waiting for exit, so a filled output pipe cannot
				// stall the process.
				var outputTask = process.StandardOutput.ReadToEndAsync();
				var errorTask = process.StandardError.ReadToEndAsync();

				// The token cancels only the wait for exit once timeoutMs has elapsed.
				using var cts = new CancellationTokenSource(timeoutMs);
				try
				{
					await process.WaitForExitAsync(cts.Token);
				}
				catch (OperationCanceledException)
				{
					// On timeout the process tree is killed and an error text is returned instead
					// of an exception, so callers must inspect the string.
					try { process.Kill(entireProcessTree: true); } catch { }
					Log.Warning($"WireGuardController => RunDockerCommand Timeout nach {timeoutMs} ms: docker {dockerArgs}");
					return $"Fehler: Timeout nach {timeoutMs} ms";
				}

				string output = await outputTask;
				string error = await errorTask;

				// Stdout is preferred; stderr is returned only when stdout is blank, and the exit
				// code is not checked.
				return !string.IsNullOrWhiteSpace(output) ? output : error;
			}
		}

		/// <summary>
		/// Ruft synchron auf Docker-Host via Cli auf WireGuardController => DockerHost.cs
		/// </summary>
		public static string RunDockerCommand(string dockerArgs)
		{
			// Blocks the calling thread until the async call finishes or times out.
			return RunDockerCommandAsync(dockerArgs).GetAwaiter().GetResult();
		}


		private static bool OperatingSystemIsLinux() => OperatingSystem.IsLinux();

		private static bool OperatingSystemIsWindows() => OperatingSystem.IsWindows();

		/// <summary>
		/// Validiert einen Schnittstellennamen gegen Path Traversal — erlaubt nur
		/// alphanumerische Zeichen, Unterstriche und Bindestriche, max. 64 Zeichen.
		/// </summary>
		private static bool IsValidConfigName(string name)
		{
			// Blank names fail before the regex runs.
			if (string.IsNullOrWhiteSpace(name))
				return false;

			// First character alphanumeric, then up to 63 of letters, digits, "_" or "-": "wg0"
			// passes; "-wg", "../x" and "wg.0" fail.
			return Regex.IsMatch(name, @"^[a-zA-Z0-9][a-zA-Z0-9_\-]{0,63}$");
		}

		/// <summary>
		/// Baut einen Datei-Pfad und verifiziert, dass er innerhalb des erlaubten Verzeichnisses bleibt.
		/// </summary>
		private static string SanitizeConfigPath(string configDir, string configName, string extension = ".conf")
		{
			if (!IsValidConfigName(configName))
				throw new InvalidOperationException("Ungültiger Schnittstellenname.");

			// GetFullPath resolves any "." or ".." segments; with "/etc/wireguard" and "wg0" the
			// result is "/etc/wireguard/wg0.conf".
			var fullPath = Path.GetFullPath(Path.Combine(configDir, configName + extension));
			var baseDir = Path.GetFullPath(configDir);
			// The appended separator stops a sibling such as "/etc/wireguard2" from passing as a
			// prefix of "/etc/wireguard".
			if (!fullPath.StartsWith(baseDir + Path.DirectorySeparatorChar) && fullPath != baseDir)
				throw new InvalidOperationException("Ungültiger Pfad.");

			return fullPath;
		}

		private static async Task<string> RunWireGuardCommand(string args)
		{
			// Calls plain "wg" from the PATH, unlike the key methods, which first resolve the
			// executable path.
			var output = await RunCommand("wg", args, 10000);
			return output;
		}

		private static void CleanupExpiredCacheEntries()
		{
			var now = DateTime.UtcNow;
			// Cleanup runs at most once every five minutes, tracked by the shared
			// _lastCacheCleanup timestamp.
			if ((now - _lastCacheCleanup).TotalMinutes < 5)
				return;

			_lastCacheCleanup = now;

			// Use ToList() to avoid "collection was modified" during enumeration
			var expiredKeys = _wgDumpCache
				.Where(kv => (now - kv.Value.Timestamp).TotalMinutes > 5)
				.Select(kv => kv.Key)
				.ToList();

			// Each expired interface loses both its cache entry and its semaphore; the semaphore
			// is disposed after it is removed.
			foreach (var interfaceName in expiredKeys)
			{
				_wgDumpCache.TryRemove(interfaceName, out _);
				if (_wgDumpLocks.TryRemove(interfaceName, out var sem))
				{
					try { sem.Dispose(); } catch { }
				}
			}
		}

		internal static async Task<string> GetDumpCachedAsync(string interfaceName, int ttlSeconds = 5)
		{
			// Blank names return an empty string without running wg.
			if (string.IsNullOrWhiteSpace(interfaceName)) return string.Empty;

			// nur gültige WireGuard-Schnittstellennamen an das wg-Kommando übergeben
			if (!Regex.IsMatch(interfaceName, @"^[a-zA-Z0-9_=+.\-]+$")) return string.Empty;

			// Lock-free fast path: a fresh entry is returned without touching the semaphore.
			if (_wgDumpCache.TryGetValue(interfaceName, out var entry))
			{
				if ((DateTime.UtcNow - entry.Timestamp) < TimeSpan.FromSeconds(ttlSeconds))
					return entry.Output ?? string.Empty;
			}

			// One semaphore per interface, so concurrent callers for the same interface run wg
			// once while other interfaces proceed in parallel.
			var sem = _wgDumpLocks.GetOrAdd(interfaceName, (_) => new SemaphoreSlim(1, 1));

			// If the lock is not acquired within 10 seconds, cached output is returned whatever
			// its age, or an empty string if there is none.
			var acquired = await sem.WaitAsync(TimeSpan.FromSeconds(10));
			if (!acquired)
				return _wgDumpCache.TryGetValue(interfaceName, out var e) ? e.Output ?? string.Empty : string.Empty;

			try
			{
				// Re-checked under the lock because a caller that held it may have just refreshed
				// the entry.
				if (_wgDumpCache.TryGetValue(interfaceName, out entry))
				{
					if ((DateTime.UtcNow - entry.Timestamp) < TimeSpan.FromSeconds(ttlSeconds))
						return entry.Output ?? string.Empty;
				}

				var output = await RunWireGuardCommand($"show {interfaceName} dump");
				output = output ?? string.Empty;

				// don't cache obvious "no such device" outputs as valid dump
				if (output.IndexOf("Unable to access interface", StringComparison.OrdinalIgnoreCase) >= 0 ||
					output.IndexOf("No such device", StringComparison.OrdinalIgnoreCase) >= 0 ||
					output.IndexOf("cannot find device", StringComparison.OrdinalIgnoreCase) >= 0 ||
					output.IndexOf("does not exist", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					// Error texts become an empty dump, and that empty result is cached for the
					// TTL like any other output.
					output = string.Empty;
				}

				_wgDumpCache[interfaceName] = (DateTime.UtcNow, output);

				// This entry was just stamped, so cleanup never removes the semaphore that is
				// released in finally.
				CleanupExpiredCacheEntries();

				return output;
			}
			finally
			{
				sem.Release();
			}
		}

		internal static async Task<List<string>> GetInterfacesCachedAsync(int ttlSeconds = 5)
		{
			// Within the TTL every caller receives the same cached List instance.
			if (_wgInterfacesCache.HasValue)
			{
				var (ts, _, items) = _wgInterfacesCache.Value;
				if ((DateTime.UtcNow - ts) < TimeSpan.FromSeconds(ttlSeconds))
					return items;
			}

			// One global lock guards the interface list, since there is a single cache entry.
			var acquired = await _wgInterfacesLock.WaitAsync(TimeSpan.FromSeconds(10));
			if (!acquired)
				return (_wgInterfacesCache.HasValue ? _wgInterfacesCache.Value.interfaces : null) ?? new List<string>();

			try
			{
				// re-check inside lock
				if (_wgInterfacesCache.HasValue)
				{
					var (ts, _, items) = _wgInterfacesCache.Value;
					if ((DateTime.UtcNow - ts) < TimeSpan.FromSeconds(ttlSeconds))
						return items;
				}

				// Output is split on any whitespace, so "wg0 wg1\n" becomes ["wg0", "wg1"].
				var output = await RunWireGuardCommand("show interfaces");
				output = output ?? string.Empty;
				// robust aufteilen (Whitespaces + Zeilenumbrüche)
				var interfaces = output
					.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries)
					.ToList();

				_wgInterfacesCache = (DateTime.UtcNow, output, interfaces);
				return interfaces;
			}
			finally
			{
				_wgInterfacesLock.Release();
			}
		}

		private async Task<string> GeneratePrivateKey()
		{
			var wgExe = await GetWireGuardExecutablePath();
			// A blank resolved path falls back to "wg" from the PATH.
			if (string.IsNullOrWhiteSpace(wgExe)) wgExe = "wg";

			// Trimming drops the trailing newline from the key that wg prints.
			var output = await RunCommand(wgExe, "genkey");
			return output?.Trim() ?? string.Empty;
		}
		private async Task<string> GeneratePublicKey(string privateKey)
		{
			var wgExe = await GetWireGuardExecutablePath();
			if (string.IsNullOrWhiteSpace(wgExe)) wgExe = "wg";

			var psi = new ProcessStartInfo
			{
				FileName = wgExe,
				Arguments = "pubkey",
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				CreateNoWindow = true
			};
			using var process = new Process { StartInfo = psi };
			process.Start();

			// The private key is sent on stdin rather than as a command-line argument.
			await process.StandardInput.WriteLineAsync(privateKey);

			// Closing stdin signals end of input, which wg pubkey needs before it writes the
			// public key.
			process.StandardInput.Close();

			string output = await process.StandardOutput.ReadToEndAsync();
			string error = await process.StandardError.ReadToEndAsync();

			await process.WaitForExitAsync();

			// Any stderr text throws, even if stdout holds a key; the exit code is not checked.
			if (!string.IsNullOrWhiteSpace(error))
			{
				throw new Exception("Fehler beim Generieren des Public Keys: " + error);
			}

			return output.Trim();
		}
		private static byte[] GenerateQrPng(string text)
		{
			// Payload für QR
			var payload = text;

			using var qrGenerator = new QRCodeGenerator();
			// Error-correction level Q, with UTF-8 forced and declared through ECI mode.
			using var qrCodeData = qrGenerator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.Q, true, false, QRCodeGenerator.EciMode.Utf8);
			var pngQr = new PngByteQRCode(qrCodeData);
			// Renders 8 pixels per module with a quiet zone and returns the PNG file bytes.
			return pngQr.GetGraphic(8, drawQuietZones: true);
		}
		private async Task<string> GeneratePreSharedKey()
		{
			var wgExe = await GetWireGuardExecutablePath();
			if (string.IsNullOrWhiteSpace(wgExe)) wgExe = "wg";

			// Same path fallback and trimming as private key generation, using wg genpsk.
			var output = await RunCommand(wgExe, "genpsk");
			return output?.Trim() ?? string.Empty;
		}
	}
}
