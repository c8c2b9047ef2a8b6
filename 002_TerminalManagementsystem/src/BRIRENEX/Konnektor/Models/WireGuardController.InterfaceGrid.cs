/*
 * Builds the HTML for a two-column WireGuard interface view and returns it as JSON, and separately
 * checks an e-mail address. WgInterfaceGrid takes configuration names from the .conf files in the
 * config folder. Before that, it writes back any configuration that exists only in the database.
 * It then tags each name as active or not, downloadable or not, and with its free participant
 * count. Active rows come before inactive ones, and the buttons offered depend on the current
 * user's rights. Both actions catch exceptions and report the failure inside the JSON result.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace BRIRENEX.Konnektor.Models
{
	public partial class WireGuardController : Controller
	{
		/// <summary>
		/// Returns { content, error }. On success error stays null and content holds the full
		/// markup; configName only decides which row gets the table-marked class.
		/// </summary>
		[ActionName("GetWireGuardConnections")]
		public async Task<IActionResult> WgInterfaceGrid(bool? isActive = null, string? configName = null)
		{
			string? columnBody = null;
			StringBuilder colBody = new StringBuilder();
			try
			{
				/// → GridView
				/// ====================================================================================================

				/// Pfad zur WireGuard-Konfigurationsdatei generieren
				string wgConfigFolderPath =
					OperatingSystemIsLinux()
						? "/etc/wireguard"
						: (await GetWireGuardConfigFolderPath());

				// Only the non-Linux lookup can yield a blank path. Throwing here jumps to the
				// catch below, which returns empty content with this message.
				if (string.IsNullOrWhiteSpace(wgConfigFolderPath))
				{
					throw new InvalidOperationException("WireGuard-Konfigurationsordner konnte nicht ermittelt werden.");
				}
				// Creates the folder if it is missing and does nothing otherwise, so the file
				// enumeration below does not fail on a fresh system.
				Directory.CreateDirectory(wgConfigFolderPath);

				/// ====================================================================================================
				/// Status & Inhalte
				var activeConfigs = await GetActiveWireGuardNames();

				// The *.conf* pattern also matches suffixed copies, and each name is cut at the
				// first .conf. So wg0.conf and wg0.conf.bak both yield wg0 and collapse into one
				// case-insensitive entry. A file named just .conf gives an empty name and is
				// dropped.
				var configNamesOnDisk = Directory
					.EnumerateFiles(wgConfigFolderPath, "*.conf*")
					.Distinct() // physische Konfigurationsdateien
					.Select(filePath =>
					{
						var fileName = Path.GetFileName(filePath);
						var idx = fileName.IndexOf(".conf", StringComparison.OrdinalIgnoreCase);
						return idx > 0 ? fileName.Substring(0, idx) : Path.GetFileNameWithoutExtension(fileName);
					})
					.Where(n => !string.IsNullOrWhiteSpace(n))
					.ToHashSet(StringComparer.OrdinalIgnoreCase);

				// Read-only query with change tracking off; only name, id and raw text are loaded.
				var configsFromDb = await _context.WireguardConfiguration
					.AsNoTracking()
					.Select(c => new
					{
						c.Name,
						c.WireguardConfigurationId,
						c.RawConfigContent
					})
					.ToListAsync(); // Konfigurationen aus Datenbank

				/// → Fehlende .conf-Datei aus der Datenbank wiederherstellen
				var dbConfigs = configsFromDb
					.Where(x => !string.IsNullOrWhiteSpace(x.Name))
					.Where(x => !configNamesOnDisk.Contains(x.Name!))
					.Where(x => !string.IsNullOrWhiteSpace(x.RawConfigContent))
					.ToList();

				// The restore candidates are database rows that have a name and content but no
				// file on disk. They are written as files before the grid is built.
				if (dbConfigs.Count > 0)
				{
					// UTF-8 without a byte order mark, so the written file starts directly with
					// the configuration text.
					var enc = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

					foreach (var cfg in dbConfigs)
					{
						// Each restore has its own try, so one failing entry is logged and the
						// remaining ones are still written.
						try
						{
							// Content that is blank after cleaning is skipped, so that name stays
							// off the grid.
							var normalizedContent = CleanWireGuardConfigText(cfg.RawConfigContent);
							if (string.IsNullOrWhiteSpace(normalizedContent))
							{ continue; }

							// The name joins the set only after a successful write, so a failed
							// restore leaves it out of the grid.
							var configFilePath = SanitizeConfigPath(wgConfigFolderPath, cfg.Name!, ".conf");
							await System.IO.File.WriteAllTextAsync(configFilePath, normalizedContent, enc);
							// ConfigName aus der Datenbank zur Menge der Namen hinzufügen
							configNamesOnDisk.Add(cfg.Name!);
						}
						catch (Exception ex)
						{
							Log.Error(ex, "WireGuardController => Fehlende WireGuard-CONF konnte nicht aus der DB rekonstruiert werden. Name={ConfigName}", cfg.Name);
						}
					}
				}

				/// Konfigurationsnamen → ID (aus DB)
				var dbMap = configsFromDb
					.Where(x => !string.IsNullOrWhiteSpace(x.Name))
					.GroupBy(x => x.Name!, StringComparer.OrdinalIgnoreCase)
					.ToDictionary(g => g.Key, g => g.First().WireguardConfigurationId, StringComparer.OrdinalIgnoreCase);

				/// ========================================================================
				/// → Liste für Tabelle
				var configsList = configNamesOnDisk.Select(name => new
				{
					Name = name,
					Activated = activeConfigs.ContainsKey(name),
					Downloadable = dbMap.ContainsKey(name)
				}).ToList();

				/// → 1. Position der Tabelle: Aktivierte Einträge
				var firstConfigs = configsList
					.Where(x => x.Activated == true)
					.OrderBy(x => x.Name).ToList();
				/// → 2. Position der Tabelle: Deaktivierte Einträge
				var secondConfigs = configsList
					.Where(x => x.Activated == false)
					.OrderBy(x => x.Name).ToList();
				/// Zuweisung der Tabelle
				configsList = firstConfigs.Concat(secondConfigs).ToList();

				/// ==================================================================================================
				/// → Schnittstellen
				colBody.Append("<div id=\"columns\" class=\"wg-columns\">");

				/// → Linke Tabelle: Schnittstellenübersicht
				colBody.Append("<div class=\"col1 wg-col wg-col--left\">");
				colBody.Append("<div class=\"col-header wg-col-header\">");
				colBody.Append("<h4 class=\"mb-2\">Schnittstellen</h4>");

				colBody.Append("<div class=\"row\">");

				colBody.Append("<div class=\"col-6\">");
				colBody.Append("<input type=\"text\" id=\"Filter\" name=\"Filter\" class=\"form-control form-control-sm w-100 shadow\" placeholder=\"Schnellsuche\" />");
				colBody.Append("</div>");

				colBody.Append("<div class=\"col-6\">");
				colBody.Append("<div class=\"btn-group btn-group-sm float-end\" role=\"group\">");
				// Rights are loaded once per request and reused for the header buttons and for
				// every row's status toggle.
				var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
				// Download needs the All right checked via HasRight, while delete tests the list
				// directly for Verbindung.Delete. Both buttons are rendered disabled; the refresh
				// button is always present.
				if (HasRight(berechtigungen, "All"))
				{
					colBody.Append("<button type=\"button\" class=\"DownloadConfig btn btn-outline-dark\" disabled title=\"Server- und Client-Konfiguration herunterladen\"><i class=\"fa fa-download\"></i></button>");
				}
				if (berechtigungen.Contains("Verbindung.Delete"))
				{
					colBody.Append("<button type=\"button\" class=\"DeleteWireGuard btn btn-outline-danger\" disabled title=\"Entfernen\"><i class=\"fa fa-trash-can\"></i></button>");
				}
				colBody.Append("<button type=\"button\" class=\"RefreshInterfaces btn btn-outline-dark\" title=\"Aktualisieren\"><i class=\"fa fa-refresh\"></i></button>");
				colBody.Append("</div>");
				colBody.Append("</div>");

				colBody.Append("</div>");

				colBody.Append("</div>"); // col-header

				colBody.Append("<div class=\"col-body wg-col-body\">");
				colBody.Append("<table class=\"table table-sm\" style=\"font-size: 0.9em;\">");
				colBody.Append("<tbody class=\"markableWireGuard\">");

				// Maps a configuration name to its free participant slots; names missing from it
				// show 0 below.
				var wgTeilnehmerLimit = await ErmittleFreieTeilnehmerPlaetze();

				// Downloadable is true when the name has a database row, matched ignoring case;
				// for duplicate names the first id is kept. Rows arrive with active entries first,
				// each group sorted by name, so an active wg2 comes before an inactive wg0.
				foreach (var config in configsList)
				{
					string rowConfigName = config.Name ?? string.Empty;
					// The name is URL-escaped for the data-config attribute and HTML-encoded for
					// the cell text. For example, wg 0 becomes wg%200 in the attribute.
					string safeConfigName = Uri.EscapeDataString(rowConfigName);
					string safeConfigNameHtml = HtmlEncoder.Default.Encode(rowConfigName);
					var isEnabled = config?.Activated == true;
					var isDownloadable = config?.Downloadable == true;
					// Highlights the row whose name equals the configName argument, ignoring case;
					// a null argument marks no row.
					string tableMarked = string.Equals(rowConfigName, configName, StringComparison.OrdinalIgnoreCase) ? "config-row table-marked" : "config-row";

					string btnClassStatus = config!.Activated ? "btn-success" : "btn-danger";
					string btnClassStatusText = config.Activated ? "Aktiv" : "Inaktiv";
					string btnClassStatusTitle = config.Activated ? @"Klicken zum Deaktivieren" : @"Klicken zum Aktivieren";
					string btnClassStatusTagHelper = "";
					// Without Verbindung.Change the toggle gets the disabled attribute and cannot
					// be clicked.
					if (!berechtigungen.Contains("Verbindung.Change"))
					{
						btnClassStatusTagHelper = "disabled";
					}

					/// Teilnehmeranzahl-Suche
					int teilnehmerFrei;
					// Blank names and names absent from the limit map both fall back to 0 free
					// slots.
					if (string.IsNullOrWhiteSpace(rowConfigName) || !wgTeilnehmerLimit.TryGetValue(rowConfigName, out var freiWert))
					{ teilnehmerFrei = 0; }
					else
					{ teilnehmerFrei = freiWert; }

					// The data attributes carry the active and downloadable states as 1/0 flags,
					// plus the free slot count, for scripts reading the row.
					colBody.Append($"<tr class=\"{tableMarked}\" data-config=\"{safeConfigName}\" data-active=\"{(isEnabled ? 1 : 0)}\" data-downloadable=\"{(isDownloadable ? 1 : 0)}\" data-teilnehmer-frei=\"{teilnehmerFrei}\">");
					colBody.Append($"<td>{safeConfigNameHtml}</td>");
					colBody.Append("<td class=\"text-end\">");
					colBody.Append($"<button type=\"button\" class=\"WgStatusToggle btn btn-sm {btnClassStatus} shadow-sm\" data-active=\"{(isEnabled ? 1 : 0)}\" style=\"min-width:110px;\" title=\"{btnClassStatusTitle}\" {btnClassStatusTagHelper}>{btnClassStatusText}</button>");
					colBody.Append("</td>");
					colBody.Append("</tr>");
				}

				colBody.Append("</tbody></table>");
				colBody.Append("</div>"); // col-body
				colBody.Append("</div>"); // col1


				/// → Rechte Tabelle: Schnittstellendetails
				colBody.Append("<div class=\"col2 wg-col wg-col--right\">");
				colBody.Append("<div class=\"col-header wg-col-header\">");

				colBody.Append("<div class=\"d-none\" id=\"viaImport\"></div>");
				colBody.Append("<h4 class=\"mb-2\">Details</h4>");

				colBody.Append("</div>");

				colBody.Append("<div class=\"col-body wg-col-body\">");
				// The right column only holds a hint text until content is placed into
				// #interfaceDetails.
				colBody.Append("<div id=\"interfaceDetails\">");
				colBody.Append("<p class=\"text-muted\">Bitte links eine Schnittstelle auswählen.</p>");
				colBody.Append("</div>");
				colBody.Append("</div>");
				colBody.Append("</div>");

				colBody.Append("</div>"); // :columns

				return Json(new { content = colBody.ToString(), error = columnBody });
			}
			catch (Exception ex)
			{
				// The base exception's message is returned, and content keeps whatever markup had
				// been appended before the failure.
				string errorMessage = ex.GetBaseException().Message;
				return Json(new { content = colBody.ToString(), error = errorMessage });
			}
		}

		/// <summary>
		/// Prüft die Gültigkeit einer E-Mail-Adresse.
		/// </summary>
		/// <param name="toEmail">Ziel-E-Mail-Adresse</param>
		/// <returns>JSON-Antwort mit Erfolgsstatus und Fehlermeldung, falls zutreffend.</returns>
		[ActionName("ValidateMailAddress")]
		public async Task<IActionResult> ValidateMailadress(string toEmail)
		{
			try
			{
				/// ✉️ Validierung
				toEmail = (toEmail ?? string.Empty).Trim();
				// Null input becomes an empty string and is trimmed, so null, empty and
				// whitespace-only input all give the missing-address message.
				if (string.IsNullOrWhiteSpace(toEmail))
				{ return Json(new { success = false, errormessage = "E-Mail-Adresse fehlt." }); }

				// EmailAddressAttribute checks only the basic form around the @. Constructing
				// MailAddress below is a second check that rejects input it cannot parse.
				var emailAttr = new System.ComponentModel.DataAnnotations.EmailAddressAttribute();
				if (!emailAttr.IsValid(toEmail))
				{ return Json(new { success = false, errormessage = "Ungültige E-Mail-Adresse." }); }

				/*  (Optional)  zusätzliche Prüfung: */
				try { _ = new System.Net.Mail.MailAddress(toEmail); }
				catch { return Json(new { success = false, errormessage = "Ungültige E-Mail-Adresse." }); }
				#region Meldungen
				// The single success message is joined with <br/>, and blank entries would be
				// skipped.
				List<string> resultsText = new List<string>
				{
					"Mailadresse wurde validiert."
				};
				var results = resultsText.ToList();
				return Json(new { success = true, message = string.Join("<br/>", results.Where(r => !string.IsNullOrWhiteSpace(r))) });
				#endregion
			}
			catch (Exception ex)
			{
				Log.Error(ex, "WireGuardController => Fehler bei der Validierung der E-Mailadresse");
				// Unexpected errors are logged and returned with the base exception message.
				return Json(new { success = false, errormessage = "Fehler bei der Validierung der E-Mailadresse: " + ex.GetBaseException().Message });
			}
		}

	}
}
