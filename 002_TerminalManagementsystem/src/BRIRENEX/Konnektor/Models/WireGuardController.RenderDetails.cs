/*
 * Builds the HTML detail panel for one WireGuard card-terminal configuration and returns it as
 * JSON. It also maps live WireGuard interface names onto stored configurations. RenderDetails
 * loads the terminal configuration and its server configuration. It shows the raw config text and
 * a QR code only to holders of the "All" right, then appends live connection stats and a status
 * table chosen by deployment and Boarding state. GetActiveWireGuardNames merges a cached interface
 * list with database names to mark each interface known or unknown.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Serilog;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Security;

namespace BRIRENEX.Konnektor.Models;

public partial class WireGuardController : Controller
{
    /// <summary>
    /// Served as the POST action ExtendedInfos. The JSON always carries errormessage, mac and
    /// content, even after an exception.
    /// </summary>
    [HttpPost]
    [ActionName("ExtendedInfos")]
    [Permission("All")]
    public async Task<JsonResult> RenderDetails(int? wireguardKartenterminalConfigId)
    {
        // Stays null on success and is set to the exception message if anything in the try block
        // throws.
        string rendered = null;
        string macAdresse = null;
        // Declared outside the try so the catch path still returns whatever HTML was appended
        // before the failure.
        StringBuilder strBldr = new StringBuilder();
        try
        {
            // Laden VPN-Konfiguration
            WireGuardKartenterminal? wireguard = await _context.WireGuardKartenterminal.FirstOrDefaultAsync(s => s.WireGuardKartenterminalId == wireguardKartenterminalConfigId);

            // Looks up the server-side configuration through the terminal configuration's
            // WireguardConfigurationId; both objects are passed to GetWireGuardStats further down.
            WireguardConfiguration? wg = await _context.WireguardConfiguration.FirstOrDefaultAsync(w => w.WireguardConfigurationId == wireguard.WireguardConfigurationId);

            // Berechtigungen des aktuellen Benutzers laden
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);

            // This flag gates only the raw configuration and QR section; live status and the state
            // table are built for every caller.
            bool isAdmin = HasRight(berechtigungen, "All");

            // All three conditions must hold; otherwise the output starts directly with the live
            // status heading.
            if (wireguard != null && !string.IsNullOrWhiteSpace(wireguard.RawConfigContent) && isAdmin)
            {
                strBldr.Append($"<h5>Wireguard Konfiguration</h5>");

                // Info-Text über dem Terminal
                strBldr.Append("<div style='font-size: 0.9em; margin-bottom: 6px;'>");
                strBldr.Append("</div>");

                // QR-Code als Base64-PNG generieren (für Scan im Client)
                var qrPng = GenerateQrPng(wireguard.RawConfigContent);
                // The QR code is generated from the unencoded config text, so a scan yields the
                // exact configuration, while the page shows the HTML-encoded copy.
                var qrBase64 = Convert.ToBase64String(qrPng);

                // Eingabe maskieren
                var safeText = System.Net.WebUtility.HtmlEncode(wireguard.RawConfigContent);

                // HTML-Tabelle mit Terminal-Ausgabe und QR-Code rechts
                strBldr.Append("<table class='table table-sm' style='table-layout: fixed; width: 100%;'>");
                strBldr.Append("<tbody>");

                // Zeile 1: Terminal-Output (links) + QR-Code (rechts)
                strBldr.Append("<tr>");
                strBldr.Append("<td style='width: 70%; vertical-align: top;'>");
                // pre-wrap and break-word let long key lines wrap inside the 70% column, and
                // user-select keeps the text copyable.
                strBldr.Append(
                    $"<pre style='user-select:text;-webkit-user-select:text;white-space:pre-wrap;word-break:break-word;margin:0;' class='wg-raw'>{safeText}</pre>"
                );
                strBldr.Append($"<br/><br/>");
                strBldr.Append("</td>");

                strBldr.Append("<td style='width: 30%; vertical-align: top; text-align: right;'>");

                // The PNG is embedded as a data URI, so the image needs no separate request.
                strBldr.Append(
                    $"<img alt='WireGuard QR-Code' " +
                    $"style='max-width: 260px; width: 100%; height: auto; border: 1px solid #ddd; padding: 8px; border-radius: 10px; background: #fff; display: inline-block;' " +
                    $"src='data:image/png;base64,{qrBase64}' />"
                );

                strBldr.Append("</td>");
                strBldr.Append("</tr>");

                strBldr.Append("</tbody>");
                strBldr.Append("</table>");

                strBldr.Append("<hr/>");
            }
            // 2. Aktueller Verbindungsstatus
            // Live-Status ermitteln
            var live = await GetWireGuardStats(wireguard, wg);

            // Wraps the BuildLiveStatsHtml output in a div with the fixed id wg-live-stats.
            strBldr.Append($"<h5>Live-Verbindungsstatus</h5>");
            strBldr.Append("<div id='wg-live-stats' style='font-size: 1.1em;'>");
            strBldr.Append(BuildLiveStatsHtml(live));
            strBldr.Append("</div>");
            strBldr.Append("<hr/>");

            // Laden Kartenterminal-Konfiguration
            Boarding boarding = await _context.Boarding.FirstOrDefaultAsync(b => b.WireguardKartenterminalId == wireguardKartenterminalConfigId);

            // Tabelle beginnt
            strBldr.Append("<table class='table table-bordered table-sm w-100' style='font-size: 0.9em;'>");
            strBldr.Append("<tbody>");

            Kartenterminal? kartenterminal = null;

            // 1. Noch nicht eingespielt
            if (!wireguard.Taken)
            {
                // Taken is false: the configuration has not been deployed yet, so only export
                // instructions are shown and no terminal is resolved.
                strBldr.Append("<tr><td colspan='2'>");
                strBldr.Append(
                    "Diese WireGuard-Konfiguration wurde noch <b>nicht</b> auf ein Kartenterminal eingespielt.<br>");
                strBldr.Append(
                    "Sie können diese Konfiguration über die Export-Funktion auf dieser Seite herunterladen und ");
                strBldr.Append("anschließend manuell auf dem gewünschten Kartenterminal einspielen.<br><br>");
                strBldr.Append("</td></tr>");
            }
            // 2. Eingespielt & bereits Boarding vorhanden
            else if (boarding is not null)
            {
                // The terminal is matched through the Boarding's BoardingId; the first matching
                // row is used.
                kartenterminal = await _context.Kartenterminal.FirstOrDefaultAsync(kt => kt.BoardingId == boarding.BoardingId);

                // Kartenterminal nicht in der Liste vorhanden
                if (kartenterminal is null)
                {
                    // A Boarding exists but no Kartenterminal row points to it, so the user is
                    // asked to add the terminal.
                    strBldr.Append("<tr><td colspan='2'>");
                    strBldr.Append("Es wurde festgestellt, dass das Kartenterminal über WireGuard verbunden ist, ");
                    strBldr.Append("aber nicht in der Kartenterminal-Liste vorhanden ist.<br>");
                    strBldr.Append("Bitte fügen Sie es hinzu, damit alle Details angezeigt werden können.");
                    strBldr.Append("</td></tr>");
                }
            }
            // 3. Eingespielt & aber kein Boarding vorhanden
            else
            {
                // CIDR /24 aus der Adresse der Client-Konfiguration ermitteln
                string ipaddress = wireguard?.Details.Address;
                // A null result selects the generic hint with an example notation instead of
                // naming a concrete subnet.
                string cidr = TryGetCidr24(ipaddress);
                
               
                // Option: VPN-Client vorhanden, aber noch kein Boarding 
                strBldr.Append("<tr><td colspan='2'>");
                strBldr.Append("VPN-Verbindung zum WireGuard-Server besteht, " +
                               "aber das Kartenterminal wurde noch nicht in der Boarding-Liste zugeordnet.<br>");
                if (cidr is not null)
                {
                    // Option: Subnet ist noch nicht zugeorndet? 
                    strBldr.Append($"Bitte prüfen Sie außerdem, ob das benötigte Subnetz " +
                                   $"<b>{cidr}</b> in der Subnetzverwaltung hinterlegt ist.<br>");
                    strBldr.Append("Die CIDR-Notation wurde automatisch aus der IP-Adresse der WG-Client-Konfiguration abgeleitet.<br>");
                }
                else
                {
                    // Option: CIDR konnte nicht ermittelt werden
                    strBldr.Append($"Falls das Kartenterminal ein eigenes Subnetz benötigt, " +
                                   $"stellen Sie sicher, dass die entsprechende CIDR-Notation (z.B. 10.0.0.0/24) " +
                                   $"in der Subnetzverwaltung eingetragen ist.<br>");
                }
                strBldr.Append("</td></tr>");
            }


            strBldr.Append("</tbody></table>");

            // Set only in the Boarding branch when a Kartenterminal was found; in every other case
            // mac is null in the JSON.
            if (kartenterminal is not null)
            {
                strBldr.Append("<div class=\"row cols\"></div>");
                macAdresse = kartenterminal.MacAdresse;
            }

            strBldr.Append("<hr/>");
        }
        catch (Exception ex)
        {
            // Only the message is kept; the builder is not cleared, so content can hold a partial
            // page.
            rendered = ex.Message;
        }


        return Json(new
        {
            errormessage = rendered,
            mac = macAdresse,
            content = strBldr.ToString()
        });
    }

    /// <summary>
    /// Returns one entry per live interface, keyed case-insensitively by name. For example,
    /// interfaces wg0 and WG1 with a database row named wg0 and id 7 give wg0 → {Name wg0, IsActive
    /// true, WireguardConfigurationId 7, IsUnknown false} and WG1 → {Name WG1, IsActive true,
    /// WireguardConfigurationId empty, IsUnknown true}.
    /// </summary>
    private async Task<Dictionary<string, Dictionary<string, string>>> GetActiveWireGuardNames()
    {
        var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        try
        {
            // An empty interface list returns the empty dictionary before any database query.
            var interfaces = await GetInterfacesCachedAsync(5);
            if (interfaces.Count == 0)
                return result;

            // Aktuell bekannte DB-Zuordnung laden (Name + ConfigId) (wichtig)
            // - wird ohne Tracking geholt (performanter)
            // - ist eine einfache Projektion Name/WireguardConfigurationId 
            var dbNameIdPairs = await _context.WireguardConfiguration
                .AsNoTracking()
                .Select(c => new { c.Name, c.WireguardConfigurationId })
                .ToListAsync();

            // Case-insensitive Lookup: Name -> ConfigId
            var dbMap = dbNameIdPairs
                .Where(x => !string.IsNullOrWhiteSpace(x.Name))
                .GroupBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().WireguardConfigurationId, StringComparer.OrdinalIgnoreCase);

            // dbMap skips blank names and collapses names that differ only in case. The first id
            // of each group wins, so rows wg0 → 3 and WG0 → 9 map to 3 when wg0 comes first in the
            // query result.
            foreach (var name in interfaces)
            {
                // Blank interface names are dropped and get no entry.
                if (string.IsNullOrWhiteSpace(name))
                    continue;

                var entry = new Dictionary<string, string>
                {
                    ["Name"] = name,
                    ["IsActive"] = "true"
                };

                // The lookup is case-insensitive, so interface WG0 matches database name wg0.
                if (dbMap.TryGetValue(name, out int configId))
                {
                    // bekannter Name in DB gefunden
                    entry["WireguardConfigurationId"] = configId.ToString();
                    entry["IsUnknown"] = "false";
                }
                else
                {
                    // unbekannter Name, nicht in der DB vorhanden
                    entry["WireguardConfigurationId"] = "";
                    entry["IsUnknown"] = "true";
                }

                // Indexer assignment: if two interface names differ only in case, the later one
                // overwrites the earlier entry.
                result[name] = entry;
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged; the caller receives whatever entries were added before the
            // exception, possibly none.
            Log.Error(ex, "WireGuardController => Fehler beim Abrufen aktiver WireGuard-Interfaces");
        }

        return result;
    }
}
