/*
 * Holds the report, export and helper actions of the monitoring controller. ReportDownload gathers
 * one action's history for a date range into an EreignisBericht, with one sub-report per history
 * row, and Report.GetEreignisReport renders it as an HTML download. SingleReportDownload renders
 * one stored JSON result through Report.GetJsonReport. ExportBericht turns a posted report model
 * into a PDF through _pdfGenerator, and ExportEreignisse writes selected actions as
 * semicolon-separated CSV. ShowAlleEreignisse and ActualizeMandantList return HTML fragments
 * inside JSON, while getNextExecution and getActiveDaysAsBinaryString work on an action's weekday
 * schedule.
 */
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using TerminalManagementsystem;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Data;

namespace TerminalManagementsystem.Controllers;

public partial class MonitoringController : Controller
{
    /// <summary>
    /// ZeitVon and ZeitBis are read with DateTime.Parse under the current culture, so a value that
    /// cannot be parsed throws before any query runs.
    /// </summary>
    public async Task<IActionResult> ReportDownload(int id, string ZeitVon, string ZeitBis, string Mandant, string Ereignis)
    {
        DateTime DateFrom = DateTime.Parse(ZeitVon);
        // ZeitBis comes as a date (Monitoring/Index); the report takes that whole day in.
        DateTime DateUntil = DateTime.Parse(ZeitBis).AddDays(1);
        // The upper bound is exclusive. A ZeitBis of 1 March gives DateUntil 2 March 00:00, so
        // every entry from 1 March is included.
        List<Ereignishistorie> histories = await
            _context.Ereignishistorie
            .Where(h => h.EreignisaktionId == id && h.Timestamp >= DateFrom && h.Timestamp < DateUntil)
            .OrderByDescending(h =>h.EreignisaktionId)
            .Include(h => h.Ereignisaktion)
            .ToListAsync();
        EreignisBericht Bericht = new EreignisBericht();
        String result = "";
        // With no history in the range, the else branch puts a message in TempData and redirects
        // to Index instead of returning a file.
        if(histories.Count > 0)
        {
            // The event comes from the first history row's action. When it is not found, a
            // placeholder named "Nicht gefunden" still lets the title be built.
            var ereignis = await _context.Ereignis.FindAsync(histories[0].Ereignisaktion.EreignisId);
            if(ereignis == null)
            {
                ereignis = new();
                ereignis.Ereignisname = "Nicht gefunden";
            }
            var action = await _context.Ereignisaktion
                .Include(e => e.Mandant)
                .Include(e => e.Gruppe)
                .Where(e => e.EreignisaktionId == id)
                .FirstOrDefaultAsync();
            Bericht.Aktionsname = action != null ? action.Aktionsname : "Nicht gefunden";
            // Only the first parameter of the event is used, and its short description labels the
            // action's value.
            Ereignisparameter? parameter = await _context.Ereignisparameter
                .Where(e => e.EreignisId == ereignis.EreignisId)
                .FirstOrDefaultAsync();
            if (parameter != null)
            {
                Bericht.Parametername = parameter.KurzeBeschreibung;
                if (action != null && action.Parameterwert != null)
                {
                    // "true" and "false" are compared without regard to case and shown as "Aktiv"
                    // or "Inaktiv". Any other value is shown as stored.
                    if (action.Parameterwert.ToLower() == "true")
                    {
                        Bericht.Parameterwert = "Aktiv";
                    }
                    else if (action.Parameterwert.ToLower() == "false")
                    {
                        Bericht.Parameterwert = "Inaktiv";
                    }
                    else
                        Bericht.Parameterwert = action.Parameterwert;
                }
            }
            Bericht.Beschreibung = action.Ereignis.Beschreibung;
            Bericht.EreignisaktionId = id;
            // The title prints DateUntil, so a range ending on 1 March reads as ending on 2 March
            // at 00:00.
            Bericht.Titel = $"Ereignisbericht zum Ereignis \"{ereignis.Ereignisname}\" vom {DateFrom:dd.MM.yyyy HH:mm} bis {DateUntil.ToString("dd.MM.yyyy HH:mm")}";
            Bericht.Gruppenname = action.Gruppe.Gruppenname;
            Bericht.Mandant = action.Mandant.Mandantenname;
            Bericht.Ereignis = ereignis;
            Bericht.Benutzer = User.Identity.Name;
            Bericht.AktuelleZeit = DateTime.Now;
            Bericht.ZeitVon = DateFrom;
            Bericht.ZeitBis = DateUntil;
            Bericht.Mandant = action != null ? action.Mandant.Mandantenname : "Nicht gefunden";
            // Each history row becomes one sub-report, in the order of the loaded list.
            List<EreignisUnterbericht> subBericht = new List<EreignisUnterbericht>();
            foreach (var item in histories)
            {
                var result2 = "";
                JSONEventResult? JsonResult = null;
                // The status is reduced to OK or NOK. Any status other than exactly "OK" gives
                // NOK.
                if (item.Fehlerstatus == "OK")
                {
                    result2 = "OK";
                }
                else
                {
                    result2 = "NOK";
                }
                // When the stored JSON cannot be parsed, the raw text replaces OK/NOK as the row's
                // result, JsonResult stays null and Zeitpunkt falls back to the default DateTime.
                try
                {
                    JsonResult = JsonSerializer.Deserialize<JSONEventResult>(item.EreignisergebnisInJson);
                }
                catch (Exception ex)
                {
                    result2 = item.EreignisergebnisInJson;
                }
                subBericht.Add(new EreignisUnterbericht
                {
                    Result = result2,
                    JsonResult = JsonResult,
                    Zeitpunkt = JsonResult != null ? JsonResult.Event.EventTimeStamp : default,
                });
            }
            Bericht.Berichte = subBericht;
            // Report.GetEreignisReport turns the filled model into the HTML string that is sent
            // below.
            result = Report.GetEreignisReport(Bericht);
        }

        else
        {
            TempData["Message"] = "Es wurde keine Ereignisaktion für diesen Zeitraum gefunden.";
            return RedirectToAction(nameof(Index), new { KoEreignis = Ereignis, Herkunft = "Monitor" });
        }
        // The HTML is sent as UTF-8 bytes under a name built from the current date and time to the
        // minute. The last argument of File enables range processing.
        var output = Encoding.UTF8.GetBytes(result);
        var mime = "text/html";
        var filename = "ReportEreignis" + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + ".html";
        return File(output, mime, filename, true);
    }

    /// <summary>
    /// Reports a single history row of the action, the first one the query returns. The query sets
    /// no order.
    /// </summary>
    public async Task<IActionResult> SingleReportDownload(int id, string Mandant, string Ereignis)
    {
        var history = await _context.Ereignishistorie
            .Where(h => h.EreignisaktionId == id)
            .Include(h => h.Ereignisaktion)
            .FirstOrDefaultAsync();
        
        if (history != null)
        {
            JSONEventResult? JsonResult = JsonSerializer.Deserialize<JSONEventResult>(history.EreignisergebnisInJson);
            // The title takes the event name and timestamp from the stored JSON, not from the
            // database rows.
            string title = $"Ereignisbericht zum Ereignis \"{JsonResult.Event.EventName}\" vom {JsonResult.Event.EventTimeStamp:dd.MM.yyyy HH:mm}";
            string result = Report.GetJsonReport(JsonResult, title, User.Identity.Name);
            var output = Encoding.UTF8.GetBytes(result);
            var mime = "text/html";
            var filename = "ReportEreignis" + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + ".html";
            return File(output, mime, filename, true);
        }
        else
        {
            TempData["Message"] = "Es wurde keine Ereignisaktion gefunden.";
            // Without any history, the user goes back to Details with the tenant and event filters
            // and a message.
            return RedirectToAction(nameof(Details), new { Mandant = Mandant, Ereignis = Ereignis });
        }

    }

    /// <summary>
    /// Moves nextexecution forward to the first moment that lies on an active weekday inside the
    /// action's daily window. If the window start is not before its end, or the day string holds no
    /// '1', the time comes back unchanged.
    /// </summary>
    private DateTime getNextExecution(Ereignisaktion ereignis, DateTime nextexecution)
    {
        if (TimeSpan.Compare(ereignis.WindowOfDayStart, ereignis.WindowOfDayEnd) < 0)
        {
            // The result of GetActiveDaysFromBinaryString is tested for a '1' and then split on
            // commas. Only the German day names below are turned into weekdays.
            var dayOfWeekAsString = GetActiveDaysFromBinaryString(ereignis.DaysOfWeek);
            List<DayOfWeek> days = new List<DayOfWeek>();
            if (dayOfWeekAsString.Contains('1'))
            {
                foreach (var dayOfWeek in dayOfWeekAsString.Split(','))
                {
                    switch (dayOfWeek)
                    {
                        case "Montag": days.Add(DayOfWeek.Monday); break;
                        case "Dienstag": days.Add(DayOfWeek.Tuesday); break;
                        case "Mittwoch": days.Add(DayOfWeek.Wednesday); break;
                        case "Donnerstag": days.Add(DayOfWeek.Thursday); break;
                        case "Freitag": days.Add(DayOfWeek.Friday); break;
                        case "Samstag": days.Add(DayOfWeek.Saturday); break;
                        case "Sonntag": days.Add(DayOfWeek.Sunday); break;
                    }
                }

                // Example with a window of 08:00 to 17:00 and only Monday active: Sunday 20:00
                // moves to Monday 00:00, which lies before 08:00, so Monday 08:00 results. Monday
                // 10:00 is inside the window and stays as it is.
                while (true)
                {
                    if (days.Contains(nextexecution.DayOfWeek))
                    {
                        if (TimeSpan.Compare(nextexecution.TimeOfDay, ereignis.WindowOfDayStart) < 0)
                        {
                            nextexecution = nextexecution.Date + ereignis.WindowOfDayStart;
                            break;
                        }
                        else
                        {
                            if (TimeSpan.Compare(nextexecution.TimeOfDay, ereignis.WindowOfDayEnd) < 0)
                            {
                                break;
                            }
                            else
                            {
                                // At or past the window end, the search moves to midnight of the
                                // next day, where the checks start again.
                                nextexecution = nextexecution.Date.AddDays(1);
                            }
                        }
                    }
                    else
                    {
                        nextexecution = nextexecution.Date.AddDays(1);
                    }
                }
            }
        }
        return nextexecution;
    }

    /// <summary>
    /// Returns an HTML table with each event, its first parameter and its number of actions,
    /// wrapped in JSON as content. Without Konnektoren.Read, events of type "Konnektor" are left
    /// out. On an exception the JSON carries whatever was built so far, or null.
    /// </summary>
    public async Task<IActionResult> ShowAlleEreignisse()
    {
        string? content = null;
        try
        {
            // Parameters and actions are loaded in full and matched per event in memory. The
            // action count therefore covers actions of every tenant.
            List<Ereignisparameter> parameter = await _context.Ereignisparameter.ToListAsync();
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            List<Ereignis> ereignisse;
            if (!berechtigungen.Contains("Konnektoren.Read"))
            {
                ereignisse = await _context.Ereignis.Where(e => e.Typ != "Konnektor").OrderBy(e => e.Ereignisname).ToListAsync();
            }
            else
            {
                ereignisse = await _context.Ereignis.OrderBy(e => e.Ereignisname).ToListAsync();
            }
            List<Ereignisaktion> aktions = await _context.Ereignisaktion.ToListAsync();
            content += "<table class=\"table table-bordered text-center\">";
            content += "<thead class=\"table-header\">";
                content += "<tr>";
                    content += "<th class=\"text-start\">" + AttributeGetter.DisplayName<Ereignis>("Ereignisname") + "</th>";
                    content += "<th class=\"text-start\">" + AttributeGetter.DisplayName<Ereignisparameter>("KurzeBeschreibung") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<Ereignisparameter>("Parameterdefault") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<Ereignisparameter>("Parametertyp") + "</th>";
                    content += "<th class=\"text-start\">" + AttributeGetter.DisplayName<Ereignis>("Beschreibung") + "</th>";
                    content += "<th>Anzahl Aktionen</th>";
                content += "</tr>";
            content += "</thead>";
            content += "<tbody>";
            foreach (var ereignis in ereignisse)
            {
                content += "<tr>";
                    content += "<td class=\"text-start\">" + ereignis.Ereignisname + "</td>";
                    Ereignisparameter? p = parameter.Where(e => e.EreignisId == ereignis.EreignisId).FirstOrDefault();
                    if (p != null)
                    {
                        content += "<td class=\"text-start\">" + p.KurzeBeschreibung + "</td>";
                        // Only the exact lowercase defaults "true" and "false" become "Aktiv" and
                        // "Inaktiv". Here the check is case-sensitive, unlike in ReportDownload.
                        string default_ = p.Parameterdefault == "true" ? "Aktiv" : p.Parameterdefault == "false" ? "Inaktiv" : p.Parameterdefault;
                        content += "<td>" + default_ + "</td>";
                        content += "<td>" + p.Parametertyp + "</td>";
                    }
                    else
                    {
                        content += "<td class=\"text-start\">-</td>";
                        content += "<td>-</td>";
                        content += "<td>-</td>";
                    }
                    content += "<td class=\"text-start\">" + ereignis.Beschreibung + "</td>";
                    int countOfActions = aktions.Where(a => a.EreignisId == ereignis.EreignisId).Count();
                    content += $"<td>{countOfActions}</td>";
                content += "</tr>";
            }
            content += "</tbody>";
            content += "</table>";
        }
        catch (Exception ex)
        {
        }
        return new JsonResult(new { content = content });
    }

    /// <summary>
    /// Turns a report model posted as JSON into a PDF download. A missing model or an exception
    /// from the generator gives JSON with success false and a message instead.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> ExportBericht([FromBody] EreignisBericht model)
    {
        if (model == null)
        {
            string message = "Modell wurde nicht übergeben.";
            return Json(new { success = false, message = message });
        }
        try
        {
            // Generate the PDF document using the passed model
            byte[] pdfBytes = _pdfGenerator.GenerateReport(model);

            // Create a filename based on the action name and current date/time
            string filename = $"ExportEreignisaktionen_{model.Aktionsname}-{DateTime.Now:yyyy-MM-dd-HHmm}.pdf";

            // Return the generated PDF file as a download
            return File(pdfBytes, "application/pdf", filename);
        }
        catch (Exception ex)
        {
            string message = "Details: " + ex.Message;
            return Json(new { success = false, message = message });
        }
    }

    /// <summary>
    /// Encodes which German weekday names appear in the text as seven characters, Monday first.
    /// "Montag, Freitag" gives "1000100". The substring test accepts the names in any order and
    /// with any separator.
    /// </summary>
    public static string getActiveDaysAsBinaryString(string aktive_tage)
    {
        string[] weekdays = new string[] { "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag", "Sonntag" };
        string result = "";
        foreach (var weekday in weekdays)
        {
            if (aktive_tage.Contains(weekday))
            {
                result += "1";
            }
            else
            {
                result += "0";
            }
        }

        return result;
    }

    /// <summary>
    /// Rebuilds the tenant dropdown options from the tenant ids in the user's "mids" claim, which
    /// is read as a JSON array of integers. The entry equal to Mandant is marked selected, and a
    /// null Mandant gives a null selectlist.
    /// </summary>
    public async Task<JsonResult> ActualizeMandantList(string Mandant)
    {
        string content = null;
        if (Mandant != null)
        {

            var Midclaim = this.User.FindFirst("mids").Value;
            List<int> Mids = JsonSerializer.Deserialize<List<int>>(Midclaim);
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            ViewBag.Berechtigung = berechtigungen;
            List<string> Mandanten = await _context.Mandant.Where(m => Mids.Contains(m.MandantId)).Select(c => c.Mandantenname).Distinct().OrderBy(c => c).ToListAsync();

            content = "<option value=\"\">Alle Mandanten</option>";
            foreach (string item in Mandanten)
            {
                if (item == Mandant)
                {
                    content = content + "<option selected>" + item + "</option>";
                }
                else
                {
                    content = content + "<option>" + item + "</option>";
                }
            }
        }
        return Json(new { selectlist = content });
    }

    /// <summary>
    /// Exports the actions of the user's tenants whose names appear in CheckedItem. When none
    /// match, 204 No Content is returned.
    /// </summary>
    public async Task<IActionResult> ExportEreignisse(string[] CheckedItem)
    {
        List<Mandant> Mandanten = await GetMandants();
        List<Ereignisaktion> actions = await _context.Ereignisaktion
            .Include(e => e.Ereignis)
            .Include(e => e.Mandant)
            .Include(e => e.Gruppe)
            .Where(e => Mandanten.Contains(e.Mandant)
                && CheckedItem.Contains(e.Aktionsname))
            .OrderBy(e => e.Aktionsname)
            .ToListAsync();
        if (actions.Count > 0)
        {
            // This header fixes the column order, and the values in each row below must follow it.
            string actionAsCsv = "Aktionsname;Ereignis;Mandant;Gruppe;Parameter;Parameterwert;Ausführungsperiode in Minuten;Warnungsperiode in Minuten;E-Mail-Adressen;Startzeit;Endzeit;Aktive Tage;Letzte Ausführung;Nächste Ausführung;Letzte Warnungsmeldung;Letzte fehlerhafte Ausführung "
             + Environment.NewLine;
            foreach (var aktion in actions)
            {
                var email = "";
                if (aktion.Emails != null)
                {
                    // Line breaks in the e-mail list become commas, so each action stays on one
                    // CSV line.
                    email = aktion.Emails.Replace(Environment.NewLine, ",");
                }
                // Each action triggers its own query for the event's first parameter.
                Ereignisparameter ereignisparameter = _context.Ereignisparameter.FirstOrDefault(e => e.EreignisId == aktion.EreignisId);
                string daysOfWeek = GetActiveDaysFromBinaryString(aktion.DaysOfWeek);
                string parameterWert = aktion?.Parameterwert != null ? (aktion.Parameterwert == "true" ? "Aktiv" : (aktion.Parameterwert == "false" ? "Inaktiv" : aktion.Parameterwert)) : "";
                actionAsCsv += $"{aktion.Aktionsname};{aktion.Ereignis.Ereignisname};{aktion.Mandant.Mandantenname};{aktion.Gruppe?.Gruppenname};{ereignisparameter?.Parametername};"
                    +$"{parameterWert};{aktion.ExecutionPeriodInMin};{aktion.WarningPeriodInMin};{email};{aktion.WindowOfDayStart};{aktion.WindowOfDayEnd};{daysOfWeek};"
                    +$"{aktion.LastExecution};{aktion.NextExecution};{aktion.LastWarning};{aktion.LastExecutionErrorTime}{Environment.NewLine}";
            }
            // Removes the line break after the last row, so the file ends without an empty line.
            actionAsCsv = actionAsCsv.Substring(0, actionAsCsv.Length - Environment.NewLine.Length);
            var fileextension = "csv";
            // The UTF-8 preamble is put before the CSV bytes so readers can recognize the
            // encoding.
            var filestream = Encoding.UTF8.GetPreamble();
            var encodedCsv = Encoding.UTF8.GetBytes(actionAsCsv);
            var outputFile = filestream.Concat(encodedCsv).ToArray();
            string contentType = "text/" + fileextension;
            string fileName = $"ExportEreignisaktionen{System.DateTime.Now:yyyy-MM-dd-HHmm}.{fileextension}";
            return File(outputFile, contentType, fileName, true);
        }
        return NoContent();
    }
    /// <summary>
    /// Returns the ids of all tenants in the database without duplicates. No filtering by user
    /// takes place here.
    /// </summary>
    private async Task<List<int>> GrantedMandantIds()
    {
        List<int> x = await _context.Mandant
                .Select(a => a.MandantId)
                .Distinct()
                .ToListAsync();
        return x;
    }
    /// <summary>
    /// Loads the function rights granted to the user through MasterData.getGrantedFunctionList.
    /// Callers test the list for entries such as "Konnektoren.Read".
    /// </summary>
    private async Task<List<string>> getBerechtigungen(string? user)
    {
        var masterdata = new MasterData(_context);
        List<string> myGroupRight = await masterdata.getGrantedFunctionList(user);
        return myGroupRight;
    }
}
