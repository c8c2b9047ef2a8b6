/*
 * Two event-action handlers of a background monitoring service, each returning an event result and
 * a flag that says whether an e-mail should be sent. ExecuteConfigurationScript loads a named
 * configuration script and deserializes it into bricks. It then runs the script in parallel on
 * every card terminal of the action's group that belongs to the action's Mandant or its
 * sub-Mandanten, and turns each terminal's newest execution report into field/value results before
 * deleting that report. KonnektorNotReachableService compares each connector's current LAN status
 * with its last history entry to build a status text, and uses CalculateAvailability to derive
 * LAN, TI and SIS availability percentages from the history plus the current state. Setup problems
 * such as a missing script, an empty group or no bricks are reported as a single status entry
 * instead of an exception.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : BackgroundService
    {
        #region Cardterminal Events

        /// <summary>
        /// Erhält die notwendigen Informationen zu den Kartenterminals in der ausgewählten Gruppe, um ein Skript auszuführen.
        /// </summary>
        private async Task<(JSONEventResult, bool)> ExecuteConfigurationScript(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            // The total duration is logged only on the normal path at the end; the early returns
            // and the outer catch skip the log line.
            var swExec = Stopwatch.StartNew();
            // Stays false unless a terminal result carries an Exception text; every setup failure
            // returns true directly instead.
            bool sendEMail = false;
            var JsonCardTerminals = new List<JSONCardTerminal>();
            // Parameterwert is matched against Konfiguration.Scriptname to find the script.
            string scriptName = ereignisaktion.Parameterwert;

            if (string.IsNullOrWhiteSpace(scriptName))
            {
                // A blank name returns at once with a single entry carrying only the message, and
                // null is passed for the event parameter because it has not been loaded yet.
                JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                    "Kein Skriptname im Parameter angegeben."));
                return (SetEventResult(ereignisaktion, null, JsonCardTerminals), true);
            }

            // Ereignisparameter fuer Result laden
            var ep = await _dbcontext.Ereignisparameter.FirstOrDefaultAsync(e => e.EreignisId == ereignisaktion.EreignisId);

            // Anything thrown outside the per-terminal tasks, such as invalid script JSON or a
            // database error, ends up in the catch below and becomes one error result with the
            // e-mail flag set.
            try
            {
                // Skript aus DB lesen und Scope sofort freigeben
                string? scriptRequest = null;
                int konfId = 0;
                // A short-lived scope with its own context; only the script text and the
                // configuration id leave the block, so that context is disposed before the
                // parallel execution starts.
                using (var readScope = _serviceScopeFactory.CreateScope())
                {
                    var dbRead = readScope.ServiceProvider.GetRequiredService<TMSContext>();
                    // If several configurations share the script name, FirstOrDefaultAsync takes
                    // one of them.
                    var konfiguration = await dbRead.Konfiguration.AsNoTracking()
                        .FirstOrDefaultAsync(k => k.Scriptname == scriptName);

                    if (konfiguration == null)
                    {
                        JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                            $"Konfigurationsskript '{scriptName}' wurde nicht gefunden."));
                        return (SetEventResult(ereignisaktion, ep, JsonCardTerminals), true);
                    }

                    // Both values are needed later: the bricks come from the text, and the id is
                    // used to find the matching execution report.
                    scriptRequest = konfiguration.ScriptRequest;
                    konfId = konfiguration.KonfigurationId;
                }

                // A null ScriptRequest makes JsonSerializer.Deserialize throw
                // ArgumentNullException, and malformed JSON throws JsonException; the outer catch
                // handles both.
                var bricks = JsonSerializer.Deserialize<List<Brick>>(scriptRequest!, _jsonOptions);
                // The JSON literal null gives a null list and [] gives an empty one, and both are
                // treated as a script without bricks.
                if (bricks == null || bricks.Count == 0)
                {
                    JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                        $"Konfigurationsskript '{scriptName}' enthält keine Bausteine."));
                    return (SetEventResult(ereignisaktion, ep, JsonCardTerminals), true);
                }

                // Mandanten und Kartenterminals laden
                List<int> mids = new List<int>() { ereignisaktion.Mandant.MandantId };
                // The list starts with the action's own MandantId and is replaced by whatever
                // ErhalteSubMandantenListe returns for it.
                mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);
                // A terminal that is in the group but owned by a Mandant outside that list is left
                // out.
                var terminals = await _dbcontext.KartenterminalGruppe.Include(g => g.Kartenterminal).Where(e => mids.Contains(e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId).Select(g => g.Kartenterminal).ToListAsync();

                if (terminals.Count == 0)
                {
                    // Falls back to an empty name when the Gruppe navigation is not loaded.
                    var gruppenName = ereignisaktion.Gruppe?.Gruppenname ?? "";
                    JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                        $"Keine Kartenterminals in Gruppe '{gruppenName}'."));
                    return (SetEventResult(ereignisaktion, ep, JsonCardTerminals), true);
                }

                // Für jedes Terminal: Skript ausführen und Ergebnisse aus Report lesen
                var tasks = terminals.Select(async kt =>
                {
                    string? error = null;
                    string? hint = null;
                    List<JSONConfigScriptResult>? scriptResults = null;

                    // Each terminal's failure is caught here and stored as its Exception text, so
                    // one terminal cannot stop the others and Task.WhenAll does not fault because
                    // of them.
                    try
                    {
                        // Jeder Task bekommt seinen eigenen DI-Scope für parallele DB-Zugriffe
                        using var execScope = _serviceScopeFactory.CreateScope();
                        var execDb = execScope.ServiceProvider.GetRequiredService<TMSContext>();

                        // Skript ausführen
                        var configExec = new ConfigurationExecution(10, _env);
                        // The result is not returned; it is read back from the KonfigurationReport
                        // table below, keyed by konfId and terminal id.
                        await configExec.ExecScripts(execDb, bricks, kt, konfId, "MonitoringService");

                        // Report lesen
                        var report = await execDb.KonfigurationReport
                            .Where(r => r.KonfigurationId == konfId && r.KartenterminalId == kt.KartenterminalId)
                            .OrderByDescending(r => r.EndExecution)
                            .FirstOrDefaultAsync();

                        // When several reports exist for this pair, only the one with the latest
                        // EndExecution is evaluated and removed.
                        if (report != null)
                        {
                            // A null ScriptResponse throws here, and the inner catch then reports
                            // the failure while the report stays in the database.
                            var brickReports = JsonSerializer.Deserialize<List<BrickReport>>(report.ScriptResponse, _jsonOptions);
                            if (brickReports != null && brickReports.Count > 0)
                            {
                                scriptResults = new List<JSONConfigScriptResult>();
                                bool hasAnyResult = false;
                                bool hasScriptError = false;

                                // The report is flattened: each response of each brick becomes at
                                // most one result row tagged with the brick name.
                                foreach (var br in brickReports)
                                {
                                    // For example, a brick with no description and brickOrder 3 is
                                    // shown as "Baustein 3".
                                    string brickName = br.brickDescription ?? $"Baustein {br.brickOrder}";
                                    if (br.brickContent?.Responses != null)
                                    {
                                        foreach (var resp in br.brickContent.Responses)
                                        {
                                            // Errors are recognised only by the exact,
                                            // case-sensitive field names "Fehler" or "Error", and
                                            // error rows are kept even when their value is blank.
                                            bool isErr = resp.Field == "Fehler" || resp.Field == "Error";
                                            if (isErr)
                                            {
                                                hasScriptError = true;
                                                scriptResults.Add(new JSONConfigScriptResult
                                                {
                                                    BrickName = brickName,
                                                    Field = resp.Field,
                                                    Value = resp.Value,
                                                    IsError = true
                                                });
                                            }
                                            else if (!string.IsNullOrWhiteSpace(resp.Value))
                                            {
                                                // Non-error responses with a blank value are dropped
                                                // and do not count as a result.
                                                hasAnyResult = true;
                                                scriptResults.Add(new JSONConfigScriptResult
                                                {
                                                    BrickName = brickName,
                                                    Field = resp.Field,
                                                    Value = resp.Value
                                                });
                                            }
                                        }
                                    }
                                }

                                // An error takes priority and keeps the collected rows so the
                                // error rows are reported. Without errors, for example two bricks
                                // whose values are all blank, the list is discarded and "Keine
                                // Ergebnisse im Report" is reported.
                                if (hasScriptError)
                                    error = "Skriptausführung mit Fehlern";
                                else if (!hasAnyResult)
                                {
                                    error = "Keine Ergebnisse im Report";
                                    scriptResults = null;
                                }
                            }
                            else
                            {
                                // This branch covers a report whose response deserialized to null
                                // or to an empty list.
                                error = "Keine Ergebnisse im Report";
                            }

                            // Report aus DB entfernen (nur Überwachung)
                            execDb.KonfigurationReport.Remove(report);
                            // The report is deleted after every evaluation outcome. If saving
                            // fails, the catch replaces the error text, but any scriptResults
                            // already collected are still returned.
                            await execDb.SaveChangesAsync();
                        }
                        else
                        {
                            error = "Kein Report nach Ausführung";
                        }
                    }
                    catch (Exception exc)
                    {
                        // The exception message is shown with a prefix instead of being logged.
                        error = "Fehler: " + exc.Message;
                    }

                    // Each terminal yields exactly one entry identified by its SICCT name, IP
                    // address and MAC address.
                    return new JSONCardTerminal
                    {
                        CardTerminalName = kt.SICCTName,
                        IPAddress = kt.IpAdresse,
                        MACAddress = kt.MacAdresse,
                        ConfigScriptResults = scriptResults,
                        Hint = hint,
                        Exception = error
                    };
                }).ToList();

                // Task.WhenAll returns the entries in the same order as the terminal list.
                var results = await Task.WhenAll(tasks);

                foreach (var result in results)
                {
                    // Any entry with an Exception text triggers the e-mail, including terminals
                    // that ran but reported script errors.
                    if (result.Exception != null)
                        sendEMail = true;
                    JsonCardTerminals.Add(result);
                }
            }
            catch (Exception exc)
            {
                // Only the exception type and message are logged, without the stack trace.
                Log.Error("MonitoringServiceController => ExecuteConfigurationScript: " + exc.GetType().Name + ": " + exc.Message);
                return (GetErrorMessage(ereignisaktion, exc.Message), true);
            }

            var returnJSONResult = SetEventResult(ereignisaktion, ep, JsonCardTerminals);
            swExec.Stop();
            // Terminals counts the collected entries, which is one per terminal on this path.
            Log.Information($"MonitoringServiceController => ExecuteConfigurationScript: Gesamtdauer={swExec.ElapsedMilliseconds}ms, Terminals={JsonCardTerminals.Count}");
            return (returnJSONResult, sendEMail);
        }
        #endregion

        #region Konnektorhistorie Events

        /// <summary>
        /// Ermittelt die Konnektorstati aus der Gruppe mit dem übergebenen Grenzwert.
        /// </summary>
        private async Task<(JSONEventResult, bool)> KonnektorNotReachableService(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            bool sendEMail = false;
            var JsonKonnektoren = new List<JSONKonnektor>();

            // Konnektoren der Gruppe ermitteln
            var konnektoren = await _dbcontext.KonnektorGruppe.Include(g => g.Konnektor).Where(g => g.Gruppe.Gruppentyp == "Konnektor" && g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Konnektor).ToListAsync();

            // May be null; it is only passed through to SetEventResult.
            var parameter = await _dbcontext.Ereignisparameter.Where(e => e.EreignisId == ereignisaktion.EreignisId).FirstOrDefaultAsync();

            if (konnektoren.Count == 0)
            {
                // Uses the loaded Gruppe navigation if present, otherwise queries the name by
                // GruppeId, and falls back to an empty string.
                var gruppenName = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                string error = $"Derzeit sind keine Konnektoren in dieser Gruppe {gruppenName} enthalten.";
                string hint = $"Bitte fügen Sie mindestens einen Konnektor zu dieser Gruppe {gruppenName} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                JsonKonnektoren.Add(SetKonnektorStatus(null, null, hint, error));
                // An empty connector group always counts as worth an e-mail.
                sendEMail = true;
            }
            else
            {
                // Konnektorhistorie filtern für die Konnektoren
                List<Ereignishistorie> histories = await GetHistories(_dbcontext, ereignisaktion.EreignisaktionId);

                foreach (var konnektor in konnektoren) // Für alle Konnektoren dieser Gruppe
                {
                    // An exception for any single connector returns an error result for the whole
                    // action, and the entries already built are discarded.
                    try // Erhalte Infomationen zur Konnektorhistorie
                    {
                        List<JSONKonnektor> konnektorFilteredHistories = GetKonnektorFilteredHistories(histories, konnektor); // Historie filterern mit dem Konnektor
                        JSONKonnektor konnektorLastHistory = GetKonnektorLastHistory(histories, konnektor); // Letzte Historie mit dem Konnektor
                        string text = null;
                        // The error condition is LAN being false. A history entry without
                        // Verbindungsstatus or with a null status makes the lambda throw, which
                        // the catch below turns into an action-wide error. The method returns an
                        // int, so these values are never null.
                        int? LANStatusAvailability = CalculateAvailability(konnektorFilteredHistories, k => !k.Verbindungsstatus!.LANStatus!.Value, konnektor.LANStatus);
                        int? TIStatusAvailability = CalculateAvailability(konnektorFilteredHistories, k => !k.Verbindungsstatus!.TIStatus!.Value, konnektor.TIStatus);
                        int? SISStatusAvailability = CalculateAvailability(konnektorFilteredHistories, k => !k.Verbindungsstatus!.SISStatus!.Value, konnektor.SISStatus);

                        // Only LAN drives the text. If the connector is online now, an e-mail is
                        // sent only when the last history entry was not online (false or missing).
                        // If it is offline now, an e-mail is sent in all cases, and the text tells
                        // a drop from online apart from a continued offline state or no history at
                        // all.
                        if (konnektor.LANStatus) // Aktueller Status ist online
                        {
                            if (konnektorLastHistory?.Verbindungsstatus?.LANStatus != true)
                            {
                                text = "Verbindung zum Konnektor wurde aufgebaut.";
                                sendEMail = true;
                            }
                            else
                            {
                                text = "LAN-Status vom Konnektor: Online";
                            }
                        }
                        else // Aktueller Status ist offline
                        {
                            if (konnektorLastHistory?.Verbindungsstatus?.LANStatus == true)
                            {
                                text = "Verbindung zum Konnektor wurde abgebaut.";
                            }
                            else
                            {
                                // A null here means there is no last history entry or it has no
                                // LAN value.
                                switch (konnektorLastHistory?.Verbindungsstatus?.LANStatus)
                                {
                                    case false:
                                        text = "LAN-Status ist Offline.";
                                        break;
                                    default:
                                        text = "Es wurde keine Verbindung zum Konnektor bisher festgestellt.";
                                        break;
                                }
                            }
                            sendEMail = true;
                        }

                        // TI and SIS appear only as current status, timestamp and availability;
                        // they never change the text or the e-mail flag.
                        JSONKonnektorConnectionStatus connectionStatus = new JSONKonnektorConnectionStatus
                        {
                            LANStatus = konnektor.LANStatus,
                            LANStatusAvailability = LANStatusAvailability,
                            LANTimestamp = konnektor.LANTimestamp,
                            SISStatus = konnektor.SISStatus,
                            SISStatusAvailability = SISStatusAvailability,
                            SISTimestamp = konnektor.SISTimestamp,
                            TIStatus = konnektor.TIStatus,
                            TIStatusAvailability = TIStatusAvailability,
                            TITimestamp = konnektor.TITimestamp,
                        };

                        // The same text goes into the hint field when LAN is online and into the
                        // error field otherwise.
                        if (connectionStatus != null && connectionStatus.LANStatus == true) //Falls Konnektor online
                        {
                            JsonKonnektoren.Add(SetKonnektorStatus(konnektor, connectionStatus, text, null));
                        }
                        else
                        {
                            JsonKonnektoren.Add(SetKonnektorStatus(konnektor, connectionStatus, null, text));
                        }

                    }
                    catch (Exception exc)
                    {
                        return (GetKonnektorErrorMessage(ereignisaktion, exc.Message), true);
                    }
                }
            }
            // The connector list is passed in the fourth argument, with null for the card terminal
            // list.
            var returnJSONResult = SetEventResult(ereignisaktion, parameter, null, JsonKonnektoren);
            return (returnJSONResult, sendEMail);
        }

        /// <summary>
        /// Berechnet die Verfügbarkeit in Prozent über die Historie und den aktuellen Zustand.
        /// </summary>
        private int CalculateAvailability(List<JSONKonnektor> histories, Func<JSONKonnektor, bool> errorCondition, bool currentStatusOnline)
        {
            // Without history the result depends only on the current state: 100 when online, 0
            // when offline.
            if (histories == null || histories.Count == 0)
            {
                if (!currentStatusOnline)
                    return 0;
                return 100;
            }
            int stateCount = histories.Count(errorCondition); // Anzahl aller Datensätze, die den Fehlerzustand repräsentieren
            // The current state counts as one extra sample on top of the history entries.
            int totalCount = histories.Count + 1; // Gesamtanzahl der Datensätze inklusive des aktuellen Zustands

            // Erhöhe die Anzahl der Fehlerzustände um 1, wenn der aktuelle Zustand dem Fehlerzustand entspricht
            if (!currentStatusOnline)
            {
                // For example, three history entries with one error while the connector is
                // currently offline give two errors out of four samples.
                stateCount++;
            }

            // Berechne den Prozentsatz
            int percentage = (int)Math.Round((1 - (double)stateCount / totalCount) * 100, 0);
            // Continuing the example, (1 - 2/4) * 100 gives 50. With four entries, one error and
            // the connector online, (1 - 1/5) * 100 gives 80. Math.Round rounds midpoints to even,
            // so 62.5 becomes 62.
            return Math.Max(percentage, 0); // Sicherstellen, dass der Wert nicht negativ ist
        }
        #endregion

    }
}
