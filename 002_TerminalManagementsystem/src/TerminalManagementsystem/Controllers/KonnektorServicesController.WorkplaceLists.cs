using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KonnektorServicesController : Controller
    {
#if false // duplicate member; the built copy is in KonnektorServicesController.RebootAndSecunetExport.cs
        /// <summary>
        /// WebUtility.HtmlEncode also escapes double quotes, so the result can sit inside the
        /// double-quoted attributes built below. A null value stays null, which interpolates as
        /// empty text.
        /// </summary>
        private static string HtmlText(object value) => WebUtility.HtmlEncode(value?.ToString());
#endif

        /// <summary>
        /// Builds two HTML fragments for one connector. The first is a table with one row per
        /// (MandantId, WorkplaceId) from KonnektorKontext, showing remote-PIN, remote and local
        /// terminals. The second lists every terminal found in any of those cells, each with a
        /// checkbox. Returns (null, null) when the connector has no context rows. A vendor matching
        /// no branch yields the header with an empty body.
        /// </summary>
        private async Task<(string content, string allktcontent)> getWorkingplaces(BRIRENEX.Konnektor.Models.Konnektor con, string vendor)
        {
            string content = null;
            string allktcontent = null;

            // All contexts of the connector are loaded once and then filtered in memory per
            // mandant.
            var kontexte = await _context.KonnektorKontext.Where(k => k.KonnektorId == con.KonnektorId).ToListAsync();

            if (kontexte.Count > 0)
            {
                List<string> Remoteclientktsa = new List<string>();
                List<string> Entferntektsa = new List<string>();
                List<string> Lokalektsa = new List<string>();
                // allkts collects across every mandant and workplace. The three lists above are
                // replaced for each workplace.
                List<string> allkts = new List<string>();

                string tmpcontent = "";

                // Mandants are distinct and sorted, and this order is the row order of the table.
                var mnds = kontexte.Select(c => c.MandantId).Distinct().OrderBy(k => k).ToList();

                // Secunet and eHex connectors share the same data access and markup.
                if (vendor == KonnektorProvider.getProviderIdSecunet() || vendor == KonnektorProvider.getProviderIdeHex())
                {
                    // alle Informationen vom Konnektor beziehen
                    // Infomodell und alle KTs holen
                    var allGDIInfos = await GetInfoModellAndKTsFromSecunetKonnektor(con);
                    var infomodell = allGDIInfos.infomodell;
                    var allCardterminals = allGDIInfos.kts;

                    foreach (var mnd in mnds)
                    {
                        // Workplaces are distinct per mandant, and rowspan below relies on that
                        // count.
                        var tmpclientids = kontexte.Where(c => c.MandantId == mnd).Select(c => c.WorkplaceId).Distinct().OrderBy(w => w).ToList();
                        foreach (var id in tmpclientids)
                        {
                            //Abfrage der Kartenterminalbelegungen
                            (Lokalektsa, Entferntektsa, Remoteclientktsa) = ArbeitsplatzKartenterminals(infomodell, mnd, id);

                            tmpcontent += "<tr>";
                            // Only the first workplace row carries the mandant cell, spanning all
                            // of that mandant's rows. With 3 workplaces, the first row has 5 cells
                            // with rowspan="3" and the next two rows have 4 cells each.
                            if (id == tmpclientids.First())
                            {
                                tmpcontent += $"<td class=\"text-start\" rowspan=\"{tmpclientids.Count}\">{HtmlText(mnd)}</td>";
                            }
                            // data-mnd puts the mandant on every workplace cell, because the
                            // mandant cell itself appears only on the first row.
                            tmpcontent += $"<td class=\"text-start arbeitsplatzid\" data-mnd = \"{HtmlText(mnd)}\">{HtmlText(id)}</td>"; //ClientId
                            // Cell order is remote-PIN, remote, local, matching the header columns
                            // built after the loop.
                            tmpcontent += "<td class=\"kts ktsRemote\" title=\"Rechte Maustaste zur Änderung der Remote-PIN-Kartenterminalbelegeung\">";
                            foreach (var kt in Remoteclientktsa)
                            {
                                tmpcontent += HtmlText(kt) + "<br/>";
                                // A terminal assigned to several workplaces or kinds is listed
                                // only once in the overview. Contains is a linear scan per
                                // terminal.
                                if (!allkts.Contains(kt))
                                {
                                    allkts.Add(kt);
                                }
                            }
                            tmpcontent += "</td>";
                            tmpcontent += "<td class=\"kts ktsEntfernt\" title=\"Rechte Maustaste zur Änderung der entfernten Kartenterminalbelegeung\">";
                            foreach (var kt in Entferntektsa)
                            {
                                tmpcontent += HtmlText(kt) + "<br/>";
                                if (!allkts.Contains(kt))
                                {
                                    allkts.Add(kt);
                                }
                            }
                            tmpcontent += "</td>";
                            tmpcontent += "<td class=\"kts ktsLokal\" title=\"Rechte Maustaste zur Änderung der lokalen Kartenterminalbelegeung\">";
                            foreach (var kt in Lokalektsa)
                            {
                                tmpcontent += HtmlText(kt) + "<br/>";
                                if (!allkts.Contains(kt))
                                {
                                    allkts.Add(kt);
                                }
                            }
                            tmpcontent += "</td></tr>";
                        }
                    }
                }
                else if (vendor == KonnektorProvider.getProviderIdRise())
                {
                    // The Rise branch builds the same markup from the Rise connector's info model.
                    var allGDIInfos = await GetInfoModellAndKTsFromRiseKonnektor(con);
                    var infomodell = allGDIInfos.infomodell;
                    var allCardterminals = allGDIInfos.kts;

                    foreach (var mnd in mnds)
                    {
                        var tmpclientids = kontexte.Where(c => c.MandantId == mnd).Select(c => c.WorkplaceId).Distinct().OrderBy(w => w).ToList();
                        foreach (var id in tmpclientids)
                        {
                            //Abfrage der Kartenterminalbelegungen
                            (Lokalektsa, Entferntektsa, Remoteclientktsa) = ArbeitsplatzKartenterminals(infomodell, mnd, id);

                            tmpcontent += "<tr>";
                            if (id == tmpclientids.First())
                            {
                                tmpcontent += $"<td class=\"text-start\" rowspan=\"{tmpclientids.Count}\">{HtmlText(mnd)}</td>";
                            }
                            tmpcontent += $"<td class=\"text-start arbeitsplatzid\" data-mnd = \"{HtmlText(mnd)}\">{HtmlText(id)}</td>"; //ClientId
                            tmpcontent += "<td class=\"kts ktsRemote\" title=\"Rechte Maustaste zur Änderung der Remote-PIN-Kartenterminalbelegeung\">";
                            foreach (var kt in Remoteclientktsa)
                            {
                                tmpcontent += HtmlText(kt) + "<br/>";
                                if (!allkts.Contains(kt))
                                {
                                    allkts.Add(kt);
                                }
                            }
                            tmpcontent += "</td>";
                            tmpcontent += "<td class=\"kts ktsEntfernt\" title=\"Rechte Maustaste zur Änderung der entfernten Kartenterminalbelegeung\">";
                            foreach (var kt in Entferntektsa)
                            {
                                tmpcontent += HtmlText(kt) + "<br/>";
                                if (!allkts.Contains(kt))
                                {
                                    allkts.Add(kt);
                                }
                            }
                            tmpcontent += "</td>";
                            tmpcontent += "<td class=\"kts ktsLokal\" title=\"Rechte Maustaste zur Änderung der lokalen Kartenterminalbelegeung\">";
                            foreach (var kt in Lokalektsa)
                            {
                                tmpcontent += HtmlText(kt) + "<br/>";
                                if (!allkts.Contains(kt))
                                {
                                    allkts.Add(kt);
                                }
                            }
                            tmpcontent += "</td></tr>";
                        }
                    }
                }
                else if (vendor == KonnektorProvider.getProviderIdKoCo())
                {
                    // The KoCo branch passes the terminal list as well, using the
                    // ArbeitsplatzKartenterminals overload that takes it.
                    var allGDIInfos = await GetInfoModellAndKTsFromKoCoKonnektor(con);
                    var infomodell = allGDIInfos.infomodell;
                    var kts = allGDIInfos.kts;

                    foreach (var mnd in mnds)
                    {
                        var tmpclientids = kontexte.Where(c => c.MandantId == mnd).Select(c => c.WorkplaceId).Distinct().OrderBy(w => w).ToList();
                        foreach (var id in tmpclientids)
                        {
                            //Abfrage der Kartenterminalbelegungen
                            (Lokalektsa, Entferntektsa, Remoteclientktsa) = ArbeitsplatzKartenterminals(infomodell, kts, mnd, id);

                            tmpcontent += "<tr>";
                            if (id == tmpclientids.First())
                            {
                                tmpcontent += $"<td class=\"text-start\" rowspan=\"{tmpclientids.Count}\">{HtmlText(mnd)}</td>";
                            }
                            tmpcontent += $"<td class=\"text-start arbeitsplatzid\" data-mnd = \"{HtmlText(mnd)}\">{HtmlText(id)}</td>"; //ClientId
                            tmpcontent += "<td class=\"kts ktsRemote\" title=\"Rechte Maustaste zur Änderung der Remote-PIN-Kartenterminalbelegeung\">";
                            foreach (var kt in Remoteclientktsa)
                            {
                                tmpcontent += HtmlText(kt) + "<br/>";
                                if (!allkts.Contains(kt))
                                {
                                    allkts.Add(kt);
                                }
                            }
                            tmpcontent += "</td>";
                            tmpcontent += "<td class=\"kts ktsEntfernt\" title=\"Rechte Maustaste zur Änderung der entfernten Kartenterminalbelegeung\">";
                            foreach (var kt in Entferntektsa)
                            {
                                tmpcontent += HtmlText(kt) + "<br/>";
                                if (!allkts.Contains(kt))
                                {
                                    allkts.Add(kt);
                                }
                            }
                            tmpcontent += "</td>";
                            tmpcontent += "<td class=\"kts ktsLokal\" title=\"Rechte Maustaste zur Änderung der lokalen Kartenterminalbelegeung\">";
                            foreach (var kt in Lokalektsa)
                            {
                                tmpcontent += HtmlText(kt) + "<br/>";
                                if (!allkts.Contains(kt))
                                {
                                    allkts.Add(kt);
                                }
                            }
                            tmpcontent += "</td></tr>";
                        }
                    }
                }
                // The header is built after the rows because the rows were collected first in
                // tmpcontent. Column order must stay in step with the cells above.
                content = "<table class=\"table table-bordered text-center\">";
                content += "<thead class=\"table-header align-middle sticky-top\">";
                content += "<tr>";
                content += "<th class=\"text-start\">MandantId</th>";
                content += "<th class=\"text-start\">ArbeitsplatzId</th>";
                content += "<th>Remote PIN Kartenterminals</th>";
                content += "<th>Entfernte Kartenterminals</th>";
                content += "<th>Lokale Kartenterminals</th>";
                content += "</tr>";
                content += "</thead>";
                content += "<tbody>";
                content += tmpcontent;
                content += "</tbody></table>";

                allktcontent = "<table class=\"table table-bordered text-center\">";
                allktcontent += "<tbody>";
                // Terminals are sorted with the default string comparer, independent of the order
                // in which they were first seen.
                foreach (var kt in allkts.OrderBy(k => k))
                {
                    allktcontent += "<tr>";
                    // data-kt carries the encoded terminal name alongside the checkbox.
                    allktcontent += $"<td class=\"text-start\">{HtmlText(kt)}</td><td class=\"text-end\"><input type=\"checkbox\" class=\"AuswahlKt shadow\" data-kt=\"{HtmlText(kt)}\" /></td>";
                    allktcontent += "</tr>";
                }
                allktcontent += "</tbody></table>";
            }

            return (content, allktcontent);
        }

        /// <summary>
        /// Finds the connector that reports the terminal with this MAC address. Returns that
        /// connector and whether the terminal is connected, or (null, false) if none matches.
        /// Connectors are queried one after another in database order, and the first match wins.
        /// </summary>
        private async Task<(BRIRENEX.Konnektor.Models.Konnektor, bool)> getKonnektorForKT(string macaddress)
        {
            BRIRENEX.Konnektor.Models.Konnektor dummyKon = null;

            // Only connectors with LANStatus set are asked.
            var connectors = await _context.Konnektor.Where(k => k.LANStatus).ToListAsync();

            foreach (var connector in connectors)
            {
                // Connectors without product info, or with a vendor matching no branch, are
                // skipped.
                var productinfo = await _context.KonnektorProduktInfo.Where(k => k.KonnektorId == connector.KonnektorId).FirstOrDefaultAsync();
                if (productinfo != null)
                {
                    if (productinfo.ProductVendorID == KonnektorProvider.getProviderIdSecunet() || productinfo.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                    {
                        var alleKTa = await GetKTsFromSecunetKonnektor(connector);
                        if (alleKTa != null)
                        {
                            // MAC addresses are compared lower-cased on both sides. A terminal
                            // that is found but whose correlation is not active does not end the
                            // search; the next connector is tried.
                            var tmpkt = alleKTa.Where(k => k.macAddress.ToLower() == macaddress.ToLower()).FirstOrDefault();
                            if (tmpkt != null && tmpkt.correlation == "AKTIV")
                            {
                                // A null connected value counts as not connected.
                                return (connector, tmpkt.connected.GetValueOrDefault());
                            }
                        }
                    }
                    else if (productinfo.ProductVendorID == KonnektorProvider.getProviderIdRise())
                    {
                        var alleKTa = await GetKTsFromRiseKonnektor(connector);
                        if (alleKTa != null)
                        {
                            var tmpkt = alleKTa.Where(k => k.MAC_ADDRESS.ToLower() == macaddress.ToLower()).FirstOrDefault();
                            if (tmpkt != null && tmpkt.CORRELATION == "AKTIV")
                            {
                                return (connector, tmpkt.CONNECTED);
                            }
                        }
                    }
                    else if (productinfo.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                    {
                        var alleKTa = await GetKTsFromKoCoKonnektor(connector);
                        if (alleKTa != null)
                        {
                            var tmpkt = alleKTa.Where(k => k.MAC_ADRESS.ToLower() == macaddress.ToLower()).FirstOrDefault();
                            // The KoCo model is compared with its own correlation text "ACTIV",
                            // and its CONNECTED is a text field compared case-insensitively with
                            // "ja".
                            if (tmpkt != null && tmpkt.CORRELATION == "ACTIV")
                            {
                                return (connector, tmpkt.CONNECTED.ToLower() == "ja");
                            }
                        }
                    }
                }
            }
            return (dummyKon, false);
        }

        /// <summary>
        /// Returns JSON with errormessage, content and connected. On success content is set and
        /// errormessage stays null; on each failure only errormessage is set.
        /// </summary>
        public async Task<JsonResult> ListWorkplacesForCardterminal(string kt)
        {
            string errormessage = null;
            string content = null;
            bool connected = false;
            if (kt != null)
            {
                // The terminal is looked up by its SICCT name, and its MAC address from the
                // Boarding row is what identifies it at the connectors.
                var kartenterminal = await _context.Boarding.Where(k => k.SICCTName == kt).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    (BRIRENEX.Konnektor.Models.Konnektor konnektor, bool connected2) = await getKonnektorForKT(kartenterminal.NetworkMacAdresse);
                    // connected is returned even when a later step sets an error; it is false
                    // whenever no connector matched.
                    connected = connected2;
                    if (konnektor != null)
                    {
                        var productinfo = await _context.KonnektorProduktInfo.Where(k => k.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                        if (productinfo != null)
                        {
                            //Karteninformationen aufbereiten
                            content = $"<h5 class=\"d-inline\">Verbunden mit Konnektor {HtmlText(konnektor.Bezeichnung)}</h5><button class=\"btn btn-sm btn-outline-dark refreshKt d-inline float-end\" title=\"Zurücksetzen zum Ausgangspunkt\"><i class=\"fa fa-refresh\"></i></button>";
                            content = $"{content}<input type=\"hidden\" class=\"konnektor\" value=\"{HtmlText(konnektor.Bezeichnung)}\" />";
                            content = content + await getWorkingplaces(konnektor, kartenterminal.NetworkMacAdresse, productinfo.ProductVendorID);
                        }
                        else
                        {
                            errormessage = $"Keine Produktinformation zum Konnektor {konnektor.Bezeichnung} gefunden!";
                        }
                    }
                    else
                    {
                        errormessage = $"Es wurde keine Konnektorzuordnung zum Kartenterminal {kt} gefunden!";
                    }
                }
                else
                {
                    errormessage = $"Das Kartenterminal {kt} ist nicht in der Boarding-Tabelle!";
                }
            }
            else
            {
                errormessage = "Das Kartenterminal wurde nicht angegeben!";
            }
            return Json(new
            {
                errormessage,
                content,
                connected
            });
        }

        /// <summary>
        /// Returns JSON with errormessage, content, the terminal overview ktcontent, and the
        /// connector name.
        /// </summary>
        public async Task<JsonResult> ListWorkplacesForConnector(string kon)
        {
            string errormessage = null;
            string content = null;
            string ktcontent = null;
            string konnektor = null;

            if (kon != null)
            {
                var connector = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
                if (connector != null)
                {
                    // The name is returned even if product info is missing afterwards.
                    konnektor = connector.Bezeichnung;
                    var productinfo = await _context.KonnektorProduktInfo.Where(k => k.KonnektorId == connector.KonnektorId).FirstOrDefaultAsync();
                    if (productinfo != null)
                    {
                        //Karteninformationen aufbereiten
                        content = "<button class=\"btn btn-sm btn-outline-dark refreshCon float-end\" title=\"Zurücksetzen zum Ausgangspunkt\"><i class=\"fa fa-refresh\"></i></button>";
                        content = $"{content}<input type=\"hidden\" class=\"konnektor\" value=\"{HtmlText(connector.Bezeichnung)}\" />";
                        var (tmpcontent, tmpktcontent) = await getWorkingplaces(connector, productinfo.ProductVendorID);
                        ktcontent = tmpktcontent;
                        // If the connector has no context rows, tmpcontent is null. Concatenation
                        // then leaves only the button and hidden input, and ktcontent stays null.
                        content = content + tmpcontent;
                    }
                    else
                    {
                        errormessage = $"Keine Produktinformation zum Konnektor {connector.Bezeichnung} gefunden!";
                    }
                }
                else
                {
                    errormessage = $"Der Konnektor {kon} ist nicht in der Konnektortabelle!";
                }
            }
            else
            {
                errormessage = "Der Konnektor wurde nicht angegeben!";
            }
            return Json(new { errormessage, content, ktcontent, konnektor });
        }

        /// <summary>
        /// Assigns workplaces to the terminal on the named connector. workplacesString is a JSON
        /// array of GetWorkplaces, and the work is dispatched by connector vendor. For a vendor
        /// matching no branch, both message and errormessage stay null.
        /// </summary>
        public async Task<JsonResult> AssociateWorkplacesToKt(string kt, string kon, string workplacesString)
        {
            string errormessage = null;
            string message = null;

            if (kt != null)
            {
                var kartenterminal = await _context.Boarding.Where(k => k.SICCTName == kt).FirstOrDefaultAsync();
                if (kartenterminal != null)
                {
                    // The connector comes from the caller's kon by name, not from a lookup by the
                    // terminal's MAC address.
                    var konnektor = await _context.Konnektor.Where(k => k.Bezeichnung == kon).FirstOrDefaultAsync();
                    if (konnektor != null)
                    {
                        var productinfo = await _context.KonnektorProduktInfo.Where(k => k.KonnektorId == konnektor.KonnektorId).FirstOrDefaultAsync();
                        if (productinfo != null)
                        {
                            // Malformed JSON makes Deserialize throw a JsonException out of this
                            // action. The literal null yields a null list that is passed on.
                            var workplaces = System.Text.Json.JsonSerializer.Deserialize<List<GetWorkplaces>>(workplacesString);

                            if (productinfo.ProductVendorID == KonnektorProvider.getProviderIdSecunet() || productinfo.ProductVendorID == KonnektorProvider.getProviderIdeHex())
                            {
                                (message, errormessage) = await SetWorkplacesForSecunetKonnektor(konnektor, kartenterminal.NetworkMacAdresse, workplaces);
                            }
                            else if (productinfo.ProductVendorID == KonnektorProvider.getProviderIdRise())
                            {
                                (message, errormessage) = await SetWorkplacesForRiseKonnektor(konnektor, kartenterminal.NetworkMacAdresse, workplaces);
                            }
                            else if (productinfo.ProductVendorID == KonnektorProvider.getProviderIdKoCo())
                            {
                                (message, errormessage) = await SetWorkplacesForKoCoKonnektor(konnektor, kartenterminal.NetworkMacAdresse, workplaces);
                            }
                        }
                        else
                        {
                            errormessage = $"Keine Produktinformation zum Konnektor {konnektor.Bezeichnung} gefunden!";
                        }
                    }
                    else
                    {
                        errormessage = $"Es wurde keine Konnektorzuordnung zum Kartenterminal {kt} gefunden!";
                    }
                }
                else
                {
                    errormessage = $"Das Kartenterminal {kt} wurde nicht gefunden!";
                }

            }
            else
            {
                errormessage = "Das Kartenterminal oder der Konnektor wurde nicht angegeben!";
            }
            return Json(new { errormessage, message });
        }
    }
}
