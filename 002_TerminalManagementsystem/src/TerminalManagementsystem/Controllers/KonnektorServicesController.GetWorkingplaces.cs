/*
 * Builds an HTML table for one connector that lists each tenant (MandantId) and workplace stored
 * for it in KonnektorKontext. For each workplace, the table shows which card terminals are
 * assigned to it locally, remotely or for remote PIN, and whether the terminal with the given MAC
 * address is among them. The vendor string picks one of three helpers that load the connector's
 * info model and terminal list. The terminal's hostname is found by its MAC address, and
 * ArbeitsplatzKartenterminals is called once per workplace to get three lists of terminal names.
 * Body rows are collected into a string first and then wrapped in a fixed header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using APISecunetConnector.APIModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.IdentityModel.Tokens;
using TerminalManagementsystem.Data;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services;
using static TerminalManagementsystem.Data.KonnektorProvider;


namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
        /// <summary>
        /// Returns null when the connector has no stored contexts, otherwise the table markup. If
        /// vendor matches none of the handled provider ids, no connector call is made and a table
        /// with only the header and an empty body is returned. Callers must therefore handle both
        /// null and an empty table.
        /// </summary>
        private async Task<String> getWorkingplaces(BRIRENEX.Konnektor.Models.Konnektor con, string macaddress, string vendor)
        {
            // Stays null unless at least one context row exists for this connector.
            string content = null;
            // Loads all context rows for the connector in one query. Later grouping by tenant and
            // workplace is done in memory on this list.
            var kontexte = await _context.KonnektorKontext
                .Where(k => k.KonnektorId == con.KonnektorId)
                .ToListAsync();
            // Zero rows skips every connector call and leaves content null.
            if (kontexte.Count > 0)
            {
                // The three flags are reassigned for every workplace row, so their starting values
                // never reach the output.
                bool zuordnung = false;
                bool entfernterAP = false;
                bool remotePIN = false;
                List<string> okts = new List<string>();
                List<string> kkts = new List<string>();
                List<string> vkts = new List<string>();
                // Remains null when no terminal on the connector has the requested MAC address.
                // Then every Contains check below is false (unless a list holds a null entry), so
                // all checkboxes render unchecked and no name is bolded.
                string ktname = null;
                // Accumulates the body rows across all tenants and workplaces before the header
                // exists, so the header can be prepended in one place at the end.
                string tmpcontent = "";
                // Distinct tenant ids, sorted with the default string comparer, fix the order in
                // which tenant groups appear in the table.
                List<string> mnds = kontexte.Select(c => c.MandantId).Distinct().OrderBy(k => k).ToList();

                // Secunet and eHex connectors share the same helpers and model types, so one
                // branch serves both provider ids.
                if ((vendor == KonnektorProvider.getProviderIdSecunet()) || (vendor == KonnektorProvider.getProviderIdeHex()))
                {
                    (CAPIInfomodell info, List<CAPIKartenterminal> kts) = await GetInfoModellAndKTsFromSecunetKonnektor(con);
                    // Both sides are lowered before comparing, so "AA:BB:CC:DD:EE:01" matches
                    // "aa:bb:cc:dd:ee:01". Addresses with different separators still do not match.
                    // The first matching terminal wins.
                    var akt = kts.Where(k => k.macAddress.ToLower() == macaddress.ToLower()).FirstOrDefault();
                    if (akt != null)
                    {
                        ktname = akt.hostname;
                    }
                    // Outer loop is per tenant and the inner loop is per workplace, which gives
                    // the grouping that the rowspan cell below relies on.
                    foreach (string mnd in mnds)
                    {
                        // Workplaces of this tenant, deduplicated and sorted, so each workplace
                        // yields exactly one row.
                        var aps = kontexte.Where(c => c.MandantId == mnd).Select(c => c.WorkplaceId).Distinct().OrderBy(w => w).ToList();
                        foreach (string ap in aps)
                        {
                            // Encoded once and reused in the cell text and in both data attributes
                            // of every checkbox in the row.
                            string mndHtml = WebUtility.HtmlEncode(mnd);
                            string apHtml = WebUtility.HtmlEncode(ap);
                            (okts, kkts, vkts) = ArbeitsplatzKartenterminals(info, mnd, ap);
                            // Membership of the current terminal's hostname in each of the three
                            // lists decides which checkbox is ticked. Comparison is exact and
                            // case-sensitive, unlike the MAC lookup.
                            zuordnung = okts.Contains(ktname);
                            entfernterAP = kkts.Contains(ktname);
                            remotePIN = vkts.Contains(ktname);
                            tmpcontent = tmpcontent + "<tr>";
                            // Only the first workplace of a tenant emits the tenant cell, with
                            // rowspan equal to the workplace count. Because aps is distinct, this
                            // is true on exactly one iteration. Example: tenant M1 with workplaces
                            // A1, A2 and A3 gives rowspan="3" on the A1 row, and the A2 and A3
                            // rows omit the cell so their columns stay aligned.
                            if (ap == aps.First())
                            {
                                tmpcontent = tmpcontent + $"<td class=\"text-start\" rowspan=\"{aps.Count}\">{mndHtml}</td>";
                            }
                            // Workplace cell is always emitted and is the first cell in rows after
                            // the first one of a tenant.
                            tmpcontent = tmpcontent + "<td class=\"text-start\">" + apHtml + "</td>";
                            // Checkbox cells follow the header order Remote PIN, Entfernt, Lokal.
                            // Each branch differs only by the checked attribute, and every
                            // checkbox carries the encoded tenant and workplace ids as data
                            // attributes.
                            if (remotePIN)
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlRemotePinArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" checked/></td>";
                            }
                            else
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlRemotePinArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" /></td>";
                            }
                            // Second checkbox column, ticked when the hostname is in the list
                            // labelled (entfernt) below.
                            if (entfernterAP)
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlEntfernterArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" checked/></td>";
                            }
                            else
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlEntfernterArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" /></td>";
                            }
                            // Third checkbox column, ticked when the hostname is in the list
                            // labelled (lokal) below.
                            if (zuordnung)
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlZuordnungArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" checked/></td>";
                            }
                            else
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlZuordnungArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" /></td>";
                            }
                            // Last cell lists every terminal from all three lists, one per line
                            // and in list order. Each name is a draggable span, and the name equal
                            // to ktname gets the fw-bold class.
                            tmpcontent = tmpcontent + "<td>";
                            foreach (var ok in okts)
                            {
                                // Entries from the first list are suffixed (lokal). The name is
                                // HTML-encoded both in the title text and in the visible text.
                                tmpcontent = tmpcontent + $"<span class=\"otherkt{((ok == ktname) ? " fw-bold" : "")}\" style=\"cursor:pointer;\" draggable=\"true\" title=\"Hineinziehen in die Tabelle für die Darstellung der Arbeitsplätze von {WebUtility.HtmlEncode(ok)}\">{WebUtility.HtmlEncode(ok)}</span> (lokal)<br/>";
                            }
                            // Entries from the second list are suffixed (entfernt).
                            foreach (var kk in kkts)
                            {
                                tmpcontent = tmpcontent + $"<span class=\"otherkt{((kk == ktname) ? " fw-bold" : "")}\" style=\"cursor:pointer;\" draggable=\"true\" title=\"Hineinziehen in die Tabelle für die Darstellung der Arbeitsplätze von {WebUtility.HtmlEncode(kk)}\"\">{WebUtility.HtmlEncode(kk)}</span> (entfernt)<br/>";
                            }
                            // Entries from the third list are suffixed (Remote PIN). A terminal
                            // present in several lists appears once per list.
                            foreach (var vk in vkts)
                            {
                                tmpcontent = tmpcontent + $"<span class=\"otherkt{((vk == ktname) ? " fw-bold" : "")}\" style=\"cursor:pointer;\" draggable=\"true\" title=\"Hineinziehen in die Tabelle für die Darstellung der Arbeitsplätze von {WebUtility.HtmlEncode(vk)}\"\">{WebUtility.HtmlEncode(vk)}</span> (Remote PIN)<br/>";
                            }
                            // Closes the terminal cell and the row. Every row ends here whichever
                            // checkboxes were ticked.
                            tmpcontent = tmpcontent + "</td></tr>";
                        }
                    }
                }
                else if (vendor == KonnektorProvider.getProviderIdRise())
                {
                    (RiseConnector.APIModel.CAPIJsonRiseInfomodell info, List<RiseConnector.APIModel.CAPIJsonRiseCardTerminalState> kts) = await GetInfoModellAndKTsFromRiseKonnektor(con);
                    // Rise branch produces the same row layout as the Secunet/eHex branch. The
                    // only difference is that the terminal's MAC and hostname are read from the
                    // upper-case MAC_ADDRESS and HOSTNAME properties of the Rise model.
                    var akt = kts.Where(k => k.MAC_ADDRESS.ToLower() == macaddress.ToLower()).FirstOrDefault();
                    if (akt != null)
                    {
                        ktname = akt.HOSTNAME;
                    }
                    // Same tenant and workplace iteration as above, so a Rise connector yields an
                    // identical table shape for identical context rows.
                    foreach (string mnd in mnds)
                    {
                        var aps = kontexte.Where(c => c.MandantId == mnd).Select(c => c.WorkplaceId).Distinct().OrderBy(w => w).ToList();
                        foreach (string ap in aps)
                        {
                            string mndHtml = WebUtility.HtmlEncode(mnd);
                            string apHtml = WebUtility.HtmlEncode(ap);
                            (okts, kkts, vkts) = ArbeitsplatzKartenterminals(info, mnd, ap);
                            // Same membership rule: exact hostname match in each list decides the
                            // three checkboxes.
                            zuordnung = okts.Contains(ktname);
                            entfernterAP = kkts.Contains(ktname);
                            remotePIN = vkts.Contains(ktname);
                            tmpcontent = tmpcontent + "<tr>";
                            // Tenant cell with rowspan appears only on the first workplace row of
                            // each tenant.
                            if (ap == aps.First())
                            {
                                tmpcontent = tmpcontent + $"<td class=\"text-start\" rowspan=\"{aps.Count}\">{mndHtml}</td>";
                            }
                            tmpcontent = tmpcontent + "<td class=\"text-start\">" + apHtml + "</td>";
                            // Checkbox column order and classes match the other branches, so the
                            // resulting markup is identical whichever vendor supplied the data.
                            if (remotePIN)
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlRemotePinArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" checked/></td>";
                            }
                            else
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlRemotePinArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" /></td>";
                            }
                            if (entfernterAP)
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlEntfernterArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" checked/></td>";
                            }
                            else
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlEntfernterArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" /></td>";
                            }
                            if (zuordnung)
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlZuordnungArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" checked/></td>";
                            }
                            else
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlZuordnungArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" /></td>";
                            }
                            // Terminal list cell with the current terminal bolded, built the same
                            // way as in the first branch.
                            tmpcontent = tmpcontent + "<td>";
                            foreach (var ok in okts)
                            {
                                tmpcontent = tmpcontent + $"<span class=\"otherkt{((ok == ktname) ? " fw-bold" : "")}\" style=\"cursor:pointer;\" draggable=\"true\" title=\"Hineinziehen in die Tabelle für die Darstellung der Arbeitsplätze von {WebUtility.HtmlEncode(ok)}\">{WebUtility.HtmlEncode(ok)}</span> (lokal)<br/>";
                            }
                            foreach (var kk in kkts)
                            {
                                tmpcontent = tmpcontent + $"<span class=\"otherkt{((kk == ktname) ? " fw-bold" : "")}\" style=\"cursor:pointer;\" draggable=\"true\" title=\"Hineinziehen in die Tabelle für die Darstellung der Arbeitsplätze von {WebUtility.HtmlEncode(kk)}\"\">{WebUtility.HtmlEncode(kk)}</span> (entfernt)<br/>";
                            }
                            foreach (var vk in vkts)
                            {
                                tmpcontent = tmpcontent + $"<span class=\"otherkt{((vk == ktname) ? " fw-bold" : "")}\" style=\"cursor:pointer;\" draggable=\"true\" title=\"Hineinziehen in die Tabelle für die Darstellung der Arbeitsplätze von {WebUtility.HtmlEncode(vk)}\"\">{WebUtility.HtmlEncode(vk)}</span> (Remote PIN)<br/>";
                            }
                            // Closes the row for this Rise workplace.
                            tmpcontent = tmpcontent + "</td></tr>";
                        }
                    }
                }
                else if (vendor == KonnektorProvider.getProviderIdKoCo())
                {
                    (KoCoConnector.APIModel.CAPIJsonKoCoInfomodell info, List<KoCoConnector.APIModel.CAPIJsonKoCoKARTENTERMINAL> kts) = await GetInfoModellAndKTsFromKoCoKonnektor(con);
                    // KoCo branch reads the MAC from the MAC_ADRESS property as named in its model
                    // and compares it case-insensitively like the other branches.
                    var akt = kts.Where(k => k.MAC_ADRESS.ToLower() == macaddress.ToLower()).FirstOrDefault();
                    if (akt != null)
                    {
                        // Hostname of the matched KoCo terminal becomes the name checked against
                        // the three lists.
                        ktname = akt.HOSTNAME;
                    }
                    // Tenant and workplace iteration is unchanged from the other vendor branches.
                    foreach (string mnd in mnds)
                    {
                        var aps = kontexte.Where(c => c.MandantId == mnd).Select(c => c.WorkplaceId).Distinct().OrderBy(w => w).ToList();
                        foreach (string ap in aps)
                        {
                            string mndHtml = WebUtility.HtmlEncode(mnd);
                            string apHtml = WebUtility.HtmlEncode(ap);
                            (okts, kkts, vkts) = ArbeitsplatzKartenterminals(info, kts, mnd, ap);
                            // For KoCo, ArbeitsplatzKartenterminals is called with the terminal
                            // list kts as well as the info model. The membership checks that
                            // follow are the same as in the other branches.
                            zuordnung = okts.Contains(ktname);
                            entfernterAP = kkts.Contains(ktname);
                            remotePIN = vkts.Contains(ktname);
                            tmpcontent = tmpcontent + "<tr>";
                            // First workplace of the tenant carries the spanning tenant cell.
                            if (ap == aps.First())
                            {
                                tmpcontent = tmpcontent + $"<td class=\"text-start\" rowspan=\"{aps.Count}\">{mndHtml}</td>";
                            }
                            tmpcontent = tmpcontent + "<td class=\"text-start\">" + apHtml + "</td>";
                            // Same three checkbox columns in the same order as the header.
                            if (remotePIN)
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlRemotePinArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" checked/></td>";
                            }
                            else
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlRemotePinArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" /></td>";
                            }
                            if (entfernterAP)
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlEntfernterArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" checked/></td>";
                            }
                            else
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlEntfernterArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" /></td>";
                            }
                            if (zuordnung)
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlZuordnungArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" checked/></td>";
                            }
                            else
                            {
                                tmpcontent = tmpcontent + $"<td class=\"Auswahl\" style=\"width: 10em\"><input type=\"checkbox\" class=\"AuswahlZuordnungArbeitsplatz shadow\" data-mandantid=\"{mndHtml}\" data-arbeitsplatzid=\"{apHtml}\" /></td>";
                            }
                            // Terminal list cell for the KoCo workplace, bolding the name equal to
                            // ktname.
                            tmpcontent = tmpcontent + "<td>";
                            foreach (var ok in okts)
                            {
                                tmpcontent = tmpcontent + $"<span class=\"otherkt{((ok == ktname) ? " fw-bold" : "")}\" style=\"cursor:pointer;\" draggable=\"true\" title=\"Hineinziehen in die Tabelle für die Darstellung der Arbeitsplätze von {WebUtility.HtmlEncode(ok)}\">{WebUtility.HtmlEncode(ok)}</span> (lokal)<br/>";
                            }
                            foreach (var kk in kkts)
                            {
                                tmpcontent = tmpcontent + $"<span class=\"otherkt{((kk == ktname) ? " fw-bold" : "")}\" style=\"cursor:pointer;\" draggable=\"true\" title=\"Hineinziehen in die Tabelle für die Darstellung der Arbeitsplätze von {WebUtility.HtmlEncode(kk)}\"\">{WebUtility.HtmlEncode(kk)}</span> (entfernt)<br/>";
                            }
                            foreach (var vk in vkts)
                            {
                                tmpcontent = tmpcontent + $"<span class=\"otherkt{((vk == ktname) ? " fw-bold" : "")}\" style=\"cursor:pointer;\" draggable=\"true\" title=\"Hineinziehen in die Tabelle für die Darstellung der Arbeitsplätze von {WebUtility.HtmlEncode(vk)}\"\">{WebUtility.HtmlEncode(vk)}</span> (Remote PIN)<br/>";
                            }
                            // Closes the row for this KoCo workplace.
                            tmpcontent = tmpcontent + "</td></tr>";
                        }
                    }
                }

                // Header is built only after all rows exist and is reached for any vendor value,
                // including one no branch handled. Its six columns must stay in the same order as
                // the cells emitted per row.
                content = "<table class=\"table table-bordered text-center\">";
                content = content + "<thead class=\"table-header align-middle sticky-top\">";
                content = content + "<tr>";
                content = content + "<th class=\"text-start\">MandantId</th>";
                content = content + "<th class=\"text-start\">ArbeitsplatzId</th>";
                // Remote PIN, Entfernt and Lokal head the three checkbox columns in the order the
                // rows emit them.
                content = content + "<th>Remote PIN</th>";
                content = content + "<th>Entfernt</th>";
                content = content + "<th>Lokal</th>";
                // Heads the last cell holding the combined list of assigned terminal names.
                content = content + "<th>Zugeordnete Kartenterminals</th>";
                content = content + "</tr>";
                content = content + "</thead>";
                content = content + "<tbody>";
                // Inserts the accumulated rows into the body. With an unmatched vendor this is the
                // empty string.
                content = content + tmpcontent;
                content = content + "</tbody></table>";
            }

            // Returns null for a connector without contexts, otherwise the full table markup.
            return content;
        }
    }
}
