/*
 * Checks an uploaded semicolon-separated import of event actions and builds an HTML preview table
 * from it, returning both the result and the preview as JSON. The upload is read whole and split
 * into lines, and each data line is checked field by field. A new action name must not already
 * exist, and events of type Konnektor need a license and the Konnektoren.Read permission. A named
 * group must exist, and a terminal or connector group must have members. Single-field lines are
 * shown as deletions. The first failed check stops the scan, and an exception thrown while reading
 * or checking becomes the message of its innermost cause.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TerminalManagementsystem.Models;
namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController : Controller
    {
        /// <summary>
        /// Answers with JSON holding errormessage, which is null when no check failed, and
        /// fcontent, the preview HTML, which stays null if no data line was reached.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> CheckFile(IFormFile file)
        {
            // Holds the one message sent back to the client; every failure below breaks out of the
            // loop right after setting it, so a later line cannot overwrite it.
            string? errorcount = null;
            // Accumulates the preview HTML; it is created by the first counted data line and
            // appended to by each line after it.
            string? ddd = null;
            string data = "";
            // A missing upload and an empty upload get the same message.
            if (file == null || file.Length == 0)
            {
                errorcount = "Bitte wählen Sie eine Importdatei aus.";
            }
            else if (!file.ContentType.Contains("excel") && !file.ContentType.Contains("text/csv"))
            {
                // Reached when the content type declared by the client contains neither "excel"
                // (as in application/vnd.ms-excel) nor "text/csv"; the file's bytes are not
                // inspected for this check.
                errorcount = "Die Datei ist kein CSV-Typ.";
            }
            else
            {
                try
                {
                    // The reader decodes as UTF-8 unless a byte order mark names another encoding.
                    using (var reader = new StreamReader(file.OpenReadStream()))
                    {
                        // The whole file is held in memory as one string before it is split into
                        // lines.
                        data = await reader.ReadToEndAsync();
                    }

                    // Datenzeilen holen
                    int zeile = 0;
                    // Lines are split at "\n", so the lines of an uploaded file with "\r\n"
                    // endings keep a trailing "\r". The length and trim checks below,
                    // and the cleanup of the last field, absorb that leftover.
                    var zeilen = data.Split("\n");
                    // Each pass handles one line, and a break anywhere below ends the whole check
                    // at the first bad line.
                    foreach (var tmpzeile in zeilen)
                    {
                        // Skips empty pieces and the lone "\r" that a blank line leaves in a file
                        // with CRLF endings.
                        if (tmpzeile.Length > 1)
                        {
                            // Any line containing the column header text is skipped and not
                            // counted, wherever it appears in the file.
                            if (!tmpzeile.Contains("Aktionsname;Ereignis"))
                            {
                                // Fields are split at every ";" with no quoting, so a semicolon
                                // inside a value adds an extra field.
                                string[] field = tmpzeile.Split(";");

                                // zeile counts only data lines, starting at 1; header and short
                                // lines don't advance it, so the number in error messages can
                                // differ from the line's position in the file.
                                zeile += 1;
                                // Seven or more fields make a full action row, and fields 7 to 11
                                // are optional. For example "A1;E1;M;G;P;5;60" has 7 fields, so
                                // Warnungsperiode and Aktive Tage show "Kein Inhalt", E-Mail shows
                                // "-", and the times show 00:00:00 and 23:59:59.
                                if (field.Count() > 6)
                                { 
                                    // The table header is written by whichever branch handles the
                                    // first counted line, and that branch also resets ddd.
                                    if (zeile == 1)
                                    {
                                        // Tabellenkopf
                                        ddd = "<div class=\"table-responsive-xl\"><table class=\"table table-bordered align-middle\">";
                                        ddd += "<thead class=\"table-header\"><tr>";
                                        ddd += "<th class=\"text-center\">Aktionsname</th>";
                                        ddd += "<th class=\"text-center\">Ereignis</th>";
                                        ddd += "<th class=\"text-center\">Mandant</th>";
                                        ddd += "<th class=\"text-center\">Gruppe</th>";
                                        ddd += "<th class=\"text-center\">Parameter</th>";
                                        ddd += "<th class=\"text-center\">Parameterwert</th>";
                                        ddd += "<th class=\"text-center\">Ausführungsperiode</th>";
                                        ddd += "<th class=\"text-center\">Warnungsperiode</th>";
                                        ddd += "<th class=\"text-center\">E-Mail-Adressen</th>";
                                        ddd += "<th class=\"text-center\">Startzeit</th>";
                                        ddd += "<th class=\"text-center\">Endzeit</th>";
                                        ddd += "<th class=\"text-center\">Aktive Tage</th>";
                                        ddd += "</tr></thead>";
                                        ddd += "<tbody>";
                                    }
                                    ddd += "<tr class=\" NotSorted\">";

                                    // Aktionsname
                                    if (field[0].Trim().Length > 0)
                                    {
                                        // Only a non-empty name is looked up, matched exactly on
                                        // the trimmed value; how case is compared is left to the
                                        // database.
                                        var t_Ereignisaktion = await _context.Ereignisaktion.FirstOrDefaultAsync(e => e.Aktionsname == field[0].Trim());
                                        if (t_Ereignisaktion != null)
                                        {
                                            // An existing name aborts the check, and the row and
                                            // table tags opened so far stay unclosed in ddd.
                                            errorcount = "Fehler in Zeile " + zeile + ": Ereignisaktion " + t_Ereignisaktion.Aktionsname + " existiert bereits!";
                                            break;
                                        }
                                        else
                                        {
                                            ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(field[0].Trim()) + "</td>";
                                        }
                                    }
                                    else
                                    {
                                        // An empty action name is not an error here; it is only
                                        // marked in red.
                                        ddd += "<td class=\"text-center text-danger\">Kein Inhalt</td>";
                                    }
                                    // Ereignis
                                    Ereignis? t_Ereignis = await _context.Ereignis.FirstOrDefaultAsync(e => e.Ereignisname == field[1].Trim());
                                    // The event lookup also runs for an empty name. An unknown or
                                    // empty event is not an error either and is only flagged in
                                    // red with "(!)".
                                    if (t_Ereignis != null)
                                    {
                                        #region Lizenz prüfen
                                        // Only events whose Typ is "Konnektor" need the license
                                        // and permission checks.
                                        if (t_Ereignis.Typ == "Konnektor")
                                        {
                                            var (availableLicenses, openLicenses) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");
                                            // The import is refused only when both the available
                                            // and the open license counts are zero; if either is
                                            // non-zero the check goes on.
                                            if (availableLicenses == 0 && openLicenses == 0)
                                            {
                                                errorcount = "Fehler in Zeile " + zeile + ": Sie haben keine Lizenz für den Import von TMS.Konnektor-Funktionen!";
                                                break;
                                            }
                                            else
                                            {
                                                // Permissions are loaded for the current user name
                                                // again for each Konnektor row.
                                                var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
                                                // A missing Konnektoren.Read permission stops the
                                                // import even when licenses are available.
                                                if (!berechtigungen.Contains("Konnektoren.Read"))
                                                {
                                                    errorcount = "Fehler in Zeile " + zeile + ": Sie haben keine Berechtigung für den Import von TMS.Konnektor-Funktionen!";
                                                    break;
                                                }
                                            }
                                        }
                                        #endregion
                                        // The cell shows the event name as stored in the database
                                        // rather than the raw field.
                                        ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(t_Ereignis.Ereignisname) + "</td>";
                                    }
                                    else
                                    {
                                        ddd += "<td class=\"text-center text-danger\">" + (field[1].Trim().Length > 0 ? WebUtility.HtmlEncode(field[1].Trim()) : "Kein Inhalt") + " (!)</td>";
                                    }
                                    //Mandant
                                    if (field[2].Trim().Length > 0)
                                    {
                                        // Mandant is shown as given and is not looked up in the
                                        // database.
                                        ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(field[2].Trim()) + "</td>";
                                    }
                                    else
                                    {
                                        ddd += "<td class=\"text-center text-danger\">Kein Inhalt</td>";
                                    }
                                    //Gruppe
                                    if (field[3].Trim().Length > 0)
                                    {
                                        // A named group must exist, while an empty group field is
                                        // allowed and shows "-".
                                        var gruppe = await _context.Gruppe.FirstOrDefaultAsync(e => e.Gruppenname == field[3].Trim());
                                        if (gruppe == null)
                                        {
                                            errorcount = "Fehler in Zeile " + zeile + ": Gruppe existiert nicht!";
                                            break;
                                        }
                                        else
                                        {
                                            // Terminal and connector groups must contain at least
                                            // one member; groups of any other type pass without a
                                            // member check.
                                            if (gruppe.Gruppentyp == "Kartenterminal")
                                            {
                                                var t_KartenterminalGruppe = await _context.KartenterminalGruppe.Include(kg => kg.Gruppe).Where(e => e.GruppeId == gruppe.GruppeId).ToListAsync();
                                                if (t_KartenterminalGruppe.Count() == 0)
                                                {
                                                    errorcount = "Fehler in Zeile " + zeile + ": Gruppe ist leer und enthält keine Kartenterminals!";
                                                    break;
                                                }
                                            }
                                            else if (gruppe.Gruppentyp == "Konnektor")
                                            {
                                                var t_KonnektorGruppe = await _context.KonnektorGruppe.Include(kg => kg.Gruppe).Where(e => e.GruppeId == gruppe.GruppeId).ToListAsync();
                                                if (t_KonnektorGruppe.Count() == 0)
                                                {
                                                    errorcount = "Fehler in Zeile " + zeile + ": Gruppe ist leer und enthält keine Konnektoren!";
                                                    break;
                                                }
                                            }
                                        }
                                        // gruppe cannot be null here, because the null case broke
                                        // out of the loop above.
                                        ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(gruppe!.Gruppenname) + "</td>";
                                    }
                                    else
                                    {
                                        ddd += "<td class=\"text-center\">-</td>";
                                    }
                                    //Parameter
                                    if (field[4].Trim().Length > 0)
                                    {
                                        ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(field[4].Trim()) + "</td>";
                                    }
                                    else
                                    {
                                        ddd += "<td class=\"text-center\">-</td>";
                                    }
                                    //Parameterwert
                                    if (field[5].Trim().Length > 0)
                                    {
                                        ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(field[5].Trim()) + "</td>";
                                    }
                                    else
                                    {
                                        // An empty Parameterwert shows "-" like an empty
                                        // Parameter, but in red.
                                        ddd += "<td class=\"text-center text-danger\">-</td>";
                                    }
                                    // Ausführungsperiode
                                    if (field[6].Trim().Length > 0)
                                    {
                                        ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(field[6].Trim()) + "</td>";
                                    }
                                    else
                                    {
                                        // An empty Ausführungsperiode is flagged in red but does
                                        // not stop the check.
                                        ddd += "<td class=\"text-center text-danger\">Kein Inhalt</td>";
                                    }
                                    // Warnungsperiode
                                    if (field.Count() > 7 && field[7].Trim().Length > 0)
                                    {
                                        // A row with only 7 fields has no Warnungsperiode, and the
                                        // count guard avoids an index error.
                                        ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(field[7].Trim()) + "</td>";
                                    }
                                    else
                                    {
                                        ddd += "<td class=\"text-center text-danger\">Kein Inhalt</td>";
                                    }

                                    //EmailAdressen
                                    if (field.Count() > 8 && field[8].Trim().Length > 0)
                                    {
                                        if (field[8] != "")
                                        {
                                            string ip = WebUtility.HtmlEncode(field[8]).Replace(",", "<br>");
                                            ddd += "<td class=\"text-center\">" + ip + "</td>";
                                        }
                                        else
                                        {
                                            ddd += "<td class=\"text-center\">-</td>";
                                        }
                                    }
                                    else
                                    {
                                        // Missing addresses show "-". The times that follow fall
                                        // back to 00:00:00 and 23:59:59, the whole day, when they
                                        // are absent or blank.
                                        ddd += "<td class=\"text-center\">-</td>";
                                    }
                                    //Startzeit
                                    ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode((field.Count() > 9) ? (field[9].Trim().Length > 0 ? field[9].Trim() : "00:00:00") : "00:00:00") + "</td>";
                                    //Endzeit
                                    ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode((field.Count() > 10) ? (field[10].Trim().Length > 0 ? field[10].Trim() : "23:59:59") : "23:59:59") + "</td>";
                                    // Aktive Tage
                                    if (field.Count() > 11 && field[11].Trim().Length > 0)
                                    {
                                        // As the usual last field, Aktive Tage can carry the
                                        // trailing "\r"; line breaks and all spaces are stripped,
                                        // so "Mo, Di" shows as "Mo,Di".
                                        string aktivitage = field[11].Trim().Replace("\r", "").Replace("\n", "").Replace(" ", "");
                                        ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(aktivitage) + "</td>";
                                    }
                                    else
                                    {
                                        ddd += "<td class=\"text-center text-danger\">Kein Inhalt</td>";
                                    }

                                    ddd += "</tr>";
                                    // The table is closed only when the running count of data
                                    // lines equals the number of pieces from the split, which also
                                    // counts the header line and blank pieces.
                                    if (zeile == zeilen.Count())
                                    {
                                        // Tabellenende
                                        ddd += "</tbody>";
                                        ddd += "</table></div>";
                                    }
                                }
                                else if (field.Count() == 1)
                                {
                                    // A one-field line is a deletion entry; if it is the first
                                    // counted line, it opens the table with its own header markup.
                                    if (zeile == 1)
                                    {
                                        ddd = "<div class=\"table-responsive\"><table class=\"table table-bordered align-middle\">";
                                        ddd += "<thead class=\"table-header\"><tr class=\" NotSorted\">";
                                        ddd += "<th class=\"text-center\">Aktionsname</th>";
                                        ddd += "<th class=\"text-center\">Ereignis</th>";
                                        ddd += "<th class=\"text-center\">Mandant</th>";
                                        ddd += "<th class=\"text-center\">Gruppe</th>";
                                        ddd += "<th class=\"text-center\">Parameter</th>";
                                        ddd += "<th class=\"text-center\">Parameterwert</th>";
                                        ddd += "<th class=\"text-center\">Ausführungsperiode</th>";
                                        ddd += "<th class=\"text-center\">Warnungsperiode</th>";
                                        ddd += "<th class=\"text-center\">E-Mail-Adressen</th>";
                                        ddd += "<th class=\"text-center\">Startzeit</th>";
                                        ddd += "<th class=\"text-center\">Endzeit</th>";
                                        ddd += "<th class=\"text-center\">Aktive Tage</th>";
                                        ddd += "</tr></thead>";
                                        ddd += "<tbody>";
                                    }
                                    ddd += "<tr class=\" NotSorted\">";
                                    ddd += "<td class=\"text-center\">" + WebUtility.HtmlEncode(field[0].Trim()) + "</td>";
                                    // The name is shown in one cell next to a spanning cell that
                                    // marks the action for deletion; the name is not checked
                                    // against the database.
                                    ddd += "<td colspan=\"21\" class=\"text-center text-danger\">Wird gelöscht</td>";
                                    ddd += "</tr>";
                                    if (zeile == zeilen.Count())
                                    {
                                        // Tabellenende
                                        ddd += "</tbody>";
                                        ddd += "</table></div>";
                                    }
                                }
                                else
                                {
                                    // Lines with two to six fields fit neither form and stop the
                                    // check.
                                    errorcount = "Fehler in Zeile " + zeile + ": Nicht genug oder überschüssige Felder.";
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // GetBaseException returns the innermost exception, so the message shown is
                    // that of the root cause, such as a database error, rather than its wrapper.
                    errorcount = e.GetBaseException().Message;
                }
            }
            // After an error, fcontent can still hold the partial HTML built before the failing
            // line.
            return Json(new { errormessage = errorcount, fcontent = ddd });
        }
    }
}
