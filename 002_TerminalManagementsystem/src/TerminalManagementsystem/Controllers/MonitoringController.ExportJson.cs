/*
 * Two controller members work with event results stored or posted as JSON.
 * getKonnektorErreichbarkeit loads every "KonnektorNotReachable" event history record, reads the
 * card terminal entries out of each record's JSON result, and counts how often each MAC address
 * was seen with each connection state. ExportJson takes a posted event report and cleans every
 * card terminal entry by round-tripping it through its serialized text. It then returns all
 * sub-reports as an indented UTF-8 JSON file download. Both actions of ExportJson answer failures
 * with a JSON object whose success is false instead of a file.
 */
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Text;
using System.Text.Json;
using System.Xml.Serialization;

namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController : Controller
    {
        /// <summary>
        /// Returns an empty list when no matching history record exists; otherwise one
        /// ReachableCount per distinct MAC and connection-state pair.
        /// </summary>
        private List<ReachableCount> getKonnektorErreichbarkeit()
        {
            List<ReachableCount> lResult = new List<ReachableCount>();
            // The Where clause filters on the event name reached through Ereignisaktion, and the
            // two Include calls also load those related entities.
            List<Ereignishistorie> lEHs = _context.Ereignishistorie.Include(e => e.Ereignisaktion).Include(e => e.Ereignisaktion.Ereignis).Where(e => e.Ereignisaktion.Ereignis.Ereignisname == "KonnektorNotReachable").ToList();

            if (lEHs.Any())
            {
                List<Reachable> lReachable = new List<Reachable>();

                foreach (Ereignishistorie lEH in lEHs)
                {
                    JSONEventResult jsonResult = JsonSerializer.Deserialize<JSONEventResult>(lEH.EreignisergebnisInJson);

                    if (jsonResult != null && jsonResult.EventResult != null)
                    {
                        // Entries without a Verbindungsstatus are skipped here, but Connected may
                        // still be null; those are dropped before grouping.
                        lReachable.AddRange(jsonResult.EventResult.Where(e => e.Verbindungsstatus != null).Select(e => new Reachable() { mac = e.MACAddress, connected = e.Verbindungsstatus?.Connected }).ToList());
                    }
                }

                // Groups on the MAC and state pair: a MAC seen connected in 3 records and
                // disconnected in 1 yields two entries, with counts 3 and 1.
                lResult = lReachable.Where(e => e.connected.HasValue).GroupBy(m => new { m.mac, m.connected })
                     .Select(m => new ReachableCount
                     {
                         mac = m.Key.mac,
                         connected = m.Key.connected,
                         count = m.Count(),
                     }).ToList();
            }

            return lResult;
        }

        // Ereignisbericht JSON Export ( Achtung: TESTFUNKTION )
        [HttpPost]
        public IActionResult ExportJson([FromBody] EreignisBericht? bericht)
        {
            // A missing or unparsable body arrives as null and is answered with a JSON error
            // instead of a file.
            if (bericht == null)
            {
                var errorMsg = "Modell wurde nicht übergeben.";
                return Json(new { success = false, message = errorMsg });
            }
            try
            {
                List<EreignisUnterbericht> laBerichte = bericht.Berichte;

                // wir reparieren hier die kaputte Encodierung im json_result
                foreach (EreignisUnterbericht laBericht in laBerichte)
                {
                    if (laBericht.JsonResult != null && laBericht.JsonResult.EventResult != null && laBericht.JsonResult.EventResult.Any())
                    {
                        for (int i = 0; i < laBericht.JsonResult.EventResult.Count; i++)
                        {
                            // Cleaning works on the serialized text of the entry, so the
                            // replacements below reach every string property at once and not just
                            // one field.
                            String lnucString = JsonSerializer.Serialize(laBericht.JsonResult.EventResult[i]);
                            lnucString = lnucString.Replace("\\u003C", "<");
                            lnucString = lnucString.Replace("\\u003E", ">");
                            //Ausnahme für "&", welches ein gültiger Parameter sein
                            lnucString = lnucString.Replace("\\u0026", "&");
                            lnucString = lnucString.Replace("\\r\\n", " "); // windows-Zeilenumbrüche
                            lnucString = lnucString.Replace("\\r", " "); // sollte eigentlich nicht vorkommen, aber nur der Vollständigkeit halber
                            lnucString = lnucString.Replace("\\n", " "); // UNIX-Zeilenumbrüche
                            lnucString = lnucString.Replace("\r\n", " "); // windows-Zeilenumbrüche
                            lnucString = lnucString.Replace("\r", " "); // sollte eigentlich nicht vorkommen, aber nur der Vollständigkeit halber
                            lnucString = lnucString.Replace("\n", " "); // UNIX-Zeilenumbrüche
                            lnucString = lnucString.Replace("<br>", " ");
                            lnucString = lnucString.Replace("</br>", " ");
                            lnucString = lnucString.Replace("<b>", "");
                            lnucString = lnucString.Replace("</b>", "");
                            // Collapses runs of spaces left by the replacements, for example
                            // "a\r\n\r\nb" becomes "a  b" and then "a b"; this applies to the
                            // whole JSON text, including inside values.
                            while (lnucString.Contains("  "))
                            {
                                lnucString = lnucString.Replace("  ", " ");
                            }
                            lnucString = lnucString.Trim();
                            // The cleaned text replaces the entry in place, so the later
                            // serialization of laBerichte sees the cleaned entries.
                            laBericht.JsonResult.EventResult[i] = JsonSerializer.Deserialize<JSONCardTerminal>(lnucString);
                        }
                    }
                }
                // wir generieren den Dateiinhalt
                string fileContent = JsonSerializer.Serialize(laBerichte, new JsonSerializerOptions
                {
                    WriteIndented = true, // schönere Formatierung
                                          // wir geben die Sonderzeichen nicht escaped aus - wir fassen es später genau anders herum an, wenn wir es wieder einlesen! Da muss dann beim deserialisieren JSON.UnsafeRelaxedJsonEscaping angegeben werden!
                    Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                });
                // UTF-8 codieren und als Download ausliefern
                byte[] fileBytes = System.Text.Encoding.UTF8.GetBytes(fileContent);
                // The file name combines the report's Aktionsname with the server's local time
                // down to the minute.
                string fileName = $"ExportEreignisaktionen_{bericht.Aktionsname}_{DateTime.Now.ToString("yyyy-MM-dd-HHmm")}.json";
                return File(fileBytes, "application/json", fileName);
            }
            catch (Exception ex)
            {
                // Any exception during cleaning or serialization is reported through its message
                // in a JSON response, so callers must tell this apart from a file download.
                return Json(new { success = false, message = ex.Message });
            }
        }


    }
}
