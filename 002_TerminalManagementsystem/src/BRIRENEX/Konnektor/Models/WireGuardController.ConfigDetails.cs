/*
 * Renders the details panel for one WireGuard interface as an HTML string. It starts from a
 * dictionary of configuration values and adds data from the database and from a cached WireGuard
 * dump. GetConfigDetailsHtml looks up the stored configuration by interface name and, when found,
 * loads up to 5,000 of its card terminal peers. It then writes a key/value table, an action bar
 * whose buttons depend on the user's rights, and a scrollable peer table. Peer online state comes
 * from handshake times in the dump, and serial and MAC come from matching Boarding records. Peers
 * with a current handshake that are not yet marked taken are collected and passed to
 * WireGuardPeerBelegung.BelegenAsync after the markup is built.
 */
using System.Data;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services.WireGuard;
using TerminalManagementsystem.Models;

namespace BRIRENEX.Konnektor.Models
{
    [Authorize]
    public partial class WireGuardController : Controller
    {
        /// <summary>
        /// Baut das HTML für die Details der WireGuard-Konfiguration zusammen.
        /// </summary>
        private async Task<string> GetConfigDetailsHtml(Dictionary<string, string> data)
        {
            // The result is plain concatenated markup. Every value that comes from the dictionary,
            // the database or the dump goes through WebUtility.HtmlEncode before it is appended,
            // except numeric counts and texts built here from fixed strings and formatted numbers.
            var html = new StringBuilder();
            html.Append("<table class='table table-sm w-100' style='font-size: 0.9em;'>");
            html.Append("<colgroup>");
            html.Append("<col style='width:30%;'>"); // Label-Spaltenbreite
            html.Append("<col>");               // Rest
            html.Append("</colgroup>");


            html.Append("<tbody>");


            // wgCfg is true when the interface name contains "TMS-KT", compared case-insensitively
            // (for example "wg-tms-kt-01"). Only the interface-level handshake and traffic rows
            // further down depend on it; they are left out for such interfaces.
            var @interface = data.GetValueOrDefault("Interface");
            var wgCfg = !string.IsNullOrWhiteSpace(@interface)
                        && @interface.IndexOf("TMS-KT", StringComparison.OrdinalIgnoreCase) >= 0;

            // wireguardConfigId early ermitteln, damit danach keine Lambda-Probleme
            WireguardConfiguration? wireguardConfiguration = null;
            // 1) Konfiguration und Kartenterminals laden
            int wireguardConfigId = 0;
            // With no interface name, the configuration stays null and wireguardConfigId stays 0.
            // Then no peers are loaded and the allowed-IPs row falls back to the dictionary value.
            if (!string.IsNullOrWhiteSpace(@interface))
            {
                // Matching is by exact Name equality. FirstOrDefaultAsync picks one row if several
                // share the name, and gives null if none matches.
                wireguardConfiguration = await _context.WireguardConfiguration
                    .AsNoTracking()
                    .FirstOrDefaultAsync(w => w.Name == @interface);
                if (wireguardConfiguration != null)
                    wireguardConfigId = wireguardConfiguration.WireguardConfigurationId;
            }
            // The two-argument GetValueOrDefault supplies the placeholder only when the key is
            // absent. A key that is present with an empty value renders an empty cell.
            html.Append($"<tr><td class='fw-bold'>Schnittstelle</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("Interface", "Unbekannt"))}</td></tr>");
            html.Append($"<tr><td>Öffentlicher Schlüssel</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("PublicKey", "Nicht gesetzt"))}</td></tr>");
            html.Append($"<tr><td>Eingangsport</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("ListenPort", "Nicht gesetzt"))}</td></tr>");
            // On a Dictionary<string,string>, GetValueOrDefault without a default returns null for
            // a missing key, so the MTU row appears only when the key exists and its value is not
            // null. The DNS and endpoint rows below follow the same rule.
            if (data.GetValueOrDefault("MTU") != null)
            {
                html.Append($"<tr><td>MTU</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("MTU"))}</td></tr>");
            }
            // When the dictionary carries no Address, the value comes from GetWireGuardAddress
            // called with the raw Interface value. That value may itself be null here.
            if (data.GetValueOrDefault("Address") == null)
            {
                // merke: Addressen werden nicht abgefragt, da sie im TMS erstellt wurden.. Aber vorher GetWireGuardAddress aufrufen
                html.Append($"<tr><td>Adresse</td><td>{System.Net.WebUtility.HtmlEncode($"{GetWireGuardAddress((data.GetValueOrDefault("Interface")))}")}</td></tr>");
            }
            else
            {
                html.Append($"<tr><td>Adresse</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("Address"))}</td></tr>");
            }
            // NEU: Subnet aus DB anzeigen (ergänzend zur IP)
            if (wireguardConfiguration != null && !string.IsNullOrWhiteSpace(wireguardConfiguration.Subnet))
            {
                // The Subnet row is shown only when a stored configuration was found and its
                // Subnet is not blank.
                html.Append($"<tr><td>Subnetz</td><td>{System.Net.WebUtility.HtmlEncode(wireguardConfiguration.Subnet)}</td></tr>");
            }
            if (data.GetValueOrDefault("DNS") != null)
            {
                html.Append($"<tr><td>DNS-Server</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("DNS"))}</td></tr>");
            }
            // A bold header row with an empty value cell separates the interface data from the
            // peer data that follows.
            html.Append("<tr><td class='fw-bold'>Teilnehmer</td><td></td></tr>"); // Überschrift

            // 2) Alle Kartenterminals laden
            List<WireGuardKartenterminal>? alleKartenterminals = null;
            // The count and the list are two separate queries. The count reflects every peer of
            // the configuration, while the list is capped at 5,000.
            int kartenterminalcount = 0;
            if (wireguardConfigId > 0)
            {
                // nur Anzahl in der DB zählen
                kartenterminalcount = await _context.WireGuardKartenterminal
                        .AsNoTracking()
                        .Where(c => c.WireguardConfigurationId == wireguardConfigId)
                        .CountAsync();

                // The query loads only three columns per peer. Any other property of the projected
                // WireGuardKartenterminal objects keeps its default value, so later code must not
                // rely on other fields.
                alleKartenterminals = await _context.WireGuardKartenterminal
                .AsNoTracking()
                .Where(c => c.WireguardConfigurationId == wireguardConfigId)
                // feste Reihenfolge, damit bei mehr als 5.000 Peers
                // immer dieselben angezeigt werden
                .OrderBy(c => c.WireGuardKartenterminalId)
                // NEU: Nur die relevanten Felder laden und Projektion
                .Take(5000)
                .Select(c => new WireGuardKartenterminal
                {
                    WireGuardKartenterminalId = c.WireGuardKartenterminalId,
                    RawConfigContent = c.RawConfigContent,   // brauchen wir für Address
                    Taken = c.Taken
                })
                .ToListAsync();

                // The peer count row is written only when the configuration has at least one peer.
                if (kartenterminalcount > 0)
                {
                    html.Append($"<tr><td>Anzahl der Peers(s)</td><td>{kartenterminalcount.ToString()}</td></tr>");
                }

                // Example: with 6,200 peers the list holds the first 5,000 by id, and the notice
                // reads "5000 von 6200".
                if (kartenterminalcount > 5000)
                {
                    html.Append("<tr><td colspan='2'>");
                    html.Append("<div class='alert alert-info py-2 mb-0'>");
                    html.Append("<i class='fa fa-info-circle me-2'></i>");
                    html.Append("Es werden nur die ersten <b>" + 5000 + "</b> von <b>" + kartenterminalcount + "</b> Peers angezeigt.");
                    html.Append("</div>");
                    html.Append("</td></tr>");
                }

                // Peers whose Details or Address is null or blank are skipped. Up to 20 of the
                // remaining addresses are shown, encoded before they are joined.
                if (alleKartenterminals.Count > 0)
                {
                    // HTML-kodiert ausgeben
                    var addrList = alleKartenterminals
                            .Select(c => c.Details?.Address)
                            .Where(a => !string.IsNullOrWhiteSpace(a))
                            .Take(20)
                            .Select(a => System.Net.WebUtility.HtmlEncode(a!))
                            .ToList();

                    var joined = string.Join(", ", addrList);
                    // The ellipsis depends on the total peer count, not on how many addresses
                    // passed the filter. With 25 peers and only 3 usable addresses, the cell shows
                    // 3 addresses followed by "…".
                    if (kartenterminalcount > 20) joined += " …";

                    html.Append($"<tr><td>Erlaubte IPs</td><td>{joined}</td></tr>");
                }
            }

            // Falls keine zugeordneten Kartenterminals existieren, nutze die Default-Zuweisung
            if (alleKartenterminals == null || alleKartenterminals.Count == 0)
            {
                // This covers three cases: no interface name, no matching configuration, and a
                // configuration with zero peers. In each case the AllowedIPs value from the
                // dictionary is shown.
                html.Append($"<tr><td>Erlaubte IPs</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("AllowedIPs", "Nicht gesetzt"))}</td></tr>");
            }

            // Peer_Endpoint takes precedence. Endpoint is used only when Peer_Endpoint is absent,
            // and if both are absent no endpoint row appears.
            if (data.GetValueOrDefault("Peer_Endpoint") != null)
            {
                html.Append($"<tr><td>Endpunkt</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("Peer_Endpoint"))}</td></tr>");
            }
            else if (data.GetValueOrDefault("Endpoint") != null)
            {
                html.Append($"<tr><td>Endpunkt</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("Endpoint"))}</td></tr>");
            }
            // Unlike MTU or DNS, the keepalive row is always written, with a placeholder when the
            // key is missing.
            html.Append($"<tr><td>Erhaltungsintervall</td><td>{System.Net.WebUtility.HtmlEncode(data.GetValueOrDefault("PersistentKeepalive", "Nicht gesetzt"))}</td></tr>");

            // 3) Schlüsseltausch- und Traffic-Zeile aus dem gecachten Interface-Dump (wg show … dump)
            if (!wgCfg && !string.IsNullOrWhiteSpace(@interface))
            {
                // Both dump reads in this method go through GetDumpCachedAsync with a 5-second
                // TTL. The later per-peer lookup therefore asks for the same interface within that
                // window.
                var interfaceDump = await WireGuardController.GetDumpCachedAsync(@interface, ttlSeconds: 5);
                // TryGetSinglePeerStatsFromDump yields a nullable triple of last handshake,
                // received bytes and sent bytes. When it has no value, neither the handshake row
                // nor the traffic row is written.
                var stats = TryGetSinglePeerStatsFromDump(interfaceDump);
                if (stats.HasValue)
                {
                    // The interface name is encoded once and reused in both data-config
                    // attributes.
                    var ifaceHtml = System.Net.WebUtility.HtmlEncode(@interface ?? "");
                    var (lastHandshake, receivedBytes, sentBytes) = stats.Value;
                    // A handshake value of 0 is shown as "no active key exchange" text. Any other
                    // value is passed to FormatHandshake.
                    var handshakeText = lastHandshake == 0
                        ? "Kein aktiver Schlüsseltausch – keine VPN-Verbindung"
                        : FormatHandshake(lastHandshake);
                    var trafficText = $"{FormatBytes(receivedBytes)} ↓ / {FormatBytes(sentBytes)} ↑";
                    // The fixed ids and the data-config attribute mark these two cells so that
                    // other markup or script can find them by interface.
                    html.Append($"<tr><td>Letzter Schlüsseltausch</td><td id='wg-interface-handshake' data-config='{ifaceHtml}'>{handshakeText}</td></tr>");
                    html.Append($"<tr><td>Traffic</td><td id='wg-interface-transfer' data-config='{ifaceHtml}'>{trafficText}</td></tr>");
                }
            }
            // This closes the key/value table. The peer section below is rendered only when at
            // least one peer was loaded.
            html.Append("</tbody></table>");

            /* ---------- Button oberhalb der KT-Tabelle + Zeilen pro KT ---------- */
            // 3.1
            if (alleKartenterminals != null && alleKartenterminals.Count > 0)
            {
                // Handshake-Zeiten in einem Rutsch aus dem (gecachten) Dump holen
                var hsMap = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
                // One timestamp is taken for all rows, so every peer's online and taken state is
                // judged against the same moment.
                var nowUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                if (!string.IsNullOrWhiteSpace(@interface))
                {
                    // The handshake map is keyed by allowed IP, case-insensitively. Without an
                    // interface name it stays empty, and every peer then gets handshake 0.
                    var dump = await WireGuardController.GetDumpCachedAsync(@interface, ttlSeconds: 5);
                    hsMap = ParsePeerHandshakesByAllowedIp(dump);
                }

                // 3.2 Boarding-Datensätze mit IP-Adresse holen und auf die relevanten Felder projizieren
                var boardingCandidates = await _context.Boarding
                        .AsNoTracking()
                        .Where(b => b.IpAdresse != null)                        // nur Einträge mit IP-Adresse
                        .Select(b => new
                        {
                            b.IpAdresse,
                            b.SerialNumber,
                            b.MacAdresse,
                            b.FirstOnline,
                            b.FirstNotOnline,
                            b.WireguardKartenterminalId //  wichtig im Cluster
                        })
                        .ToListAsync();

                // 3.3: erster Datensatz je IP
                var recentBoardingData = boardingCandidates
                    .GroupBy(b => b.IpAdresse)
                    .ToDictionary(g => g.Key, g => g.First());

                // NEU: zusätzlich per Kartenterminal-Id indizieren
                var boardingById = boardingCandidates
                    .Where(b => b.WireguardKartenterminalId.HasValue)
                    .GroupBy(b => b.WireguardKartenterminalId!.Value)
                    .ToDictionary(g => g.Key, g => g.First());

                /* ---------- BUTTON ÜBER DER TABELLE ---------- */

                html.Append("<table class='table table-bordered table-sm w-100' style='font-size: 0.9em;'>");
                // The action bar sits in its own one-cell table so its layout is independent of
                // the column widths of the peer table below.
                html.Append("<thead><tr>");

                // Erste (und einzige) Spalte über die volle Breite
                html.Append("<td class='align-middle'>");                     // Table-Cell, zentriert
                html.Append("<div class='d-flex flex-wrap align-items-center'>");          // Container mit Flexbox für die Gruppierung
                html.Append("<div class='fw-bold text-nowrap me-3'>Verbundene Kartenterminals</div>"); // Titel für die Tabelle

                // --- Flexboxspalte für die Buttons ---
                html.Append("<div class='flex-grow-1' style='min-width: max-content;'>");
                html.Append("<div class='row g-2 justify-content-end flex-nowrap'>");  // Zeile ohne Umbruch

                // The rights are fetched for the current user name, which may be null if there is
                // no identity.
                var berechtigungen = await getBerechtigungen(User?.Identity?.Name);

                // ReleaseWireGuardClientConfig
                if (HasRight(berechtigungen, "Change"))
                {
                    // The release button needs the "Change" right. It is rendered hidden with
                    // display:none, so it stays invisible unless something else reveals it.
                    html.Append("<div class='ReleaseWireGuardClientConfigSpalte col me-3' style='max-width: 14.5rem; display: none;'><button type='button' onclick='releaseClientConfig()' " +
                        "class='btn btn-sm btn-outline-danger py-0 w-100 text-nowrap'>Konfiguration freigeben</button></div>");
                }

                // SendWireGuardConfigEMail
                if (HasRight(berechtigungen, "All"))
                {
                    // The e-mail button needs the "All" right, while the details button below is
                    // added for every user.
                    html.Append("<div class='col' style='max-width: 14.5rem;'><button type='button' onclick='sendEmail()' class='btn btn-sm btn-outline-dark py-0 w-100 text-nowrap'>Konfiguration versenden</button></div>");
                }

                // ConfigDetails
                html.Append("<div class='col' style='max-width: 14.5rem;'><button type='button' onclick='showClientConfigDetails()' class='btn btn-sm btn-outline-dark py-0 w-100 text-nowrap'>Details ansehen</button></div>");

                // These three closing tags must match the three divs opened above, innermost
                // first.
                html.Append("</div>"); // <-- .row schließen
                html.Append("</div>"); // <-- .flex-grow-1 schließen
                html.Append("</div>"); // <-- .d-flex schließen

                html.Append("</td>");  // <-- Table-Cell schließen


                html.Append("</tr></thead>");
                html.Append("</table>");

                /* ---------- TABELLE MIT DEN KT-ZEILEN ---------- */
                // merke: Button muss in isolierte Tabelle gepackt werden. Sonst wachsen bei vielen alleKartenterminals (meist offline) die Spaltenbreiten dynamisch mit. Das soll aber nicht geschehen
                html.Append("<div class='overflow-auto' style='max-height: 30vh;'>");
                // The header is sticky inside a container limited to 30vh, so the column titles
                // stay visible while the peer rows scroll.
                html.Append("<table class='table table-bordered table-sm w-100 text-center' style='font-size: 0.9em;'>");
                html.Append("<thead class='table-header align-middle sticky-top'>");
                html.Append("<tr>");
                html.Append("<th>IP-Adresse</th>");
                html.Append("<th>Seriennummer</th>");
                html.Append("<th>MAC-Adresse</th>");
                html.Append("<th>Online-Status</th>");
                html.Append("<th>Erreichbar seit</th>");
                html.Append("<th>Aktivierungsdatum</th>");
                html.Append("<th title='Belegt, sobald ein Kartenterminal die Konfiguration nutzt (Schlüsseltausch im Tunnel oder Zuordnung im Boarding). Bleibt belegt, wenn das Kartenterminal offline geht. Frei erst wieder, wenn der Boarding-Eintrag gelöscht oder die Konfiguration freigegeben wird.'>Belegt?</th>");

                html.Append("</tr>");
                html.Append("</thead>");

                // Each peer row carries its terminal id in data-wg, and the online and taken cells
                // carry data-online and data-taken flags as 1 or 0.
                html.Append("<tbody class='markableWireGuardConfig'>");
                // The counter grows only for rows actually written. So the first peer with a
                // usable address gets table-marked, even if earlier peers were skipped.
                var firstWireGuardConfigRow = 0;

                // Kartenterminals mit aktivem Tunnel (Schlüsseltausch) – beim Seitenladen als belegt übernehmen
                var wgBelegenIds = new List<int>();
                // Boarding data comes from the earlier query, which loads every Boarding row with
                // an IP from all configurations. It is indexed once by IP and once by terminal id;
                // each index keeps only the first record per key, in query order.
                foreach (var row in alleKartenterminals)
                {
                    // Peers without a usable address get no row at all, so the table can list
                    // fewer peers than were loaded.
                    var address = row?.Details?.Address;
                    if (string.IsNullOrWhiteSpace(address))
                        continue;

                    // Zuerst Boarding-Eintrag ggü. der Wireguard-Kartenterminal-ID suchen, falls ein Cluster da ist
                    if (!boardingById.TryGetValue(row!.WireGuardKartenterminalId, out var matchRec))
                    {
                        var ipOnly = address.Split('/')[0].Trim();   // „/32“ o. ä. abschneiden
                        recentBoardingData.TryGetValue(ipOnly, out matchRec);
                    }

                    // Without a matching Boarding record, serial and MAC show "-".
                    var serial = matchRec?.SerialNumber ?? "-";
                    var mac = matchRec?.MacAdresse ?? "-";

                    // Zeitpunkt des letzten Schlüsseltauschs für diese Adresse
                    long handshake = 0;
                    // The trimmed address is tried first as the map key, then the
                    // NormalizeAllowedIpKey form. If both miss, handshake stays 0.
                    if (!hsMap.TryGetValue(address.Trim(), out handshake))
                    {
                        var lookupKey = NormalizeAllowedIpKey(address);
                        if (!string.IsNullOrWhiteSpace(lookupKey))
                        {
                            hsMap.TryGetValue(lookupKey, out handshake);
                        }
                    }
                    // isOnline depends only on the handshake time and the shared timestamp, not on
                    // any Boarding data.
                    var isOnline = WireGuardPeerBelegung.TunnelOnline(handshake, nowUnix);

                    // These defaults stay in place when no Boarding record matched. Such a peer
                    // shows "Unbekannt" with a grey dot even if its tunnel is online.
                    var onlineStatus = "Unbekannt";
                    var onlineSince = "-";
                    var statusClass = "grey-dot";

                    if (matchRec != null)
                    {
                        // The stored state counts as online when FirstOnline is later than
                        // FirstNotOnline. Example: FirstOnline 10:00 and FirstNotOnline 09:00 give
                        // true.
                        bool lastStatusIsOnline = DateTime.Compare(matchRec.FirstOnline, matchRec.FirstNotOnline) > 0; // ← Wert AUS DB!

                        if (isOnline)
                        {
                            onlineStatus = "Online";
                            statusClass = "green-dot";
                            // Datum: letzter Online-Start
                        }
                        else
                        {
                            onlineStatus = "Offline";
                            statusClass = "grey-dot";
                            // Datum: letzter Offline-Start
                        }
                        // The timestamp matching the live state is chosen: FirstOnline when the
                        // peer is online, FirstNotOnline when it is offline.
                        var changeTimestamp = isOnline ? matchRec.FirstOnline : matchRec.FirstNotOnline;

                        // The "since" date is shown only when the live state agrees with the
                        // stored state and the timestamp is set. Example: stored online since
                        // 10:00 and live online shows 10:00. The same record while live offline
                        // shows "-", because its FirstNotOnline of 09:00 predates the last online
                        // start.
                        if (isOnline == lastStatusIsOnline && changeTimestamp != DateTime.MinValue)
                        {
                            onlineSince = changeTimestamp.ToString("dd.MM.yyyy HH:mm");
                        }
                    }

                    // A peer counts as taken if the database says so or its handshake is current.
                    // HandshakeAktuell is a separate check from TunnelOnline, so the two flags may
                    // differ for the same handshake value.
                    var handshakeAktuell = WireGuardPeerBelegung.HandshakeAktuell(handshake, nowUnix);
                    // Only peers that become taken through a handshake now, and were not taken
                    // before, are queued. Peers already marked taken are never queued again.
                    if (handshakeAktuell && !row!.Taken) wgBelegenIds.Add(row.WireGuardKartenterminalId);
                    var taken = row!.Taken || handshakeAktuell;
                    var takenStatus = taken ? "Belegt" : "Frei";
                    var takenIcon = taken ? "fa fa-check text-success" : "fa fa-times text-danger";

                    // Row markup uses the numeric terminal id directly, so it needs no encoding.
                    html.Append(firstWireGuardConfigRow == 0 ? $"<tr class='wg-row table-marked' data-wg='{row!.WireGuardKartenterminalId}'>" : $"<tr class='wg-row' data-wg='{row!.WireGuardKartenterminalId}'>");
                    html.Append($"<td class='text-nowrap'>{System.Net.WebUtility.HtmlEncode(address)}</td>");
                    html.Append($"<td class='text-nowrap'>{System.Net.WebUtility.HtmlEncode(serial)}</td>");
                    html.Append($"<td class='text-nowrap'>{System.Net.WebUtility.HtmlEncode(mac)}</td>");
                    // The online cell exposes the live state as data-online alongside the visible
                    // dot and text.
                    html.Append($"<td class='text-nowrap kt-online' data-online='{(isOnline ? 1 : 0)}'>"); // kt-Row für Live-Update
                    html.Append($"<span class='{statusClass}'></span> ");
                    html.Append(System.Net.WebUtility.HtmlEncode(onlineStatus));
                    html.Append("</td>");
                    html.Append($"<td class='text-nowrap'>{System.Net.WebUtility.HtmlEncode(onlineSince)}</td>");
                    // Every row shows the same ActivStatusSince value of the configuration. When
                    // it or the configuration is null, the cell is empty.
                    html.Append($"<td class='text-nowrap'>{System.Net.WebUtility.HtmlEncode(wireguardConfiguration?.ActivStatusSince?.ToString())}</td>");
                    // data-ktid and data-taken expose the peer id and the combined taken state
                    // computed above.
                    html.Append($"<td class='text-nowrap kt-taken' data-ktid='{row!.WireGuardKartenterminalId}' data-taken='{(taken ? 1 : 0)}'>");
                    html.Append($"<i class='{takenIcon} me-2'></i>");
                    html.Append(System.Net.WebUtility.HtmlEncode(takenStatus));
                    html.Append("</td>");

                    html.Append("</tr>");

                    firstWireGuardConfigRow++;
                }

                // The peer table and its scroll container are closed before the database is
                // touched again.
                html.Append("</tbody></table>");
                html.Append("</div>");

                // The queued ids are handed over in one call after all rows are rendered. This
                // call runs even when the list is empty.
                await WireGuardPeerBelegung.BelegenAsync(_context, wgBelegenIds);

                // Speicher von HS und boardingData
                hsMap = null;
                // The lookups are local and are not used after this point, so clearing them does
                // not change the returned markup.
                recentBoardingData = null;
                boardingById = null;
            }
            /* -------- Ende neu -------- */

            return html.ToString();
        }
    }
}
