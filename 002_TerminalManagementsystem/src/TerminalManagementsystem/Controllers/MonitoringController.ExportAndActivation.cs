/*
 * Provides the remaining monitoring actions: CSV export and reset of the overall reports, toggling
 * and forcing execution of single Ereignisaktionen, switching the monitoring process through a
 * stored parameter, and JSON data for the event parameter form. Export and reset check permissions
 * through getBerechtigungen and restrict rows to the Mandants from GetMandants. The process switch
 * and the status query read and write the MonitoringServiceProcessStatus parameter through
 * Parameters, so the state lives in the database and not in the controller. SetNextExecution
 * returns HTML snippets for a table cell, and GetActiveDaysFromBinaryString turns a day mask into
 * German day names.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController : Controller
    {
        public async Task<IActionResult> ExportGesamtBericht(string[] CheckedItem)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Monitoring.Read"))
            {
                return RedirectToAction("Login", "Benutzer");
            }
            ViewBag.Berechtigung = berechtigungen;
            var mandanten = await GetMandants();
            // Only reports whose action belongs to the caller's Mandants and whose Aktionsname is
            // among the checked items are exported, sorted by action name.
            var berichte = await _context.Ereignisgesamtbericht
                .Include(b => b.Ereignisaktion)
                .Include(b => b.Ereignisaktion.Ereignis)
                .Include(b => b.Ereignisaktion.Mandant)
                .Include(b => b.Ereignisaktion.Gruppe)
                .Where(b => mandanten.Contains(b.Ereignisaktion.Mandant))
                .Where(b => CheckedItem.Contains(b.Ereignisaktion.Aktionsname))
                .OrderBy(e => e.Ereignisaktion.Aktionsname)
                .ToListAsync();
            // The header is separated by semicolons; each report appends one row, with lines
            // joined by Environment.NewLine.
            string csv = $"Aktionsname;Ereignis;Mandant;Gruppe;Zeit von;Zeit bis;Anzahk Aktionen;Anzahl fehlerhafte Aktionen;Rate NOK";
            foreach (var gesamtbericht in berichte)
            {
                // Rate NOK is an integer percentage rounded down: 7 failures in 30 actions give
                // 700 / 30 = 23%.
                csv += $"{Environment.NewLine}{gesamtbericht.Ereignisaktion.Aktionsname};{gesamtbericht.Ereignisaktion.Ereignis.Ereignisname};{gesamtbericht.Ereignisaktion.Mandant.Mandantenname};{gesamtbericht.Ereignisaktion.Gruppe.Gruppenname};{gesamtbericht.ZeitVon:dd.MM.yyyy HH:mm};{gesamtbericht.ZeitBis:dd.MM.yyyy HH:mm};{gesamtbericht.AnzahlAktionen};{gesamtbericht.AnzahlAktionenNOK};{(gesamtbericht.AnzahlAktionenNOK * 100) / gesamtbericht.AnzahlAktionen}%";
            }
            string extension = "csv";
            var bytesU = System.Text.Encoding.UTF8.GetBytes(csv);
            var fileError = bytesU;
            var contentTypeU = "text/" + extension;
            // The download name carries the local date and time to the minute, so repeated exports
            // get distinct names.
            var fileDownloadNameU = $"Ereignisgesamtbericht{DateTime.Now:yyyy-MM-dd-HHmm}.{extension}";
            // The last argument enables range processing, so clients can request parts of the
            // file.
            return File(fileError, contentTypeU, fileDownloadNameU, true);
        }

        [HttpPost]
        public async Task<IActionResult> ResetGesamtbericht(List<int> markierteEreignisaktionen)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Monitoring.Delete"))
            {
                return RedirectToAction("Login", "Benutzer");
            }
            // An empty selection skips all database work and only redirects.
            if (markierteEreignisaktionen.Any())
            {
                var mandanten = await GetMandants();
                // The posted ids are replaced by those that exist and belong to the caller's
                // Mandants, so actions of other Mandants are never reset.
                markierteEreignisaktionen = await _context.Ereignisaktion
                    .Where(a => markierteEreignisaktionen.Contains(a.EreignisaktionId))
                    .Where(a => mandanten.Contains(a.Mandant))
                    .Select(a => a.EreignisaktionId)
                    .ToListAsync();
                var berichte = await _context.Ereignisgesamtbericht
                    .Where(b => markierteEreignisaktionen.Contains(b.Ereignisaktion.EreignisaktionId))
                    .ToListAsync();
                // All history entries of the selected actions are deleted, not only those inside a
                // report's time window.
                var history = await _context.Ereignishistorie
                    .Where(e => markierteEreignisaktionen.Contains(e.EreignisaktionId))
                    .ToListAsync();
                if (history.Count > 0)
                {
                    _context.Ereignishistorie.RemoveRange(history);
                    await _context.SaveChangesAsync();
                }
                // Each report row is removed and saved separately, with one SaveChangesAsync per
                // row.
                foreach (var gesamtbericht in berichte)
                {
                    _context.Ereignisgesamtbericht.Remove(gesamtbericht);
                    await _context.SaveChangesAsync();
                }
            }
            // This is a relative redirect, so it is resolved against the current request path.
            return Redirect("GesamtBericht");
        }

        public async Task<IActionResult> ToggleActivation(int? id, bool? chckd)
        {
            if (id != null)
            {
                var ereignisaktion = await _context.Ereignisaktion.Include(e => e.Ereignis).FirstOrDefaultAsync(e => e.EreignisaktionId == id);
                if (ereignisaktion is not null)
                {
                    // Without chckd the flag is flipped; with chckd the flag is set to that value,
                    // so repeated calls with the same value give the same result.
                    ereignisaktion.Aktiv = chckd == null ? !ereignisaktion.Aktiv : chckd.Value;
                    _context.Ereignisaktion.Update(ereignisaktion);
                    await _context.SaveChangesAsync();
                }
            }
            // The response is 200 even when id is null or no action matches.
            return Ok();
        }

        public async Task<JsonResult> SwitchEventProcess()
        {
            var status = await Parameters.GetParameter(_context, "MonitoringServiceProcessStatus", "Starting", "Starting");
            var label = "Monitorprozess stoppen";
            // "started" or "starting" in any case switches to Stopping, and every other value
            // switches to Starting. The label names what the button will do next.
            if (status.ToLower() == "started" || status.ToLower() == "starting")
            {
                status = "Stopping";
                label = "Monitorprozess starten";
            }
            else
            {
                status = "Starting";
                label = "Monitorprozess stoppen";
            }
            // The new status is written under the same parameter name that GetEventProcessStatus
            // reads.
            await Parameters.SetParameter(_context, "MonitoringServiceProcessStatus", status, "Starting", null);
            return Json(new { status = "Monitorprozess Status=" + status, label });
        }

        public async Task<JsonResult> GetEventProcessStatus()
        {
            var status = await Parameters.GetParameter(_context, "MonitoringServiceProcessStatus", "Starting", "Starting");
            return Json(new { status = "Monitorprozess Status=" + status });
        }

        /// <summary>
        /// Inserts &lt;br/&gt; after every weite characters, counting from 1. Example: "abcdef"
        /// with weite 4 gives "abcd&lt;br/&gt;ef"; when the length is a multiple of weite, the
        /// result ends with &lt;br/&gt;.
        /// </summary>
        private string FormatHtmlText(string text, int weite)
        {
            string formattedText = "";
            for (int i = 1; i <= text.Length; ++i)
            {
                formattedText += text[i - 1];
                if (i % weite == 0) formattedText += "<br/>";
            }
            return formattedText;
        }

        [HttpGet]
        public async Task<JsonResult> GetDescription(int id, int ereignisaktionId)
        {
            string? beschreibung = await _context.Ereignis.Where(e => e.EreignisId == id).Select(e => e.Beschreibung).FirstOrDefaultAsync();
            var ereignisaktion = await _context.Ereignisaktion.Where(e => e.EreignisaktionId == ereignisaktionId).FirstOrDefaultAsync();
            var result2 = await _context.Ereignisparameter.Include(e => e.Ereignis).Where(e => e.EreignisId == id).FirstOrDefaultAsync();
            // The action's own parameter value takes precedence over the event's default; an
            // unknown action or event yields nulls, not an error.
            string? parameterWert = ereignisaktion?.Parameterwert ?? result2?.Parameterdefault;
            List<string>? Ausfuehrungsordnung = null;
            // For the ConfigurationScriptName parameter, the distinct script names from the
            // current user's Konfiguration rows are offered as sorted choices.
            if (result2?.Parametername == "ConfigurationScriptName")
            {
                Ausfuehrungsordnung = await _context.Konfiguration.Where(k => k.Benutzer == User.Identity.Name).Select(k => k.Scriptname).Distinct().OrderBy(s => s).ToListAsync();
            }
            return Json(new
            {
                description = beschreibung,
                parameter_name = result2?.Parametername,
                parameter_ereignisparameterid = result2?.EreignisparameterId,
                parameter_beschreibung = result2?.KurzeBeschreibung,
                parameter_typ = result2?.Parametertyp,
                parameter_wert = parameterWert,
                config_scripts = Ausfuehrungsordnung
            });
        }

        public async Task<IActionResult> SetNextExecution(int? id,string? btn)
        {
            string? data = null;
            if (id != null)
            {
                var ereignisaktion = await _context.Ereignisaktion.Include(e => e.Ereignis).FirstOrDefaultAsync(e => e.EreignisaktionId == id);
                if (ereignisaktion is not null)
                {
                    // Only the "Jetzt ausführen" button triggers an execution; any other btn value
                    // only returns the cell content again.
                    if (btn == "Jetzt ausführen")
                    {
                        // An action that is already running is left unchanged, and the cell shows
                        // the warning-style "In Ausführung" button.
                        if (ereignisaktion.InExecution)
                        {
                            data = $"{ereignisaktion.NextExecution:dd.MM.yyyy HH:mm}<br class=\"NextExecHr\"/><a href=\"javascript: void(0)\" class=\"NextExec btn btn-sm btn-warning shadow mt-2\" data-id=\"{id}\">In Ausführung</a>";
                        }
                        else
                        {
                            // ForceExecution together with a NextExecution of now marks the action
                            // to run at once, and NextWarning moves with it as in Edit.
                            ereignisaktion.ForceExecution = true;
                            ereignisaktion.NextExecution = DateTime.Now;
                            ereignisaktion.NextWarning = ereignisaktion.NextExecution;
                            _context.Ereignisaktion.Update(ereignisaktion);
                            await _context.SaveChangesAsync();
                            data = $"{ereignisaktion.NextExecution:dd.MM.yyyy HH:mm}<br class=\"NextExecHr\"/><a href=\"javascript: void(0)\" class=\"NextExec btn btn-sm btn-success shadow mt-2\" data-id=\"{id}\">Wird ausgeführt</a>";
                        }
                    }
                    else if(ereignisaktion.InExecution)
                    {
                        data = $"{ereignisaktion.NextExecution:dd.MM.yyyy HH:mm}<br class=\"NextExecHr\"/><a href=\"javascript: void(0)\" class=\"NextExec btn btn-sm btn-warning shadow mt-2\" data-id=\"{id}\">In Ausführung</a>";
                    }
                    else
                    {
                        // data is still null here, and concatenating onto a null string yields
                        // only the appended text.
                        data += $"{ereignisaktion.NextExecution:dd.MM.yyyy HH:mm}<br class=\"NextExecHr\"/><a href=\"javascript: void(0)\" class=\"NextExec btn btn-sm btn-success shadow mt-2\" data-id=\"{id}\">Jetzt ausführen</a>";
                    }
                    return Ok(data);
                }
            }
            // A missing or unknown id returns 200 with no body.
            return Ok();
        }

        /// <summary>
        /// Position i of binaryDays maps to the i-th weekday starting with Montag, and characters
        /// other than '1' are skipped. Example: "1000011" gives "Montag, Samstag, Sonntag".
        /// </summary>
        public static string GetActiveDaysFromBinaryString(string binaryDays)
        {
            // Mapping of bit positions to German day names
            var dayNames = new[] { "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag", "Sonntag" };

            // Find all indices where '1' exists and map to German day names
            var activeDays = new List<string>();
            for (int i = 0; i < binaryDays.Length; i++)
            {
                if (binaryDays[i] == '1')
                {
                    activeDays.Add(dayNames[i]);
                }
            }

            // Join the active days with a comma
            return string.Join(", ", activeDays);
        }
    }
}
