using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Services.WireGuard;

namespace BRIRENEX.Konnektor.Models
{
    /// <summary>
    /// Stellt Aktionen zur Interaktion mit WireGuard über den Webserver der Konnektor-Desktop-Anwendung bereit.
    /// </summary>
    /// <remarks>Dieser Controller stellt Schnittstellen für Front-End-Clients bereit, um WireGuard-Verbindungen zu verwalten, zu überwachen und zu konfigurieren. 
    /// Es bietet Endpunkte zum Abrufen des Verbindungsstatus, zum Verwalten von Interfaces, zum Aktualisieren von Einstellungen, zum Importieren von Konfigurationen und zum Ausführen von Diagnosewerkzeugen wie Ping- und Traceroute-Tests.
    ///
    /// Viele Vorgänge erfordern erhöhte Berechtigungen, wie in den einzelnen Aktionsmethoden angegeben. Die Controller-Methoden besonders 
    /// in solchen, die den PrivateKey verarbeiten, sollten sich an das Need-to-Know-Prinzip orientieren und Fehler möglichst verhindern.</remarks>
    public partial class WireGuardController : Controller
    {

        /// <summary>
        /// Generiert ein HTML-Formular mit den voreingestellten Einstellungen und Werten für eine neue WireGuard-Konfiguration.
        /// Die hier abrufbaren Werte sind Vorschläge und sind entsprechend der Serverseite noch besonders zu prüfen.
        ///
        /// Falls Konfigurationsdaten übergeben wurden, ist das HTML-Formular entsprechend vorbelegt.
        /// </summary>
        /// <param name="configData">Dictionary mit den Informationen zur ursprünglichen Konfiguration.
        /// Kann auch null sein, wenn es bisher noch keine gültige und genutzte Konfiguration gibt.</param>
        /// <returns>Ein Tupel (HTML, ViaImport, Meldung) mit dem generierten HTML-Formular, einem Flag, ob die Daten aus einem Import stammen, und einer optionalen Meldung.</returns>
        public async Task<(string html, bool? viaImport, string? message)> GenerateNewWireGuardConfigForm(Dictionary<string, string>? configData = null, bool? viaImport = false, string? newConfigName = null)
        {
            string? message = null;

            var sb = new StringBuilder();
            sb.Append("<div id='newConfigForm'>");
            sb.Append("<table class='table table-sm table-borderless w-100' style='font-size: 0.85em;'>");
            sb.Append("<colgroup><col style='width:35%'/><col style='width:65%'/></colgroup>");
            sb.Append("<tbody>");

            // Bestehende Konfigurationen aus der Datenbank abfragen
            var existingConfigs = _context.WireguardConfiguration.AsNoTracking().ToList();
            var existingConfigsAsList = existingConfigs;

            // Bereits vorhandene Interface-Namen holen
            List<string> bestehendeNamenListe = new List<string>();
            string configName;
            if (existingConfigs.Any())
            {
                bestehendeNamenListe = existingConfigs.Select(f => f.Name).Distinct().ToList();
                if (newConfigName != null && !bestehendeNamenListe.Contains(newConfigName))
                {
                    //benutze den vorgeschlagenen Namen, weil möglich.
                    configName = newConfigName;
                }
                else
                {
                    // Prüfe auf bestehende Konfigurationen vom Format TMS-KT-WG{Number}
                    var existingNumbers = bestehendeNamenListe.Select(f =>
                    {
                        // Only names of exactly this pattern count. TMS-KT-WG3-alt or user-chosen
                        // names are ignored when picking the next number.
                        var match = System.Text.RegularExpressions.Regex.Match(f, @"^TMS-KT-WG(\d+)$");
                        return match.Success ? (int?)int.Parse(match.Groups[1].Value) : null;
                    }).Where(i => i.HasValue).Select(i => i!.Value);

                    // Generiere den nächsten Namen mit der höchsten vorhandenen Nummer + 1
                    int nextNumber = existingNumbers.Any() ? (existingNumbers.Max()) + 1 : 0;

                    // An interface name from the passed config data takes precedence over the
                    // generated name.
                    configName =
                        configData?.GetValueOrDefault("Interface") ??
                        $"TMS-KT-WG{nextNumber}";

                    if (!string.IsNullOrEmpty(newConfigName))
                        message = $"Da die Schnittstellenbezeichnung {newConfigName} bereits vergeben ist, wurde automatisch eine neue eindeutige Bezeichnung {configName} zugewiesen. ";
                }
            }
            else
            {
                // Setze eine Startnummer von 0, wenn keine existierenden Konfigurationen vorhanden sind
                configName = "TMS-KT-WG0";
            }
            string? Adresse = configData?.GetValueOrDefault("Address");
            string? mtu = configData?.GetValueOrDefault("MTU");
            string? listenPort = configData?.GetValueOrDefault("ListenPort");
            string? PrivateKey = configData?.GetValueOrDefault("PrivateKey");
            string? PublicKeyClient = configData?.GetValueOrDefault("PublicKey");
            string? AllowedIPs = configData?.GetValueOrDefault("AllowedIPs");
            string? Endpoint = configData?.GetValueOrDefault("Endpoint");
            string? keepalive = configData?.GetValueOrDefault("PersistentKeepalive");

            // Ermittele über alle TMS-Konnektor-Interfaces belegten VPN-Ranges, 
            // um dann den ersten freien Subnetzbereich zu finden

            var vorschlag = WireGuardSubnetz.Berechne(
                anzahlTeilnehmer: 1,
                serielleWireGuardInterfaceNr: null,
                belegteNetze: ErmittleWireGuardBelegung(null)
            );

            // An invalid subnet suggestion does not stop the form. The error is only passed on as
            // the message, and the subnet field still gets whatever the suggestion holds.
            if (!vorschlag.Gueltig)
            {
                message = vorschlag.Fehler;
            }

            // Nächsten freien ListenPort im konfigurierten Bereich ermitteln
            int listeningPort;
            // A port from the passed config data is kept. Only when none is given is the next free
            // port searched in the configured range.
            if (listenPort == null)
            {
                listeningPort = FindNextFreeListenPort(null, null, existingConfigsAsList);
                // -1 means the range has no free port. The whole form is then replaced by an error
                // alert, and viaImport is returned as false.
                if (listeningPort == -1)
                {
                    return ("<div class='alert alert-danger'>Kein freier Port im Bereich " +
                            WireGuardPortRange.FromConfiguration(_configuration).Describe() + " verfügbar.</div>",
                            viaImport: false, null);
                }
            }
            else
            {
                listeningPort = int.Parse(listenPort); //für den Fall, dass es sie schon gibt
            }

            if (keepalive == null)
            {
                // 25 seconds is also the lower bound of the keepalive input below.
                keepalive = "25";
            }
            string? endPointIpAdresse = null;
            var (success, ipAddress, errorMessage) = await ResolvePublicEndpointIp();
            if (success)
            {
                endPointIpAdresse = $"{ipAddress}:{listeningPort}";
            }
            else
            {
                message = errorMessage;
                message = "Fehler bei der Vergabe der IP-Adresse: " + message;
            }

            // Schnittstelle
            sb.Append("<tr><td class='fw-bold'>Schnittstelle</td><td>");
            // Values are HTML-encoded because they are inserted into single-quoted attributes and
            // may come from stored or imported data.
            sb.Append($"<input type='text' class='form-control form-control-sm w-50' name='Interface' value='{WebUtility.HtmlEncode(configName)}' />");
            sb.Append("</td></tr>");

            // Anzahl der Teilnehmer
            sb.Append("<tr><td>Anzahl der Teilnehmer</td><td>");
            // The default of 1 participant matches anzahlTeilnehmer: 1 used for the subnet
            // suggestion above. The 1 to 5000 range is enforced only by the browser.
            sb.Append($"<input type='number' class='form-control form-control-sm w-50' name='AnzahlDerPeer' min='1' max='{WireGuardSubnetz.MaxTeilnehmer}' value='1' required />");
            sb.Append("</td></tr>");

            // Subnetz
            sb.Append("<tr><td>Subnetz</td><td>");
            sb.Append($"<input type='text' class='form-control form-control-sm w-50' name='Subnetz' value='{WebUtility.HtmlEncode(vorschlag.Subnetz)}' />");
            sb.Append("</td></tr>");

            // Netzbereich
            sb.Append("<tr><td>Netzbereich</td><td id='wgNetz'>-</td></tr>");

            // Nutzbare Adressen
            sb.Append("<tr><td>Nutzbare Adressen</td><td id='wgHosts'>-</td></tr>");

            // Teilnehmer-Adressen       
            sb.Append("<tr><td>Teilnehmer-Adressen</td><td id='wgTeilnehmer'>-</td></tr>");

            // Freie Plätze
            sb.Append("<tr><td>Freie Plätze</td><td id='wgFrei'>-</td></tr>");

            //keepAlivePeriode
            sb.Append("<tr><td>Erhaltungsintervall</td><td>");
            sb.Append($"<input type='number' class='form-control form-control-sm w-50' name='PersistentKeepalive' min='25' max='3600' value='{WebUtility.HtmlEncode(keepalive)}' required />");
            sb.Append("</td></tr>");

            // Server-Konfiguration
            sb.Append("<tr><td colspan='2' class='fw-bold pt-3'>Server-Konfiguration</td></tr>");

            // A private key in the config data marks the data as imported. This is the only place
            // that sets viaImport to true.
            if (PrivateKey != null)
            {
                // Der Serverteil stammt aus dem Import.
                sb.Append("<tr><td>Privater Schlüssel</td><td>");
                // Without the "All" right, the key is not written into the page at all, so it is
                // neither visible nor posted with the form.
                if (HasRight(await getBerechtigungen(User?.Identity?.Name), "All"))
                {
                    sb.Append($"<input type='text' class='form-control form-control-sm' name='Server.PrivateKey' value='{WebUtility.HtmlEncode(PrivateKey)}' readonly />");
                }
                else
                {
                    sb.Append("<span class='text-muted'>Nur mit allen Berechtigungen für Verbindung sichtbar</span>");
                }
                viaImport = true;
            }
            else
            {
                // The value is a fixed placeholder text, not a key, and it is posted as is.
                sb.Append("<tr><td>Öffentlicher Schlüssel</td><td>");
                sb.Append("<input type='text' class='form-control form-control-sm w-50' name='Server.PublicKey' value='Wird generiert' readonly />");
            }
            sb.Append("</td></tr>");

            sb.Append("<tr><td>Eingangsport</td><td>");
            sb.Append($"<input type='number' class='form-control form-control-sm w-50' name='Server.ListenPort' value='{listeningPort}' />");
            sb.Append("</td></tr>");

            sb.Append("<tr><td>Adresse</td><td id='wgServerAdresse'>-</td></tr>");

            // Client-Konfiguration
            sb.Append("<tr><td>Endpunkt</td><td>");
            sb.Append($"<input type='text' class='form-control form-control-sm w-50' name='Client.Endpoint' value='{WebUtility.HtmlEncode(endPointIpAdresse)}' />");
            sb.Append("</td></tr>");

            // MandantId für die Subnetzverwaltung
            var mandanten = await GetMandantenDesBenutzers();
            // Subnetzverwaltung
            sb.Append("<tr><td colspan='2' class='fw-bold pt-3'>Subnetzverwaltung</td></tr>");
            sb.Append("<tr><td>Übernehmen (Boarding aktiv)</td><td>");
            sb.Append("<div class='form-check form-switch'><input class='form-check-input' type='checkbox' role='switch' name='Subnetzverwaltung' checked /></div>");
            sb.Append("</td></tr>");

            sb.Append("<tr><td>Mandant</td><td>");
            sb.Append("<select class='form-select form-select-sm w-50' name='MandantId'>");
            foreach (var o in mandanten)
            {
                sb.Append($"<option value='{o.MandantId}'>{WebUtility.HtmlEncode(o.Mandantenname)}</option>");
            }
            sb.Append("</select>");
            sb.Append("</td></tr>");

            sb.Append("<tr><td>Standard-PIN</td><td>");
            // The stored parameter is suggested as the PIN. If none is stored, the built-in
            // default is used. The digits-only pattern is checked only by the browser.
            sb.Append($"<input type='text' class='form-control form-control-sm w-50' name='StandardAdminPin' inputmode='numeric' pattern='[0-9]*' value='{WebUtility.HtmlEncode(await Parameters.GetParameter(_context, "StandardKtAdminPin", "12345678", "12345678"))}' />");
            sb.Append("</td></tr>");

            sb.Append("</tbody>");
            sb.Append("</table>");

            sb.Append("</div>");
            // A caller passing null gets a definite false back unless a private key marked the
            // data as an import.
            if (viaImport == null) { viaImport = false; }
            return (sb.ToString(), viaImport, message);

        }

        /// <summary>
        /// Prüft, ob ein lokaler UDP-Listen-Port im konfigurierten Bereich liegt, nicht bereits
        /// von einer bestehenden WireGuard-Konfiguration genutzt wird und nicht im Betriebssystem belegt ist.
        /// Gibt JSON <c>{"success":bool,"error":string}</c> bzw. im Erfolgsfall <c>{"success":true}</c> zurück.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> ValidateListenPort(int listenPort)
        {
            WireGuardPortRange range = WireGuardPortRange.FromConfiguration(_configuration);
            // The range check runs first because it needs neither the database nor the operating
            // system.
            if (!range.Contains(listenPort))
            {
                return Json(new { success = false, error = $"Port muss zwischen {range.Min} und {range.Max} liegen." });
            }
            // Quick DB string-based filter then LINQ for specific port
            string portStr = listenPort.ToString();
            // The database filter is only a substring match on the raw config text, so port 5182
            // also returns configs containing 51820 or those digits anywhere else. Only the exact
            // comparison below against the parsed ListenPort decides whether there is a conflict.
            var candidates = await _context.WireguardConfiguration
                .Where(c => c.RawConfigContent.Contains(portStr))
                .ToListAsync();
            var conflict = candidates.FirstOrDefault(c => c.Details.ListenPort == listenPort);
            if (conflict != null)
            {
                return Json(new { success = false, error = $"Der Port {listenPort} wird bereits in einer bestehenden WireGuard-Konfiguration {conflict.Name} genutzt." });
            }
            // The system check runs last, so a port held by a stored configuration is reported
            // with that configuration's name rather than as a generic system conflict.
            if (IsUdpPortInUse(listenPort))
            {
                return Json(new { success = false, error = $"Der Port {listenPort} ist im System bereits belegt." });
            }
            return Json(new { success = true });
        }

        /// <summary>
        /// Prüft, ob der übergebene Remote-Endpoint (IP:Port) sinnvoll ist.
        /// Kriterien:
        ///  - muss im Format IP:PORT vorliegen
        ///  - der Port wird wie ein lokaler ListenPort geprüft (Bereich, bestehende Konfigurationen, Belegung im System)
        /// Hinweis: Die IP wird nicht geprüft, da es legitim ist, vorab einen Endpoint zu konfigurieren.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> ValidateEndpoint(string endpoint, int listenPort)
        {
            // The endpoint must contain a colon. An IPv6 literal with several colons then fails
            // the two-part check below.
            if (string.IsNullOrWhiteSpace(endpoint) || !endpoint.Contains(":"))
            {
                return Json(new { success = false, error = "Endpoint muss im Format IP:PORT angegeben sein." });
            }

            var parts = endpoint.Split(':');
            if (parts.Length != 2)
            {
                return Json(new { success = false, error = "Ungültiges Endpoint-Format." });
            }

            string hostPart = parts[0].Trim();
            string portPart = parts[1].Trim();

            if (!int.TryParse(portPart, out int endpointPort))
            {
                return Json(new { success = false, error = "Ungültiger Port im Endpoint." });
            }

            // Delegate to ValidateListenPort logic
            var listenCheck = await ValidateListenPort(endpointPort);
            return listenCheck;
        }

        /// <summary>
        /// Validiert AllowedIPs (kommagetrennt, Format CIDR).
        /// Prüft außerdem auf Überschneidungen mit vorhandenen Netzwerken, die in der
        /// WireGuard-Datenbank erfasst sind (Server-Address und AllowedIPs).
        /// </summary>
        /// <param name="allowedIPs">Kommagetrennte Zeichenkette mit Netzen.</param>
        /// <param name="serverAddress">Serveradresse (aus der UI/DB).</param>
        /// <param name="peerCount">Anzahl Peers.</param>
        /// <returns>JSON: { success: bool, error: string }</returns>
        [HttpPost]
        public IActionResult ValidateAllowedIPs(string allowedIPs, string serverAddress, int peerCount)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(allowedIPs))
                {
                    // An empty field means automatic assignment. It counts as success, and the
                    // error field only carries an info text.
                    return Json(new { success = true, error = "Automatische Vergabe (Feld ist leer)." });
                }

                // Parse items (comma separated)
                var parts = allowedIPs.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
                // Input made only of separators, e.g. ", ,", leaves no entries after
                // RemoveEmptyEntries.
                if (parts.Count == 0)
                {
                    return Json(new { success = true, error = "Automatische Vergabe." });
                }

                var problematic = new List<string>();
                var parsedItems = new List<(string original, IPNetwork2 net)>();
                foreach (var item in parts)
                {
                    try
                    {
                        string cidr = item.Contains('/') ? item : item + "/32";
                        var wgNet = IPNetwork2.Parse(cidr);
                        parsedItems.Add((item, wgNet));
                    }
                    catch
                    {
                        // All invalid entries are collected before returning, so every bad item is
                        // reported at once.
                        problematic.Add("Ungültiges CIDR-Format: " + item);
                    }
                }

                if (problematic.Count > 0)
                {
                    return Json(new { success = false, error = string.Join(" ", problematic) });
                }

                // Build list of existing used networks from DB (server Address + AllowedIPs)
                var existingNets = new List<(string configName, IPNetwork2 net)>();
                try
                {
                    // Every stored server address and peer AllowedIPs entry counts as used.
                    // Malformed entries, broken configs and read errors are skipped, so validation
                    // still runs on whatever could be read.
                    var allConfigs = _context.WireguardConfiguration.AsNoTracking().ToList();
                    foreach (var c in allConfigs)
                    {
                        try
                        {
                            // Server address
                            string? addr = c.Details?.Address;
                            if (!string.IsNullOrWhiteSpace(addr))
                            {
                                // normalize address as network/host mask
                                try
                                {
                                    string norm = addr.Contains('/') ? addr : addr + "/32";
                                    var n = IPNetwork2.Parse(norm);
                                    existingNets.Add((c.Name, n));
                                }
                                catch { /* ignore */ }
                            }

                            // Peers AllowedIPs
                            var peers = WireGuardConfigurationDetails.ParsePerPeer(c.RawConfigContent ?? "");
                            foreach (var p in peers)
                            {
                                if (p.AllowedIPs != null)
                                {
                                    foreach (var a in p.AllowedIPs)
                                    {
                                        try
                                        {
                                            string norm = a.Contains('/') ? a : a + "/32";
                                            var n = IPNetwork2.Parse(norm);
                                            existingNets.Add((c.Name, n));
                                        }
                                        catch { /* ignore malformed */ }
                                    }
                                }
                            }
                        }
                        catch { /* ignore per-config errors */ }
                    }
                }
                catch { /* ignore DB read issues */ }

                // Compare parsedItems (new networks) with existingNets; overlapping networks are reported as clashes
                var clashes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var pNet in parsedItems)
                {
                    string pName = pNet.original;
                    var parsedNet = pNet.net;
                    foreach (var existing in existingNets)
                    {
                        var existingName = existing.configName;
                        var existingNet = existing.net;

                        // Check if the new network overlaps the existing one
                        if (parsedNet.Overlap(existingNet))
                        {
                            // The set holds configuration names and ignores case, so a config that
                            // overlaps through several networks is listed only once.
                            clashes.Add(existingName);
                        }
                    }
                }

                if (clashes.Count > 0)
                {
                    // Return list of clashing configuration names
                    string joined = "Netzwerk-Clash mit: " + string.Join(", ", clashes);
                    return Json(new { success = false, error = joined });
                }

                if (problematic.Count > 0)
                {
                    return Json(new { success = false, error = string.Join(" ", problematic) });
                }

                return Json(new { success = true, error = "OK" });
            }
            catch (Exception ex)
            {
                // Any unexpected error is returned as a failed validation carrying the exception
                // text.
                return Json(new { success = false, error = ex.Message });
            }
        }

        /// <summary>
        /// Validiert eine einzelne IP-Adresse für DNS und übergeordnete Netzwerke
        /// </summary>
        [HttpPost]
        public IActionResult ValidateIpAddress(string ipAddress, string? excludeConfig = null)
        {
            try
            {
                // The parse result only decides validity. The lookups below receive the original
                // string and parse it again.
                var parsed = ParseAndValidateSingleIPv4(ipAddress);
                if (parsed == null)
                {
                    return Json(new { success = false, error = "Ungültige IPv4-Adresse oder ungültige CIDR-Notation." });
                }

                // Prüfe alle bestehenden Konfigurationen (exkludiert optional die aktuell zu bearbeitende Konfiguration)
                var serverIpClash = ServerIpExistsInDatabaseWithConfig(ipAddress, excludeConfig);
                if (serverIpClash != null)
                {
                    return Json(new { success = false, error = "Adresse wird bereits als Serveradresse in Schnittstelle " + serverIpClash + " verwendet." });
                }

                var clientIpClash = PeerIpExistsInDatabaseWithConfig(ipAddress, excludeConfig);
                if (clientIpClash != null)
                {
                    return Json(new { success = false, error = "Adresse wird bereits als Peer-Adresse in Schnittstelle " + clientIpClash + " verwendet." });
                }

                return Json(new { success = true, error = "OK" });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, error = ex.Message });
            }
        }

        /// <summary>
        /// Validiert einen Konfigurationsnamen (z.B. für Imports) und stellt Eindeutigkeit sicher.
        /// 
        /// - Normale Namen: prüft DB (Name eindeutig) und ob keine Datei im WG-Verzeichnis existiert.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> ValidateConfigName(string configName)
        {
            bool existsInDB, existsOnDisk;
            try
            {
                if (string.IsNullOrWhiteSpace(configName))
                {
                    return Json(new { success = false, error = "Eine Schnittstellenbezeichnung muss angegeben werden!" });
                }

                // The trimmed name is used for both the database check and the file check.
                var normalizedName = configName.Trim();
                if (!IsValidConfigName(normalizedName))
                {
                    return Json(new { success = false, error = "Die Schnittstellenbezeichnung enthält ungültige Zeichen. Erlaubt: Buchstaben, Zahlen, Minus, Unterstrich (max. 64 Zeichen)." });
                }

                // Prüfe DB auf exakten Namen (eindeutiger Name)
                existsInDB = await _context.WireguardConfiguration.AsNoTracking().AnyAsync(x => x.Name == normalizedName);
                if (existsInDB)
                {
                    return Json(new { success = false, error = "Die Schnittstellenbezeichnung ist bereits vergeben!" });
                }

                // Nur prüfen, ob eine Datei  gleichen Namens im WG-Verzeichnis existiert (Name == Datei)
                existsOnDisk = await ConfigExistsOnDisk(normalizedName);
                if (existsOnDisk)
                {
                    return Json(new { success = false, error = "Die Schnittstellenbezeichnung existiert bereits als Konfigurationsdatei im WireGuard-Verzeichnis!" });
                }

                return Json(new { success = true, error = "OK" });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, error = ex.Message });
            }
        }

       
        private async Task<bool> ConfigExistsOnDisk(string configName)
        {
            try
            {
                // ermittele WG-Verzeichnis 
                string? configDir;
                // On Linux the folder is fixed. Elsewhere it is taken from the WireGuard
                // installation lookup.
                if (OperatingSystemIsLinux())
                {
                    configDir = "/etc/wireguard";
                }
                else
                {
                    configDir = await GetWireGuardConfigFolderPath();
                }

                // A missing or unknown folder means no file can collide, so the name counts as
                // free.
                if (string.IsNullOrWhiteSpace(configDir) || !Directory.Exists(configDir))
                    return false;

                // Suche nach erwarteten Dateinamen (.conf bzw. .conf.dpapi auf Windows).
                // Hinweis: Dies prüft nicht, ob die Datei tatsächlich zu einer vorhandenen DB-Konfiguration gehört,
                // es wird ausschließlich anhand der Dateinamen geprüft (Name == Datei).
                var expectedConf = SanitizeConfigPath(configDir, configName, ".conf");
                var expectedDpapi = SanitizeConfigPath(configDir, configName, ".conf.dpapi");
                // Both the plain .conf file and the .conf.dpapi variant block the name.
                return System.IO.File.Exists(expectedConf) || System.IO.File.Exists(expectedDpapi);
            }
            catch
            {
                // Any error during the check reports the name as not present on disk.
                return false;
            }
        }

        /// <summary>
        /// Prüft, ob eine IP-Adresse in einer bestehenden WireGuard-Konfiguration als Server-Adresse
        /// oder in den AllowedIPs der Peers bereits genutzt wird.
        /// </summary>
        private bool IpExistsInDatabase(string ip)
        {
            // Empty or unparseable input counts as not used.
            if (string.IsNullOrWhiteSpace(ip)) return false;
            System.Net.IPAddress parsed;
            try { parsed = ParseIpv4(ip); } catch { return false; }
            // Addresses are compared as 32-bit numbers, so different spellings of the same IPv4
            // address still match.
            uint target = IpToUInt(parsed);

            var used = new HashSet<uint>();
            try
            {
                var configs = _context.WireguardConfiguration.AsNoTracking().ToList();
                foreach (var cfg in configs)
                {
                    try
                    {
                        AddUsed10NetIp(used, cfg.Details.Address);

                        var peers = WireGuardConfigurationDetails.ParsePerPeer(cfg.RawConfigContent ?? "");
                        foreach (var p in peers)
                        {
                            foreach (var a in p.AllowedIPs)
                            {
                                AddUsed10NetIp(used, a);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // One unreadable config is logged and skipped so the remaining configs are
                        // still checked.
                        Log.Error(ex, "WireGuard => Fehler beim Lesen von Config {Id}", cfg.WireguardConfigurationId);
                    }
                }
            }
            catch (Exception ex) { Log.Error(ex, "WireGuard => Fehler beim Einlesen der DB"); }
            // Only an exact address match counts. A target inside a stored network is found only
            // if that exact address was added to the set.
            return used.Contains(target);
        }

        /// <summary>
        /// Prüft eine IP gegen die Server-Adressen aller bestehenden Konfigurationen und gibt den
        /// Konfig-Namen zurück, wenn ein exakter Match gefunden wurde. Ansonsten wird null zurückgegeben.
        /// excludeConfig erlaubt das Ignorieren einer bestimmten Konfiguration.
        /// </summary>
        private string? ServerIpExistsInDatabaseWithConfig(string ip, string? excludeConfig = null)
        {
            // Empty or unparseable input is reported as no clash.
            if (string.IsNullOrWhiteSpace(ip)) return null;
            System.Net.IPAddress parsed;
            try { parsed = ParseIpv4(ip); } catch { return null; }
            uint target = IpToUInt(parsed);

            try
            {
                var configs = _context.WireguardConfiguration.AsNoTracking().ToList();
                foreach (var cfg in configs)
                {
                    try
                    {
                        // The exclusion compares names ignoring case, so the config being edited
                        // is skipped regardless of how its name is capitalised.
                        if (!string.IsNullOrWhiteSpace(excludeConfig) && string.Equals(cfg.Name, excludeConfig, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Server-Adresse: Details schon vorgeparst
                        string? serverAddr = cfg.Details?.Address; // Address = Server-Adresse
                        if (!string.IsNullOrWhiteSpace(serverAddr))
                        {
                            string trimmed = serverAddr.Contains('/') ? serverAddr.Split('/')[0].Trim() : serverAddr.Trim();
                            try
                            {
                                if (IpToUInt(ParseIpv4(trimmed)) == target) return cfg.Name;
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex) { Log.Error(ex, "ServerIpExistsInDatabaseWithConfig => DB-Fehler"); }
            return null;
        }

        /// <summary>
        /// Prüft eine IP gegen alle AllowedIPs bestehender Konfigurationen und gibt den
        /// Konfig-Namen zurück, wenn ein exakter Client-IP-Match gefunden wurde. Ansonsten wird null zurückgegeben.
        /// excludeConfig erlaubt das Ignorieren einer bestimmten Konfiguration.
        /// </summary>
        private string? PeerIpExistsInDatabaseWithConfig(string ip, string? excludeConfig = null)
        {
            // Empty or unparseable input is reported as no clash.
            if (string.IsNullOrWhiteSpace(ip)) return null;
            System.Net.IPAddress parsed;
            try { parsed = ParseIpv4(ip); } catch { return null; }
            uint target = IpToUInt(parsed);

            try
            {
                var configs = _context.WireguardConfiguration.AsNoTracking().ToList();
                foreach (var cfg in configs)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(excludeConfig) && string.Equals(cfg.Name, excludeConfig, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // AllowedIPs aus RawConfigContent vorparsen (bleibt)
                        var peers = WireGuardConfigurationDetails.ParsePerPeer(cfg.RawConfigContent ?? "");
                        foreach (var p in peers)
                        {
                            foreach (var a in p.AllowedIPs)
                            {
                                string trimmed = a.Contains('/') ? a.Split('/')[0].Trim() : a.Trim();
                                try
                                {
                                    if (IpToUInt(ParseIpv4(trimmed)) == target) return cfg.Name;
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex) { Log.Error(ex, "PeerIpExistsInDatabaseWithConfig => DB-Fehler"); }
            return null;
        }

        /// <summary>
        /// The server address is checked before the peers, and the first matching config name is
        /// returned. No config is excluded here.
        /// </summary>
        private string? IpExistsInDatabaseWithConfig(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip)) return null;
            System.Net.IPAddress parsed;
            try { parsed = ParseIpv4(ip); } catch { return null; }
            uint target = IpToUInt(parsed);

            try
            {
                var configs = _context.WireguardConfiguration.AsNoTracking().ToList();
                foreach (var cfg in configs)
                {
                    try
                    {
                        // Server-Adresse: Details schon vorgeparst
                        string? serverAddr = cfg.Details?.Address;  // Address = Server-Adresse
                        if (!string.IsNullOrWhiteSpace(serverAddr))
                        {
                            string trimmed = serverAddr.Contains('/') ? serverAddr.Split('/')[0].Trim() : serverAddr.Trim();
                            try { if (IpToUInt(ParseIpv4(trimmed)) == target) return cfg.Name; } catch { }
                        }

                        // AllowedIPs aus RawConfigContent vorparsen (bleibt)
                        var peers = WireGuardConfigurationDetails.ParsePerPeer(cfg.RawConfigContent ?? "");
                        foreach (var p in peers)
                        {
                            foreach (var a in p.AllowedIPs)
                            {
                                string trimmed = a.Contains('/') ? a.Split('/')[0].Trim() : a.Trim();
                                try { if (IpToUInt(ParseIpv4(trimmed)) == target) return cfg.Name; } catch { }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex) { Log.Error(ex, "IpExistsInDatabaseWithConfig => DB-Fehler"); }
            return null;
        }

    }
}
