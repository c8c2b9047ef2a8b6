/*
 * Imports actions from CSV-like text for testing: rows are separated by '|' and fields by ';'.
 * Each row with six or more fields updates or creates an Ereignisaktion, resolving its Ereignis,
 * Mandant and Gruppe by name, and a two-field row marked "gelöscht" deletes one. Every row is
 * saved with its own SaveChangesAsync call, so rows handled before an error stay stored. A summary
 * goes to TempData and any error text is returned as JSON.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Models;
using Microsoft.AspNetCore.Authorization;

namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController: Controller
    {
        //Nur fürs Testen benutzt
        [HttpPost]
        public async Task<JsonResult> getDataNew(string Data)
        {
            // Stays null when every row succeeds, so the client receives errormessage = null as
            // the success signal.
            string errorMessage = null;
            // Counts every row, including empty ones. It is reported in error texts and the
            // summary.
            int number = 0;
            int numberAktionOveride = 0;
            int numberAktionNew = 0;
            int numberAktionDeleted = 0;
            try
            {
                // A trailing '|' produces an empty last row. That row has one field, so it reaches
                // the final else branch and sets an error message.
                string[] lines = Data.Split('|'); // Jede Zeile der CSV-Datei

                foreach (string line in lines)
                {
                    number++;
                    string[] fields = line.Split(';');
                    // Although six fields pass this check, the branches below read indices up to
                    // 11. A row with fewer than 12 fields throws IndexOutOfRangeException, which
                    // the catch block reports with the current row number.
                    if (fields.Count() >= 6)
                    {
                        string actionname = fields[0].Trim();
                        // Matching is by exact name after trimming, so the action name decides
                        // between update and create.
                        var existingAction = await _context.Ereignisaktion.FirstOrDefaultAsync(e => e.Aktionsname == actionname);

                        if (existingAction != null)
                        {
                            var ereignis = await _context.Ereignis.FirstOrDefaultAsync(e => e.Ereignisname == fields[1].Trim());
                            var mandant = await _context.Mandant.FirstOrDefaultAsync(m => m.Mandantenname == fields[2].Trim());
                            var gruppe = await _context.Gruppe.FirstOrDefaultAsync(m => m.Gruppenname == fields[3].Trim());
                            // All three references must resolve. Otherwise the row is rejected and
                            // no field of the existing action is changed.
                            if (ereignis != null && mandant != null && gruppe != null)
                            {
                                //Ereignisaktion vorhanden, update
                                numberAktionOveride++;
                                existingAction.EreignisId = ereignis.EreignisId;
                                existingAction.MandantId = mandant.MandantId;
                                existingAction.GruppeId = gruppe.GruppeId;
                                // int.Parse and TimeSpan.Parse throw on malformed text, which ends
                                // the import through the catch block.
                                existingAction.ExecutionPeriodInMin = int.Parse(fields[6]);
                                existingAction.WarningPeriodInMin = int.Parse(fields[7]);
                                // "-" means no e-mails. A value such as "x<br>y" is stored as two
                                // lines, with "<br>" replaced by Environment.NewLine. The "-" test
                                // uses the untrimmed field, so " -" would be stored as text.
                                existingAction.Emails = (fields.Count() > 9 && fields[8]!="-") ? fields[8].Trim().Replace("<br>",Environment.NewLine) : null;
                                existingAction.WindowOfDayStart = TimeSpan.Parse(fields[9]);
                                existingAction.WindowOfDayEnd = TimeSpan.Parse(fields[10]);
                                existingAction.DaysOfWeek = getActiveDaysAsBinaryString(fields[11]);
                                // The candidate time is now plus the period, for example 10:00
                                // plus 60 minutes gives 11:00. getNextExecution then derives the
                                // stored NextExecution from it, and NextWarning is set to the same
                                // value.
                                var secondsWillExec = DateTime.Now;
                                var nextExec = secondsWillExec.AddMinutes(existingAction.ExecutionPeriodInMin);
                                existingAction.NextExecution = getNextExecution(existingAction,nextExec);
                                existingAction.NextWarning = existingAction.NextExecution;
                                // Updated actions are always left inactive, as are newly created
                                // ones.
                                existingAction.Aktiv = false;
                                _context.Ereignisaktion.Update(existingAction);
                                // Saved immediately, so this row persists even if a later row
                                // fails.
                                await _context.SaveChangesAsync();
                            }
                            else
                            {
                                //Fehler
                                errorMessage = $"Fehler in Zeile {number}: Ereignis {fields[1].Trim()} oder Mandant {fields[2].Trim()} existiert nicht.";
                                // Stops processing the remaining rows. The summary below is still
                                // written with the counts reached so far.
                                break;
                            }
                        }
                        else
                        {
                            var ereignis = await _context.Ereignis.FirstOrDefaultAsync(e => e.Ereignisname == fields[1].Trim());
                            var mandant = await _context.Mandant.FirstOrDefaultAsync(m => m.Mandantenname == fields[2].Trim());
                            var gruppe = await _context.Gruppe.FirstOrDefaultAsync(m => m.Gruppenname == fields[3].Trim());
                            if (ereignis != null && mandant != null && gruppe != null)
                            {
                                //Ereignisaktion nicht vorhanden, erstellen
                                numberAktionNew++;
                                var ereignisaktion = new Ereignisaktion
                                {
                                    EreignisId = ereignis.EreignisId,
                                    Aktionsname = actionname,
                                    MandantId = mandant.MandantId,
                                    GruppeId = gruppe.GruppeId,
                                    ExecutionPeriodInMin = int.Parse(fields[6]),
                                    WarningPeriodInMin = int.Parse(fields[7]),
                                    NextExecution = DateTime.Now,
                                    WindowOfDayStart = TimeSpan.Parse(fields[9]),
                                    WindowOfDayEnd = TimeSpan.Parse(fields[10]),
                                    Aktiv = false
                                };
                                ereignisaktion.Emails = (fields.Count() > 9 && fields[8] != "-") ? fields[8].Trim().Replace("<br>", Environment.NewLine) : null;
                                ereignisaktion.DaysOfWeek = getActiveDaysAsBinaryString(fields[11]);

                                var secondsWillExec = DateTime.Now;
                                var nextExec = secondsWillExec.AddMinutes(ereignisaktion.ExecutionPeriodInMin);
                                ereignisaktion.NextExecution = getNextExecution(ereignisaktion,nextExec);
                                ereignisaktion.NextWarning = ereignisaktion.NextExecution;

                                // The action is saved before parameter handling, so it exists even
                                // if no parameter matches.
                                _context.Ereignisaktion.Add(ereignisaktion);
                                await _context.SaveChangesAsync();

                                // Parameter columns 4 and 5 are handled only for newly created
                                // actions. Updates ignore them, and "-" in either column skips
                                // this step.
                                if (ereignis != null && fields[4].Trim() != "-" && fields[5].Trim() != "-")
                                {
                                    // The name is used untrimmed, unlike the lookups above, so
                                    // surrounding spaces prevent a match.
                                    string? ereignisparameterName = fields[4].ToString();

                                    //Ereignisparameter holen und ggf. ereignisId updaten, Parameterwert hinzufügen
                                    if (ereignisparameterName==null)
                                    {
                                        continue;
                                    }
                                    var ereignisparameter = await _context.Ereignisparameter.FirstOrDefaultAsync(m => m.Parametername == ereignisparameterName);
                                    if (ereignisparameter != null)
                                    {
                                        // Maps the display words "Aktiv" and "Inaktiv" to "true"
                                        // and "false". Any other value, including an untrimmed "
                                        // Aktiv", is stored as given.
                                        string? ereignisparameterWert = fields[5].ToString() switch
                                        {
                                            "Aktiv" => "true",
                                            "Inaktiv" => "false",
                                            _ => fields[5].ToString()
                                        };
                                        ereignisaktion.Parameterwert = ereignisparameterWert;

                                        //EreignisId aktualisieren
                                        ereignisparameter.EreignisId = ereignis.EreignisId;
                                        // Links the shared parameter to this row's Ereignis. A
                                        // later row that uses the same parameter name would
                                        // overwrite this link.
                                        _context.Ereignisparameter.Update(ereignisparameter);
                                        _context.Ereignisaktion.Update(ereignisaktion);
                                        await _context.SaveChangesAsync();
                                    }
                                }
                            }
                            else
                            {
                                //Fehler
                                errorMessage = $"Fehler in Zeile {number}: Ereignis {fields[1].Trim()} oder Mandant {fields[2].Trim()} existiert nicht.";
                                break;
                            }
                        }
                    }
                    else if (fields.Count() == 2)
                    {
                        // Only a second field containing "gelöscht" triggers deletion. An unknown
                        // action name is silently ignored and not counted.
                        if (fields[1].Contains("gelöscht"))
                        {
                            string actionname = fields[0].Trim();
                            var deletedAction = await _context.Ereignisaktion.FirstOrDefaultAsync(e => e.Aktionsname == actionname);
                            if (deletedAction != null)
                            {
                                numberAktionDeleted++;
                                _context.Ereignisaktion.Remove(deletedAction);
                                await _context.SaveChangesAsync();
                            }
                        }
                    }
                    else
                    {
                        // Unlike the lookup errors, this does not break the loop. Later rows are
                        // still processed, and a later error replaces this message.
                        errorMessage = $"Fehler in Zeile {number}: Nicht genug oder überschüssige Felder.";
                    }
                }

                // This summary is not written when an exception ends the import.
                TempData["Message"] = $"{number} Zeilen wurden bearbeitet, {numberAktionOveride} Ereignisaktionen wurden überschrieben, {numberAktionNew} erstellt, {numberAktionDeleted} gelöscht.";
            }
            catch (Exception ex)
            {
                // Reports the innermost exception message. Changes saved for earlier rows are not
                // rolled back.
                errorMessage = $"Exception Zeile {number}: {ex.GetBaseException().Message}";
            }

            // The client gets only the error text. The counts are available through TempData on
            // the next request.
            return Json(new { errormessage = errorMessage });
        }

    }
}
