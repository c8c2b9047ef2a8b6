/*
 * Saves an edited Ereignisaktion, bulk deletes Ereignisaktionen posted as a JSON id array, and
 * builds the event report for one Ereignisaktion over a date and time window. Each action first
 * loads the caller's permission strings through getBerechtigungen and checks for
 * Monitoring.Change, Monitoring.Delete or Monitoring.Read before touching the database. Edit and
 * DeleteForm work on the shared _context and persist their changes with a single SaveChangesAsync.
 * Validation problems do not throw: Edit shows the form again with a message in ViewData, and
 * Bericht redirects back with a message. Bericht passes its assembled EreignisBericht to
 * Report.GetEreignisSubReport, whose HTML reaches the view through ViewData.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController : Controller
    {

        // POST: Monitoring/Edit/5
        // Um Angriffe durch Overposting zu verhindern, aktivieren Sie die gewünschten Eigenschaften.
        // Weitere Informationen finden Sie unter https://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit([Bind("Id,EreignisaktionId,Aktionsname,Mandant,Parameter,Parameterwert,Ereignis,ExecutionPeriodMinutes,NextExecutionTime,NextExecution,WarningPeriodMinutes,WindowStartTimeOfWorkday,WindowEndTimeOfWorkday,WindowStartTimeOfWeekend,WindowEndTimeOfWeekend,Beschreibung,Email,Emails,LastExecutionTime,LastExecutionErrorTime,LastWarningTime,LastExecutionDurationInSec,Aktiv")] Ereignisaktion ereignisaktion, string ShowNOK, string ShowAktiv)
        {
            // The write permission is checked before model validation, so a user without
            // Monitoring.Change is sent to the login page even when the form is invalid.
            var schreibrechte = await getBerechtigungen(User?.Identity?.Name);
            if (!schreibrechte.Contains("Monitoring.Change"))
            {
                return RedirectToAction(nameof(BenutzerController.Login), "Benutzer");
            }

            if (ModelState.IsValid)
            {
                try
                {
                    // Holds the first address that fails IsEmail; null after the loop means every
                    // line passed or Emails was null, and only then is the save attempted.
                    string? invalid = null;
                    if (ereignisaktion.Emails != null)
                    {
                        // Emails holds one address per line, split on Environment.NewLine, so text
                        // that uses a different line break stays one entry and is checked as a
                        // whole.
                        string[] c = ereignisaktion.Emails.Split(Environment.NewLine);

                        foreach (string e in c)
                        {
                            if (!IsEmail(e))
                            {
                                invalid = e;
                                break;
                            }
                        }
                    }
                    if (invalid == null)
                    {
                        //Test, ob der Aktionsname schon vorhanden ist.
                        var exists = await _context.Ereignisaktion.Where(e => e.Aktionsname == ereignisaktion.Aktionsname && e.EreignisaktionId != ereignisaktion.EreignisaktionId).FirstOrDefaultAsync();
                        // A match has the same Aktionsname but a different EreignisaktionId, so it
                        // belongs to another action; the record's own row is excluded, which
                        // allows saving without renaming.
                        if (exists != null)
                        {
                            ViewData["Errormessage"] = $"Der Aktionsname {ereignisaktion.Aktionsname} existiert schon. Bitte wählen Sie einen anderen Aktionsnamen aus.";
                        }
                        else
                        {
                            // The form sends Mandant and Ereignis by name; these look-ups fetch
                            // the matching rows so the foreign keys can be set from their ids.
                            Mandant mandant = await _context.Mandant.FirstOrDefaultAsync(m => m.Mandantenname == ereignisaktion.Mandant.Mandantenname);
                            Ereignis ereignis = await _context.Ereignis.FirstOrDefaultAsync(e => e.Ereignisname == ereignisaktion.Ereignis.Ereignisname);
                            if (ereignis != null && mandant != null)
                            {
                                ereignisaktion.EreignisId = ereignis.EreignisId;
                                // The navigation properties are cleared after their ids are
                                // copied, so Update attaches only the Ereignisaktion and not the
                                // name-only Ereignis and Mandant objects bound from the form.
                                ereignisaktion.Ereignis = null;
                                ereignisaktion.MandantId = mandant.MandantId;
                                ereignisaktion.Mandant = null;

                                // The next warning time is reset to the newly entered next
                                // execution time, which keeps the two in step after an edit.
                                ereignisaktion.NextWarning = ereignisaktion.NextExecution;

                                // Update marks every property as modified, so all bound fields are
                                // written from the posted values.
                                _context.Ereignisaktion.Update(ereignisaktion);
                                await _context.SaveChangesAsync();

                                return RedirectToAction(nameof(Index));
                            }
                            else
                            {
                                ViewData["Errormessage"] = $"Das Ereignis {ereignisaktion.Ereignis.Ereignisname} oder der Mandant {ereignisaktion.Mandant.Mandantenname}" +
                                    $" wurde nicht gefunden.";
                            }
                        }
                    }
                    else
                    {
                        ViewData["Errormessage"] = $"Die E-Mail-Adresse \"{invalid}\" ist ungültig!";
                    }
                }
                catch (DbUpdateConcurrencyException)
                {
                    // A concurrency failure becomes 404 when the row no longer exists; otherwise
                    // the exception is rethrown.
                    if (!EreignisaktionExists(ereignisaktion.EreignisaktionId))
                        return NotFound();
                    throw;
                }
            }


            // Active Directory Gruppen laden
            var berechtigungen = this.User?.FindFirst("mids");
            string? Gruppen = berechtigungen?.Value;
            List<int>? MandantIds = JsonSerializer.Deserialize<List<int>>(Gruppen);
            // The code reaches this point when validation, the e-mail check, the name check or the
            // look-ups failed; the dropdowns and permissions are rebuilt and the posted values are
            // shown again.
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);

            //Mandanten laden und MandantenIds aus den Gruppen laden
            var Mandants = await GetMandants();
            // Mandant names from GetMandants are deduplicated and sorted, so each name appears
            // once in alphabetical order.
            ViewData["Mandant"] = new SelectList(
                Mandants
                .Select(m => m.Mandantenname)
                .Distinct()
                .OrderBy(m => m)
                .ToList());

            //Terminalgruppen laden
            ViewData["KartenterminalGruppe"] = new SelectList(await GetKartenterminalGroupsBasedOnMandantIds(Mandants));

            //Ereignisse laden
            ViewData["Ereignis"] = new SelectList(_context.Ereignis.OrderBy(e => e.Ereignisname), "Ereignisname", "Ereignisname", ereignisaktion.Ereignis.Ereignisname);
            // ShowNOK and ShowAktiv are passed through unchanged so the view keeps the filter
            // settings the user came from.
            ViewData["ShowNOK"] = ShowNOK;
            ViewData["ShowAktiv"] = ShowAktiv;

            // The complete Ereignis list, ordered by name like the dropdown, is handed to the view
            // as well.
            var ereignisinfo = await _context.Ereignis.OrderBy(e => e.Ereignisname).ToListAsync();
            ViewData["Ereignisinfo"] = ereignisinfo;

            ViewBag.Monitoring = true;
            return View(ereignisaktion);
        }

        //POST: Monitoring/DeleteForm/
        [HttpPost]
        public async Task<IActionResult> DeleteForm([FromBody] JsonElement markierteEreignisAktionen)
        {
            // A missing Monitoring.Delete permission returns a JSON object with success false and
            // a message, not the redirect used by Edit.
            var schreibrechte = await getBerechtigungen(User?.Identity?.Name);
            if (!schreibrechte.Contains("Monitoring.Delete"))
            {
                return Json(new { success = false, message = "Keine Berechtigung zum Löschen von Ereignisaktionen." });
            }
            // Sicherstellen, dass die Eingabedaten ein Array sind
            if (markierteEreignisAktionen.ValueKind != JsonValueKind.Array)
            {
                // Every array element must be a JSON number that fits Int32, because GetInt32
                // throws otherwise.
                return BadRequest("Eingabedaten sind kein Array.");
            }
            // Liste der markierten IDs
            List<int> ids = markierteEreignisAktionen.EnumerateArray()
                                                   .Select(element => element.GetInt32())
                                                   .ToList();
            // Only ids whose action belongs to a Mandant returned by GetMandants are loaded, and
            // other or unknown ids are dropped without an error. Example: posting [3, 7] where 7
            // belongs to another Mandant deletes only 3.
            var mandanten = await GetMandants();
            var ereignisaktionen = await _context.Ereignisaktion.Where(ea => ids.Contains(ea.EreignisaktionId) && mandanten.Contains(ea.Mandant)).ToListAsync();


            List<string> geloeschteIds = new List<string>();
            foreach (Ereignisaktion ereignisaktion in ereignisaktionen)
            {

                //gelöschte Ereignisaktionen werden in eine Liste hinzugefügt und danach aus der DB entfernt
                geloeschteIds.Add(ereignisaktion.Aktionsname);
                // Remove only marks the row; all deletions are written together by the single
                // SaveChangesAsync below.
                _context.Ereignisaktion.Remove(ereignisaktion);

            }
            await _context.SaveChangesAsync();

            //Alert und Messages werden an die View zurückgegeben
            if (!geloeschteIds.Any())
            {
                // This branch is reached when no posted id matched an action in the caller's
                // Mandants, which includes an empty array.
                return Json(new { success = false, message = "Keine Ereignisaktionen konnten nicht gelöscht werden." });
            }
            else
            {
                // geloeschteIds holds Aktionsnamen, not ids, and is returned both joined into the
                // message and as a separate list.
                return Json(new { success = true, message = "Folgende Ereignisaktionen wurden gelöscht: " + string.Join(", ", geloeschteIds), geloeschteIds = geloeschteIds });
            }
        }


        /// <summary>
        /// Synchronous key lookup that Edit uses after a concurrency failure to tell a deleted row
        /// from a real conflict.
        /// </summary>
        private bool EreignisaktionExists(int id)
        {
            return _context.Ereignisaktion.Any(e => e.EreignisaktionId == id);
        }

        // GET: Monitoring/Bericht/5
        public async Task<IActionResult> Bericht(int id, DateTime DatumVon, DateTime DatumBis, DateTime ZeitVon, DateTime ZeitBis, string Gruppe, string Ereignis, string Mandant, string ShowNOK, string ShowAktiv, string Gesamtbericht)
        {
            // The total time and the query time are logged through Serilog for each report
            // request.
            var swTotal = System.Diagnostics.Stopwatch.StartNew();
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Monitoring.Read"))
            {
                return RedirectToAction(nameof(BenutzerController.Login), "Benutzer");
            }



            // The calendar date comes from DatumVon and the time of day from ZeitVon; fractions of
            // a second are dropped.
            DateTime DateFrom = new DateTime(DatumVon.Year, DatumVon.Month, DatumVon.Day, ZeitVon.Hour, ZeitVon.Minute, ZeitVon.Second);
            // One minute is added to the end so entries inside the last selected minute still
            // match. Example: ZeitBis 14:30:00 gives an end of 14:31:00, so an entry at 14:30:45
            // is included.
            DateTime DateUntil = new DateTime(DatumBis.Year, DatumBis.Month, DatumBis.Day, ZeitBis.Hour, ZeitBis.Minute, ZeitBis.Second).AddMinutes(1);

            var swDb = System.Diagnostics.Stopwatch.StartNew();
	    // Both bounds are inclusive, entries come newest first, and Ereignisaktion is included so
	    // the EreignisId can be read from the first entry; AsNoTracking fits because the rows are
	    // only read.
	    List<Ereignishistorie> histories = await _context.Ereignishistorie
		    .AsNoTracking()
		    .Where(h => h.EreignisaktionId == id)
                    .Where(h => DateTime.Compare(DateFrom, h.Timestamp) <= 0)
                    .Where(h => DateTime.Compare(DateUntil, h.Timestamp) >= 0)
                    .OrderByDescending(h => h.Timestamp)
                    .Include(h => h.Ereignisaktion)
                    .ToListAsync();
            swDb.Stop();
            Serilog.Log.Information($"MonitoringController => Bericht [{id}]: DB-Query={swDb.ElapsedMilliseconds}ms, {histories.Count} Einträge");

            EreignisBericht bericht = new EreignisBericht();
            var subReport = "";

            // With no history in the window no report is built, and the user is redirected back
            // with a message instead.
            if (histories.Count > 0)
            {
                // All entries share the requested EreignisaktionId, so the first entry's action
                // leads to the same Ereignis as any other entry.
                TerminalManagementsystem.Models.Ereignis? ereignis = await _context.Ereignis.FindAsync(histories[0].Ereignisaktion.EreignisId);
                Ereignisaktion action = await _context.Ereignisaktion.Include(e=>e.Mandant).Include(e=>e.Gruppe).Where(e=>e.EreignisaktionId==id).FirstOrDefaultAsync();

                // A placeholder Ereignis named "Nicht gefunden" lets the title and description be
                // filled when the event row is missing.
                if (ereignis == null)
                {
                    ereignis = new TerminalManagementsystem.Models.Ereignis
                    {
                        Ereignisname = "Nicht gefunden"
                    };
                }
		bericht.Aktionsname = action != null ? action.Aktionsname : "Nicht gefunden";
		bericht.EreignisaktionId = id;
                // The title shows DateUntil including the added minute, for example 14:31 for a
                // selected 14:30.
                bericht.Titel = $"Ereignisbericht zum Ereignis \"{ereignis.Ereignisname}\" vom {DateFrom:dd.MM.yyyy HH:mm} bis {DateUntil:dd.MM.yyyy HH:mm}";
                bericht.Ereignis = ereignis;

		bericht.Gruppenname = action.Gruppe.Gruppenname;
		bericht.Beschreibung = ereignis.Beschreibung;
                bericht.Benutzer = User.Identity.Name;
                bericht.AktuelleZeit = DateTime.Now;
                bericht.ZeitVon = DateFrom;
                bericht.ZeitBis = DateUntil;
                bericht.Mandant = action != null ? action.Mandant.Mandantenname : "Nicht gefunden";

                // Only the first Ereignisparameter of the event is used for the report's parameter
                // line.
                var parameter = await _context.Ereignisparameter.Where(e => e.EreignisId == ereignis.EreignisId).FirstOrDefaultAsync(); //Parameterbeschreibung
                if (parameter != null)
                {
                    bericht.Parametername = parameter.KurzeBeschreibung;
                    if (action != null && action.Parameterwert != null)
                    {
                        // Boolean values are shown as Aktiv or Inaktiv in any letter case; all
                        // other values appear as stored.
                        if (action.Parameterwert.ToLower() == "true")
                        {
                            bericht.Parameterwert = "Aktiv";
                        }
                        else if (action.Parameterwert.ToLower() == "false")
                        {
                            bericht.Parameterwert = "Inaktiv";
                        }
                        else
                        {
                            bericht.Parameterwert = action.Parameterwert;
                        }
                    }
                }

                var unterberichte = new List<EreignisUnterbericht>();
                // One sub-report is built per history entry, in the newest-first order of the
                // query.
                for (int i = 0; i < histories.Count; i++)
                {
                    var resultToDisplay = "";
                    JSONEventResult? deserializedResult = null;
                    // Any Fehlerstatus other than exactly "OK" counts as NOK, including null.
                    if (histories[i].Fehlerstatus == "OK")
                    {
                        resultToDisplay = "OK";
                    }
                    else
                    {
                        resultToDisplay = "NOK";
                    }

                    try
                    {
                            // If the stored JSON cannot be deserialized, the raw text replaces
                            // OK/NOK as the shown result and JsonResult stays null, so Zeitpunkt
                            // falls back to default(DateTime).
                            deserializedResult = JsonSerializer.Deserialize<JSONEventResult>(histories[i].EreignisergebnisInJson);
                    }
                    catch (Exception e)
                    {
                        resultToDisplay = histories[i].EreignisergebnisInJson;
                    }
                    unterberichte.Add(new EreignisUnterbericht
                    {

                        Result = resultToDisplay,
                        JsonResult = deserializedResult,
                        Zeitpunkt = deserializedResult?.Event != null ? deserializedResult.Event.EventTimeStamp : default,
                    });
                }
                    bericht.Berichte = unterberichte;

            var swBuild = System.Diagnostics.Stopwatch.StartNew();
            // The HTML produced here is stored in ViewData["Report"] below.
            subReport = Report.GetEreignisSubReport(bericht);
            swBuild.Stop();
            swTotal.Stop();
            Serilog.Log.Information($"MonitoringController => Bericht [{id}]: Deserialisierung+Aufbau={swBuild.ElapsedMilliseconds}ms, HTML-Länge={subReport.Length}, Gesamt={swTotal.ElapsedMilliseconds}ms");
            }
            else
            {
                var message = "Es wurde keine Ereignisaktion für diesen Zeitraum gefunden.";
                // The Gesamtbericht argument decides which page receives the redirect, and the
                // filter values travel along so that page keeps its selection.
                if (Gesamtbericht == "GesamtBericht")
                {
                    return RedirectToAction("Gesamtbericht", new { message, Ereignis, Gruppe, Mandant, ShowNOK, ShowAktiv });
                }
                else
                {
                    return RedirectToAction("Index", new { message, Ereignis, Gruppe, Mandant, ShowNOK, ShowAktiv });
                }
            }

            ViewData["Report"] = subReport;
            ViewData["Gruppenwahl"] = Gruppe;
            ViewData["Ereigniswahl"] = Ereignis;
            ViewData["Mandantwahl"] = Mandant;
            ViewData["ShowNOK"] = ShowNOK;
            ViewData["ShowAktiv"] = ShowAktiv;
            ViewBag.Berechtigung = berechtigungen;
            ViewData["Gesamtbericht"] = Gesamtbericht;
            ViewBag.Monitoring = true;
            return View(bericht);
        }


    }
}
