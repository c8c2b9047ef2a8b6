/*
 * Serves the monitoring dialogs for event actions (Ereignisaktion). Create and Update validate
 * posted form data and save it, and both answer with a JSON object that holds a success message or
 * an errorMessage. Edit returns the HTML of the edit form as a JSON string. Create and Update run
 * the same checks in the same order: each e-mail line, then whether the next execution lies in the
 * past, then the connector password for the ChangeKonnektorPassword event, then whether the action
 * name is already taken. The first check that fails ends the request without saving anything. Edit
 * fills the form from the stored action, its event, client and group, and calls helpers of the
 * same controller class to choose which events and groups are offered.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using LizenzServer.Data;
using System;
using System.Net;
using Microsoft.IdentityModel.Tokens;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController : Controller
    {
        /// <summary>
        /// Only the listed properties are bound from the form. EreignisaktionId is not among them,
        /// unlike in Update, so the posted action always goes in as a new row. The parameter id and
        /// value arrive as separate form values, because they are stored differently from the bound
        /// properties.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> Create([Bind("EreignisId, MandantId, GruppeId, Aktionsname,ExecutionPeriodInMin,WarningPeriodInMin,NextExecution,WindowOfDayStart,WindowOfDayEnd,Emails,DaysOfWeek,Aktiv")] Ereignisaktion ereignisaktion, string? parameterId, string? parameterWert)
        {
            // message is set only when the save succeeds. errorMessage holds every failure, and
            // also the past-date notice. Both are always returned together, so the client can tell
            // the outcome by which one is non-null.
            string wrongMail = null, errorMessage = null, message = null;

            try
            {
                // A null Emails field skips the address check entirely, so an action with no
                // recipients is accepted.
                if (ereignisaktion.Emails != null)
                {
                    // Emails holds one address per line. The lines are checked in order, and the
                    // loop stops at the first address IsEmail rejects, so only that one is
                    // reported.
                    string[] mails = ereignisaktion.Emails.Split("\n");

                    for (int i = 0; i < mails.Length; i++)
                    {
                        if (!IsEmail(mails[i]))
                        {
                            wrongMail = mails[i];
                            break;
                        }
                    }
                }

                if (wrongMail == null)
                {
                    // One minute of grace lets a time just picked in the form pass even though the
                    // clock has moved on. Example: at 10:00:30 a NextExecution of 09:59:45 gives
                    // 10:00:45, which is not earlier than now, so it is accepted. At 10:01:00 the
                    // same value is rejected. A rejected date only sets the notice, and nothing is
                    // saved.
                    if (ereignisaktion.NextExecution.AddMinutes(1) < DateTime.Now)
                    {
                        // Warnung, falls das ausgewählte Datum in der Vergangenheit liegt
                        errorMessage = "Hinweis: Das Ausführungsdatum liegt in der Vergangenheit.";
                    }
                    else
                    {
                        // The event is loaded only to read its name, which decides whether the
                        // password rule applies.
                        var ereignis = await _context.Ereignis
                            .Where(e => e.EreignisId == ereignisaktion.EreignisId)
                            .FirstOrDefaultAsync();

                        if (ereignis.Ereignisname == "ChangeKonnektorPassword")
                        {
                            string passwordError = null;
                            // The returned flag is not read. Whether the password is rejected
                            // depends only on the out message being non-empty.
                            var isValid = KonnektorPasswordValidator.Validate(parameterWert, out passwordError);

                            if (!string.IsNullOrEmpty(passwordError))
                            {
                                errorMessage = passwordError;
                            }
                        }

                        // Fehlermeldung aus Passwortvalidierung
                        if (!string.IsNullOrEmpty(errorMessage))
                            return Json(new { message, errorMessage });

                        // The name must be unique across all actions, so any existing action with
                        // the same Aktionsname blocks creation.
                        Ereignisaktion ereignisaktion1 = await _context.Ereignisaktion.Where(e => e.Aktionsname == ereignisaktion.Aktionsname).FirstOrDefaultAsync();

                        if (ereignisaktion1 == null)
                        {
                            // The parameter is saved only when both id and value are posted. A
                            // non-numeric id makes int.Parse throw, and the catch below turns that
                            // into the error response.
                            if (parameterId != null && parameterWert != null)
                            {
                                int? parameterIdInt = int.Parse(parameterId);
                                Ereignisparameter ereignisparameter = await _context.Ereignisparameter.FirstOrDefaultAsync(e => e.EreignisparameterId == parameterIdInt);

                                if (ereignisparameter != null)
                                {
                                    // The value is stored on the action itself. The
                                    // Ereignisparameter row is only looked up to confirm the id
                                    // exists, and is then marked for update.
                                    ereignisaktion.Parameterwert = parameterWert;
                                    _context.Ereignisparameter.Update(ereignisparameter);

                                }
                            }
                            _context.Ereignisaktion.Add(ereignisaktion);
                            // One synchronous SaveChanges writes the new action together with the
                            // marked parameter row.
                            _context.SaveChanges();
                            message = "Die Ereignisaktion " + ereignisaktion.Aktionsname + " wurde erfolgreich erstellt.";


                        }
                        else
                        {
                            errorMessage = "Aktionsname " + ereignisaktion1.Aktionsname + " ist bereits vergeben!";
                        }
                    }
                }
                else
                {
                    errorMessage = "Die E-Mail-Adresse " + $"\"{wrongMail}\"" + " ist ungültig!";
                }

            }
            catch (Exception e)
            {
                // Any exception, whether from parsing, the database or a null reference, becomes
                // an errorMessage that includes the exception text. message stays null in that
                // case.
                errorMessage = "Fehler bei der Erstellung der Ereignisaktion: " + e.Message;
            }

            return Json(new { message, errorMessage });
        }

        /// <summary>
        /// Differs from Create in five ways: EreignisaktionId is bound, the Monitoring.Change
        /// permission is required, the event may be null, the name check skips the action's own
        /// row, and the action is attached with Update instead of Add.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> Update([Bind("EreignisaktionId, EreignisId, MandantId, GruppeId, Aktionsname,ExecutionPeriodInMin,WarningPeriodInMin,NextExecution,WindowOfDayStart,WindowOfDayEnd,Emails,DaysOfWeek,Aktiv")] Ereignisaktion ereignisaktion, string? parameterId, string? parameterWert)
        {
            string wrongMail = null, errorMessage = null, message = null;
            // The permission list is loaded before any validation runs. A user without
            // Monitoring.Change gets an error without any of the posted data being checked.
            List<String> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Monitoring.Change"))
            {
                return Json(new { message, errorMessage = "Keine Berechtigung zum Ändern von Ereignisaktionen." });
            }

            try
            {
                if (ereignisaktion.Emails != null)
                {
                    string[] mails = ereignisaktion.Emails.Split("\n");

                    for (int i = 0; i < mails.Length; i++)
                    {
                        if (!IsEmail(mails[i]))
                        {
                            wrongMail = mails[i];
                            break;
                        }
                    }
                }

                if (wrongMail == null)
                {
                    if (ereignisaktion.NextExecution.AddMinutes(1) < DateTime.Now)
                    {
                        // Warnung, falls das ausgewählte Datum in der Vergangenheit liegt
                        errorMessage = "Hinweis: Das Ausführungsdatum liegt in der Vergangenheit.";
                    }
                    else
                    {
                        var ereignis = await _context.Ereignis
                            .Where(e => e.EreignisId == ereignisaktion.EreignisId)
                            .FirstOrDefaultAsync();

                        // A missing event skips the password rule here, where Create would read
                        // Ereignisname from a null event.
                        if (ereignis != null && ereignis.Ereignisname == "ChangeKonnektorPassword")
                        {
                            string passwordError = null;
                            var isValid = KonnektorPasswordValidator.Validate(parameterWert, out passwordError);

                            if (!string.IsNullOrEmpty(passwordError))
                            {
                                errorMessage = passwordError;
                            }
                        }

                        // Fehlermeldung aus Passwortvalidierung
                        if (!string.IsNullOrEmpty(errorMessage))
                            return Json(new { message, errorMessage });

                        // Excluding the action's own id lets a save that keeps the same name pass.
                        // Example: action 5 named "Ping" saved again as "Ping" finds no other row
                        // and passes. Renaming it to the name of action 7 finds row 7 and fails.
                        Ereignisaktion ereignisaktion1 = await _context.Ereignisaktion.Where(e => e.Aktionsname == ereignisaktion.Aktionsname && e.EreignisaktionId != ereignisaktion.EreignisaktionId).FirstOrDefaultAsync();

                        if (ereignisaktion1 == null)
                        {
                            if (parameterId != null && parameterWert != null)
                            {
                                int? parameterIdInt = int.Parse(parameterId);
                                Ereignisparameter ereignisparameter = await _context.Ereignisparameter.FirstOrDefaultAsync(e => e.EreignisparameterId == parameterIdInt);

                                if (ereignisparameter != null)
                                {
                                    ereignisaktion.Parameterwert = parameterWert;
                                    _context.Ereignisparameter.Update(ereignisparameter);

                                }
                            }
                            // Update attaches the posted action as modified, matched by its bound
                            // EreignisaktionId. SaveChanges then writes it together with any
                            // marked parameter row.
                            _context.Ereignisaktion.Update(ereignisaktion);
                            _context.SaveChanges();
                            message = "Die Ereignisaktion " + $"\"{ereignisaktion.Aktionsname}\"" + " wurde erfolgreich aktualisiert.";


                        }
                        else
                        {
                            errorMessage = "Aktionsname " + ereignisaktion1.Aktionsname + " ist bereits vergeben!";
                        }
                    }
                }
                else
                {
                    errorMessage = "Die E-Mail-Adresse " + $"\"{wrongMail}\"" + " ist ungültig!";
                }

            }
            catch (Exception e)
            {
                // Same handling as in Create: the exception text goes into errorMessage, and
                // nothing reports success.
                errorMessage = "Fehler bei der Aktualisierung der Ereignisaktion: " + e.Message;
            }

            return Json(new { message, errorMessage });
        }

        /// <summary>
        /// Builds the whole edit form as one HTML string with the stored values preselected, and
        /// returns it in the Content field of a JSON object.
        /// </summary>
        [HttpGet]

        public async Task<IActionResult> Edit(int? id)
        {
            // The client list from GetMandants fills the Mandant dropdown and also limits which
            // card terminal groups are offered.
            List<Mandant> mandanten = await GetMandants();
            List<String> berechtigungen = await getBerechtigungen(User?.Identity?.Name);

            // The related Ereignis, Mandant and Gruppe are loaded with the action. The event's Typ
            // is needed later to decide which group options are shown.
            var ereignisaktion = await _context.Ereignisaktion.Include(e => e.Ereignis)
                .Include(e => e.Mandant)
                .Include(e => e.Gruppe)
                .FirstOrDefaultAsync(e => e.EreignisaktionId == id);

            List<Gruppe> gruppen = new List<Gruppe>();

            // Card terminal groups come only from terminals of the listed clients. Connector
            // groups are loaded without that limit.
            List<KartenterminalGruppe> kartenterminalGruppen = await GetKartenterminalGroupsBasedOnMandantIds(mandanten);
            List<KonnektorGruppe> konektorGruppen = await _context.KonnektorGruppe.Include(kg => kg.Gruppe).ToListAsync();


            (int? KonnektorPackageLicenseCountall, int? KonnektorCountall) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");

            List<Ereignis> ereignisse = new List<Ereignis>();
            // Connector events are left out when the license data reports zero packages and zero
            // connectors, or when the user lacks Konnektoren.Read. Otherwise every event is
            // listed, sorted by name.
            ereignisse = (KonnektorPackageLicenseCountall == 0 && KonnektorCountall == 0) || !berechtigungen.Contains("Konnektoren.Read")
                ? await _context.Ereignis.Where(e => e.Typ != "Konnektor").OrderBy(e => e.Ereignisname).ToListAsync() // Exklusion der Konnektor-Ereignisse
                : await _context.Ereignis.OrderBy(e => e.Ereignisname).ToListAsync(); // Normale Abfrage

            // Distinct removes repeated groups within each source list, because a group with
            // several terminals or connectors appears once per member.
            gruppen.AddRange(kartenterminalGruppen.Select(g => g.Gruppe).Distinct());
            gruppen.AddRange(konektorGruppen.Select(g => g.Gruppe).Distinct());

            string content = "";
            content = content + "<div class='meldung' style='color:red;'></div>";
            content = content + "<div class='form - group row'>";
            // The action's id travels to the page in a div attribute, not in a form input.
            content = content + "<div class='EreignisaktionId' id='EreignisaktionId' value='" + ereignisaktion.EreignisaktionId + "' ></div>";
            // Text taken from stored data is HTML-encoded before it is placed in attribute or
            // element content.
            content = content + "<div class='col-6'><label>Aktionsname</label><input name='Aktionsname' id='Aktionsname' class='form-control' value='" + WebUtility.HtmlEncode(ereignisaktion.Aktionsname) + "' /></div>";
            content = content + "<div class='col-6'><label>Ereignisname</label><select name='EreignisId' id='EreignisAuswahl' onchange='updateEditDescription()' class='form-control'>";

            foreach (var ereignis in ereignisse)
            {
                // Each event option carries its Typ in data-type. The current event is marked
                // selected.
                content += $"<option value='{ereignis.EreignisId}' data-type='{WebUtility.HtmlEncode(ereignis.Typ)}'{(ereignis.EreignisId == ereignisaktion.EreignisId ? " selected" : "")}>{WebUtility.HtmlEncode(ereignis.Ereignisname)}</option>";
            }

            content = content + "</select></div>";
            content = content + "<div class='col-6 mt-2'><label>Mandant</label><select name='MandantId' id='MandantId' class='form-control'>";

            foreach (var mandant in mandanten)
            {
                content += $"<option value='{mandant.MandantId}'{(mandant.MandantId == ereignisaktion.MandantId ? " selected" : "")}>{WebUtility.HtmlEncode(mandant.Mandantenname)}</option>";
            }
            content = content + "</select></div>";

            content = content + "<div class='col-6 mt-2'><label>Gruppe</label><select name='GruppeId' id='GruppeId' class='form-control'>";

            foreach (var gruppe in gruppen)
            {
                // data-group holds the group's Gruppentyp, the same value the server compares
                // against the event's Typ in the next line.
                string? dataGroup = " data-group='" + WebUtility.HtmlEncode(gruppe.Gruppentyp) + "'";
                // Groups whose type differs from the current event's type are rendered but hidden,
                // so they stay in the list without being offered.
                string? style = gruppe.Gruppentyp == ereignisaktion.Ereignis.Typ ? "" : "style='display: none;'";
                string? selected = gruppe.GruppeId == ereignisaktion.GruppeId ? "selected" : "";

                content += $"<option value='{gruppe.GruppeId}'{dataGroup} {style} {selected}>{WebUtility.HtmlEncode(gruppe.Gruppenname)}</option>";
            }

            content = content + "</select></div>";

            // Only the first parameter of the action's event is looked up, so the form shows at
            // most one parameter field.
            var ereignisparameter = await _context.Ereignisparameter.Include(e => e.Ereignis).FirstOrDefaultAsync(e => e.EreignisId == ereignisaktion.EreignisId);
            content += "<div id='hauptstrang'></div>";
            if (ereignisparameter != null)
            {
                content = content + "<div class='col-6 mt-2' id='ParameterBereich'>";

                content = content + "<label for='Parameter' id='ParameterName' class='form-label mt-3'>" + ereignisparameter.KurzeBeschreibung + "</label>";
                // The hidden ParameterId is what Update later receives as parameterId.
                content = content + "<input name='ParameterId' id='ParameterId' class='form-control' value='" + ereignisparameter.EreignisparameterId + "' hidden />";
                // These five parameter names are switches and get an Aktiv/Inaktiv dropdown with
                // the values true and false. Every other parameter gets a free-text input.
                if (ereignisparameter.Parametername == "MakePinVerify" || ereignisparameter.Parametername == "ForceReconnect"  || ereignisparameter.Parametername == "MakeSISReconnect" || ereignisparameter.Parametername == "MakeTIReconnect" || ereignisparameter.Parametername == "SyncKontexte")
                {
                    content = content + "<select class='form-control' name='ParameterWert' id='ParameterWert'>";
                    // Any stored value other than "true", null included, preselects Inaktiv.
                    if (ereignisaktion.Parameterwert == "true")
                    {
                        content = content + "<option value='true' selected>Aktiv</option>";
                        content = content + "<option value='false'>Inaktiv</option>";
                    }
                    else
                    {
                        content = content + "<option value='true'>Aktiv</option>";
                        content = content + "<option value='false' selected>Inaktiv</option>";
                    }
                    content = content + "</select>";
                }
                else
                {
                    content = content + "<input name='ParameterWert' id='ParameterWert' class='form-control' value='" + WebUtility.HtmlEncode(ereignisaktion.Parameterwert) + "' />";
                }
                content = content + "</div>";
            }

            content += "<div class=\"col-12\"><hr /></div>";
            content = content + "<div class='col-3'><label for='Ausführungsperiode' class='control-label' style='width: calc(100% + 40px);'>Ausführungsperiode (min)</label><input type='number' id='Ausführungsperiode' name='Ausführungsperiode' class='form-control' min='1' value='" + ereignisaktion.ExecutionPeriodInMin + "'></div>";
            content = content + "<div style='width: 10px;'></div>";
            content = content + "<div class='col-3'><label for='Warnungsperiode' class='control-label'  style='width: calc(100% + 40px);'>Warnungsperiode (min)</label><input type='number' id='Warnungsperiode' name='Warnungsperiode' class='form-control' min='0' value='" + ereignisaktion.WarningPeriodInMin + "'></div>";
            content = content + "<div style='width: 40px;'></div>";

            content = content + "<div class='col-5'>";
            content = content + "    <div class='form-group'>";
            content = content + "        <label for='NextExecution' class='control-label'>Nächste Ausführung</label>";
            // Separate Eingabe für Datum und Zeit
            content = content + "        <div class='row'>";
            content = content + "            <div class='col-7'>";
            // The date input needs yyyy-MM-dd and the time input needs HH:mm. The hidden field
            // combines both as yyyy-MM-ddTHH:mm, the datetime-local format.
            content = content + "                <input type='date' id='NextExecutionDatumBisEdit' name='NextExecutionDatumBisEdit' value='" + ereignisaktion.NextExecution.ToString("yyyy-MM-dd") + "' class='form-control' style='width: calc(100% + 20px);' />";
            content = content + "            </div>";
            content = content + "            <div class='col-5'>";
            content = content + "                <input type='time' id='NextExecutionZeitBisEdit' name='NextExecutionZeitBisEdit' value='" + ereignisaktion.NextExecution.ToString("HH:mm") + "' class='form-control' />";
            content = content + "            </div>";
            content = content + "        </div>";
            // Kombiniertes datetime-Feld
            content = content + "        <input type='hidden' id='NextExecutionEdit' name='NextExecutionEdit' value='" + ereignisaktion.NextExecution.ToString("yyyy-MM-ddTHH:mm") + "' />";
            content = content + "    </div>";
            content = content + "</div>";

            // Linie
            content = content + "<div class=\"col-12\"><hr /></div>";

            // The sliders work in minutes since midnight. Example: a start of 08:30 gives 510, and
            // a missing time gives 0.
            var fensterStart = GetMinutesFromTimeSpan(ereignisaktion.WindowOfDayStart);
            var fensterEnde = GetMinutesFromTimeSpan(ereignisaktion.WindowOfDayEnd);

            content = content + "<div class='col-6'>";
            content = content + "<div class=\"row align-items-center\">";
            content = content + "<div class=\"col-2\">";
            content = content + "<input type = \"button\" id=\"EditSkipLeft\" onclick=\"resetStartSlider('Edit')\" class=\"ResetStart btn btn-sm btn-outline-dark shadow\" value=\"Reset\" />";
            content = content + "</div>";
            content = content + "<div class=\"col-6\">";
            content = content + "<label for='EditWindowStart'>Startzeit</label>";
            // The start slider runs from 0 to 1438 and the end slider from 1 to 1439, which keeps
            // at least one minute between the two positions.
            content = content + "<input type = \"range\" min=\"0\" max=\"1438\" id=\"EditTimeRangeStart\" class=\"w-100\" value='" + fensterStart + "' oninput=\"RangeStartChanged('#Edit')\">";
            content = content + "</div>";
            content = content + "<div class=\"col-4\">";
            content = content + "<input type =\"time\" id=\"EditWindowStartInput\" name=\"EditTimeStartChanged\" oninput=\"TimeStartChanged('#Edit')\" class=\"form-control\" value='" + ereignisaktion.WindowOfDayStart + "' />";
            content = content + "</div>";
            content = content + "</div>";
            content = content + "</div>";

            content = content + "<div class='col-6'>";
            content = content + "<div class=\"row align-items-center\">";
            content = content + "<div class=\"col-2\">";
            content = content + "<input type = \"button\" id=\"EditSkipRight\" onclick=\"resetEndSlider('Edit')\" class=\"ResetStart btn btn-sm btn-outline-dark shadow\" value=\"Reset\" />";
            content = content + "</div>";
            content = content + "<div class=\"col-6\">";
            content = content + "<label for='EditWindowEnd'>Endzeit</label>";
            content = content + "<input type =\"range\" min=\"1\" max=\"1439\" id=\"EditTimeRangeEnd\" class=\"w-100\" value='" + fensterEnde + "' oninput=\"RangeEndChanged('#Edit')\">";
            content = content + "</div>";
            content = content + "<div class=\"col-4\">";
            content = content + "<input type = \"time\" id=\"EditWindowEndInput\" name=\"EditTimeEndChanged\" oninput=\"TimeEndChanged('#Edit')\" onfocusout=\"FocutOutTimeEndChanged('#Edit')\" class=\"form-control\" value='" + ereignisaktion.WindowOfDayEnd + "' />";
            content = content + "</div>";
            content = content + "</div>";
            content = content + "</div>";

            // Linie
            content = content + "<div class=\"col-12\"><hr /></div>";

            content = content + "<div class='col-12'><label for='EditDaysOfWeek' class='form-label mt-3'>Aktive Tage:  </label>" +
                "<div class='btn-group btn-group-toggle' data-toggle='buttons'>";

            // DaysOfWeek is read as a string of '0' and '1' characters, Monday first. Character i
            // sets the checked state of checkbox EditDaysOfWeek[i] with label wochentage[i], so
            // the string needs at least seven characters.
            string gespeicherteDaten = ereignisaktion.DaysOfWeek.Trim();
            string[] wochentage = new string[] { "Mo", "Di", "Mi", "Do", "Fr", "Sa", "So" };

            for (int i = 0; i < wochentage.Length; i++)
            {
                content = content + $"<label class='btn btn-outline-dark btn-sm rounded-left shadow'>" +
                    $"<input type='checkbox' name='EditDaysOfWeek[{i}]' " +
                    $"value='1' autocomplete='off' {(gespeicherteDaten[i] == '1' ? "checked" : "")}> {wochentage[i]}</label>";
            }

            content = content + "</div></div>";

            // Linie
            content = content + "<div class=\"col-12\"><hr /></div>";

            content = content + "<div class='col-12'>";
            content = content + "<label for='Beschreibung' class=\"form-label mt-3\">Beschreibung</label>";
            content = content + "<div id = \"EreignisBeschreibung\" class=\"form-control-static\">";

            // The description comes from the list already filtered above, so an event left out of
            // that list shows no description.
            var selectedEreignis = ereignisse.FirstOrDefault(e => e.EreignisId == ereignisaktion.EreignisId);

            if (selectedEreignis != null)
            {
                content = content + selectedEreignis.Beschreibung;
            }

            content = content + "</div>";
            content = content + "<div class='col-6 mt-3'><div id = 'Emails' class='form-group'><label>E-Mail-Adressen</label><textarea name='Emails' id='Emails' class='form-control'>" + WebUtility.HtmlEncode(ereignisaktion.Emails) + "</textarea></div></div>";

            // The client receives the form markup in the Content property of a JSON object.
            return Json(new { Content = content });
        }


    }
}
