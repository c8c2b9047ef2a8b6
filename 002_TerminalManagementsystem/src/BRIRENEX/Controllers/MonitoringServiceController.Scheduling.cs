/*
 * Runs the scheduling side of a hosted background service that executes monitoring event actions
 * stored in the database. ScheduleWorker deletes old history, loads the active actions that are
 * due (oldest first), deletes Konnektor-type actions when the package license lookup returns zero
 * for both values, marks the rest InExecution and passes each one to executeProcess.
 * executeProcess checks the weekday and time window, dispatches on the event name to a handler
 * that returns a JSON result and a send-email flag, and updates the total report. It then computes
 * the next execution and warning times, saves the action, writes history and mails reports. Within
 * one ScheduleWorker run, every call shares a single DI scope and TMSContext. EventProcessStopped
 * reads the process-status parameter and moves it forward.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using Serilog;
using TerminalManagementsystem.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using System.Text.Json;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;
using System.Security.AccessControl;
using System.Diagnostics;
using Azure;
using Microsoft.Extensions.Options;
using static System.Net.Mime.MediaTypeNames;

namespace BRIRENEX.Controllers
{
    /// <summary>
    /// Der MonitoringServiceController stellt den Monitoring Dienst bereit, um regelmäßig Ereignisse ausführen zu lassen.<br/>
    /// Der MonitoringServiceController wird bei Programmstart automatisch aktiviert. <br/>
    /// Über die Option < MonitoringService > (false, true) in der > appsetings.config < wird gesteuert, ob der MonitoringService startet. <br/> 
    /// </summary>
    public partial class MonitoringServiceController : Microsoft.Extensions.Hosting.BackgroundService
    {
        /// <summary>
        /// Returns Event.EventTimeStamp from an event result JSON, or the local current time when
        /// the JSON deserializes to null or has no Event.
        /// </summary>
        DateTime getTimestampFromEventResult (string jsonResult)
        {
            //Wenn kein Zeitstempel aus der Antwort zu holen ist, wird die aktuelle Zeit genommen
            DateTime timestamp = DateTime.Now;

            // JsonSerializer throws JsonException on malformed text, so callers get an exception
            // rather than the fallback time; the literal text "null" yields null and so the
            // fallback.
            JSONEventResult? eventResponse = JsonSerializer.Deserialize<JSONEventResult>(jsonResult);

            if (eventResponse != null)
            {
                if (eventResponse.Event != null)
                {
                    timestamp = eventResponse.Event.EventTimeStamp;
                }
            }

            return timestamp;
        }

        // für Fehlerstatus
        private string validErgebnis(string? ergebnis)
        {
            //direkter Vergleich für Eingabefelder
            if (ergebnis == "OK" || ergebnis == "NOK")
            {
                // The exact strings "OK" and "NOK" pass through unchanged; any other value is
                // treated as a serialized event result.
                return ergebnis;
            }
            //Auswertung für Ereigisergebnissse
            else
            {
                // String to JSON
                JSONEventResult? jsonResult = JsonSerializer.Deserialize<JSONEventResult>(ergebnis);
                if (jsonResult != null)
                {
                    if (jsonResult.EventResult != null)
                    {
                        // A single entry in EventResult that carries an Exception is enough to
                        // make the whole result NOK.
                        JSONCardTerminal? exception = jsonResult.EventResult.Where(l => l.Exception != null).ToList().FirstOrDefault();
                        if (exception != null)
                        {
                            return ergebnis = "NOK";
                        }
                    }
                }

            }

            // Falls through to OK when the JSON is null, has no EventResult list, or no entry has
            // an exception, for example an empty list.
            return "OK";
        } 

        /// <summary>
        /// Returns true while the MonitoringServiceProcessStatus parameter is Stopping or Stopped.
        /// A Stopping value is acknowledged by writing Stopped, so later calls see Stopped and
        /// still return true. A Starting value is advanced to Started, and that call returns false,
        /// as it does for Started or any other value.
        /// </summary>
        private async Task<Boolean> EventProcessStopped()
        {
            // Uses a scope of its own, so this check has a TMSContext separate from the one
            // ScheduleWorker passes around.
            var _scope = _serviceScopeFactory.CreateScope();
            var _dbcontext = _scope.ServiceProvider.GetService<TMSContext>();

            //Status des Event-Prozesses prüfen
            Boolean stopped = false;

            string status = await Parameters.GetParameter(_dbcontext, "MonitoringServiceProcessStatus", "Started", "Starting");

            if (status == "Starting")
            {
                await Parameters.SetParameter(_dbcontext, "MonitoringServiceProcessStatus", "Started", "Starting");
            }
            else
            if (status == "Stopping")
            {
                //Wenn Event-Prozess gestoppt werden soll, gestoppt setzen
                stopped = true;
                await Parameters.SetParameter(_dbcontext, "MonitoringServiceProcessStatus", "Stopped", "Starting");
            }
            else
            if (status == "Stopped")
            {
                //Wenn Event-Prozess gestoppt ist, dann gilt für diesen stopped
                stopped = true;
            }

            return stopped;
        }

        private async Task DeleteMonitoringLogs(TMSContext _dbcontext)
        {
            // The parameter must be an integer, or int.Parse throws; with the value 7 and a run at
            // 10:00, every history row stamped at or before 10:00 seven days earlier is removed.
            int Intervall = int.Parse(await Parameters.GetParameter(_dbcontext, "DeleteMonitoringLogAfterDays", "7", "7"));
            DateTime Deletedate = DateTime.Now.AddDays(-Intervall);

            //Lösche Server Monitoring Logs
            List<Ereignishistorie> Historien =
                await _dbcontext.Ereignishistorie
                .Where(h => h.Timestamp.CompareTo(Deletedate) <= 0)
                .ToListAsync();

            // SaveChangesAsync is skipped when nothing is old enough to delete.
            if (Historien.Count > 0)
            {
                _dbcontext.Ereignishistorie.RemoveRange(Historien);
                await _dbcontext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Keeps one aggregate row per event action, keyed by EreignisaktionRefId, but only while
        /// the MonitoringWriteTotalReport parameter equals "true" ignoring case.
        /// </summary>
        private async Task MakeEntryInEventReport(TMSContext _dbcontext, Ereignisaktion Ereignis, bool NOK)
        {
            DateTime now = DateTime.Now;

            if ((await Parameters.GetParameter(_dbcontext, "MonitoringWriteTotalReport", "true", "true")).ToLower() == "true")
            {
                // If several rows share the action id, only the first one returned is updated.
                Ereignisgesamtbericht? existingReport = await _dbcontext.Ereignisgesamtbericht.Where(b => b.EreignisaktionRefId == Ereignis.EreignisaktionId).FirstOrDefaultAsync();

                if (existingReport != null)
                {
                    existingReport.ZeitBis = now;
                    if (NOK)
                    {
                        // Example: a report with 5 actions and 1 NOK gets a further NOK run and
                        // becomes 6 actions with 2 NOK; ZeitVon keeps its first value and ZeitBis
                        // moves to now.
                        existingReport.AnzahlAktionenNOK++;
                    }
                    existingReport.AnzahlAktionen++;
                    _dbcontext.Ereignisgesamtbericht.Update(existingReport);
                    await _dbcontext.SaveChangesAsync();
                }
                else
                {
                    // The first run for an action opens the report with ZeitVon and ZeitBis both
                    // set to now and a count of one.
                    Ereignisgesamtbericht report = new Ereignisgesamtbericht
                    {
                        EreignisaktionRefId = Ereignis.EreignisaktionId,
                        ZeitVon = now,
                        ZeitBis = now,
                        AnzahlAktionen = 1,
                        AnzahlAktionenNOK = NOK ? 1 : 0
                    };
                    _dbcontext.Ereignisgesamtbericht.Add(report);
                    await _dbcontext.SaveChangesAsync();
                }
            }
        }

        private int getAnzahlAktionenNOK(List<Ereignishistorie> historie)
        {
            // Counts by substring, so any Fehlerstatus that contains "NOK" anywhere is counted.
            return historie.Count(h => h.Fehlerstatus.Contains("NOK"));
        }

        /// <summary>
        /// Is the current time within a time windows OR (if to early) returns the time to start timewindow <br/>
        /// time window can be defined CROSSING midnight (22:00 - 6:00 HL)
        /// </summary>
        /// <param name="now"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns> NextExecDateMin = Zeit im Fenster </returns>
        /// <returns> (or) NextExecIsStartDate = timewindow was overflowing and new start date is necessary </returns>
        private static (TimeSpan NextExecDateMin, bool NextExecIsStartDate) NextTimeInWindow(TimeSpan now, TimeSpan start, TimeSpan end)
        {

            //not in timewindow => date = startdate
            if (now < start) return (start, false);

            //within timewindow => next datemin in window
            if (now <= end)
            {
                //Ausführung im zeitfenster, 
                TimeSpan now_with_zero_seconds = new TimeSpan(now.Hours, now.Minutes, 0); //Sekunden = 0 
                // Seconds are dropped before adding the minute, so with a window of 08:00–09:00 a
                // call at 08:15:42 yields 08:16.
                TimeSpan nextexec = now_with_zero_seconds.Add(TimeSpan.FromMinutes(1)); //NextExec=Immer +1 Minute
                // At 08:59:30 the candidate 09:00 is still at or before the end and is returned;
                // at 09:00:10 the candidate 09:01 exceeds it.
                if (nextexec <= end)
                {
                    return (nextexec, false);
                } else
                {
                    // The true flag tells the caller that the returned start time belongs to a new
                    // start date rather than today.
                    return (start, true); //neues Startdatum
                }
            }

            // Reached when now is past the end, so the window start is returned together with the
            // new-date flag.
            return (start, true);
        }

        /// <summary>
        /// Moves a candidate time into the action's daily window and then onto a weekday enabled in
        /// DaysOfWeek.
        /// </summary>
        private DateTime getNextExecution(Ereignisaktion ereignis, DateTime nextexecution)
        {
            //verspätet danach noch im Zeitfenster
            //wenn bereits morgen Zeitfenster früh
            if (TimeSpan.Compare(ereignis.WindowOfDayStart, nextexecution.TimeOfDay) > 0
                && (ereignis.WindowOfDayStart <= ereignis.WindowOfDayEnd || nextexecution.TimeOfDay > ereignis.WindowOfDayEnd))
            {
                // A candidate before the start moves to today's start. For a same-day window of
                // 08:00–17:00, 06:30 becomes 08:00. For an overnight window of 22:00–06:00, 07:00
                // becomes 22:00, while 03:00 is left as it is because it already lies inside.
                nextexecution = nextexecution.Date + ereignis.WindowOfDayStart;
            }
            if (TimeSpan.Compare(ereignis.WindowOfDayEnd, nextexecution.TimeOfDay) < 0
                && ereignis.WindowOfDayStart <= ereignis.WindowOfDayEnd)
            {
                // Only same-day windows reach this branch: with 08:00–17:00, a candidate of 17:30
                // becomes 08:00 on the next day.
                nextexecution = nextexecution.Date.AddDays(1) + ereignis.WindowOfDayStart;
            }

            //nicht am eingestellten Wochentag
            if (ereignis.DaysOfWeek != null && ereignis.DaysOfWeek.Length > 6)
            {
                // The weekday mask is applied only when it has at least seven characters, with
                // position 0 for Monday. With "1111100", a Saturday candidate steps through Sunday
                // to Monday at the window start.
                do
                {
                    // DayOfWeek counts Sunday as 0, so adding 6 modulo 7 maps Monday to 0 and
                    // Sunday to 6.
                    int day = ((int)nextexecution.DayOfWeek + 6) % 7;
                    if (ereignis.DaysOfWeek[day] != '1')
                    {
                        // A skipped day always restarts at the window start, whatever time the
                        // candidate had before.
                        nextexecution = nextexecution.Date.AddDays(1) + ereignis.WindowOfDayStart;
                    } else
                    {
                        break;
                    }
                }
                while (true);
            }
            return nextexecution;
        }

        /// <summary>
        /// Ist aktuelle Zeit innerhalb Ereignis-Ausführungs-Zeitfenster (evtl. über Mitternacht hinweg)
        /// </summary>
        /// <param name="ereignisAktion"></param>
        /// <returns>true wenn im Zeitfenster</returns>
        public static bool NextExecutionisWithinTimeWindow(Ereignisaktion ereignisAktion)
        {
           
            // A forced action skips both the weekday and the time-window checks.
            if (ereignisAktion.ForceExecution == true)
            {
                return true;
            }

            var StartOfTimeWindow = ereignisAktion.WindowOfDayStart;
            var EndOfTimeWindow = ereignisAktion.WindowOfDayEnd;
            var DayOfWeek = ereignisAktion.DaysOfWeek;

            var now = DateTime.Now.TimeOfDay;

            //Prüfung, ob innerhalb des Zeitfenster ist
            var day = DateTime.Now.DayOfWeek;
            // Same Monday-based index as in getNextExecution: Sunday (0) maps to 6.
            int index = ((int)day + 6) % 7; //Montag = 0
            // Only an explicit '0' blocks the day; any other character at that position counts as
            // allowed.
            if (ereignisAktion.DaysOfWeek != null && ereignisAktion.DaysOfWeek[index] == '0')
            {
                return false; //gerade irrelevanter Wochentag
            }
            // Both bounds are inclusive. For an overnight window such as 22:00–06:00, the second
            // branch accepts 23:30 and 05:00 and rejects 12:00.
            if (StartOfTimeWindow <= EndOfTimeWindow)
            {
                //simple daily window
                return ((TimeSpan.Compare(now, StartOfTimeWindow) >= 0) && TimeSpan.Compare(now, EndOfTimeWindow) <= 0);
            }
            else
            {
                //overnight window
                return ((TimeSpan.Compare(now, StartOfTimeWindow) >= 0) || TimeSpan.Compare(now, EndOfTimeWindow) <= 0);
            };
        }

        /// <summary>
        /// Builds the comma-separated names of the enabled weekdays for the out-of-window warning
        /// log: "1010000" gives "Montag,Mittwoch", and null or a mask with no '1' gives an empty
        /// string.
        /// </summary>
        private string getWochentage(string? daysofweek)
        {
            string result = "";
            List<string> wochentage = new List<string>() { "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag", "Sonntag" };

            foreach (string wochentag in wochentage)
            {
                // The length check lets a short mask name only the days it covers: "11" gives
                // "Montag,Dienstag".
                if (daysofweek != null && daysofweek.Length > wochentage.IndexOf(wochentag) && daysofweek[wochentage.IndexOf(wochentag)] == '1')
                {
                    result += (wochentag + ",");
                }
            }
            if (result.Length > 1)
            {
                // Removes the trailing comma added after the last name.
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }



        /// <summary>
        /// Runs one event action and then persists its schedule, warning state, history and
        /// e-mails; the caller has already marked it InExecution.
        /// </summary>
        private async Task executeProcess(TMSContext _dbcontext, Ereignisaktion Ereignis)
        {
            // These defaults stay in place when the action is outside its window or the handler
            // throws: the result has no Event and no mail is requested.
            JSONEventResult jsonResult = new JSONEventResult();
            Boolean SendEmail = false;

            if (Ereignis != null)
            {
                Stopwatch stopwatch = new Stopwatch();

                try
                {
                    // Captured before the handler runs, so the next execution counts from the
                    // start. With a 15-minute period, a run starting at 10:00 that takes 2 minutes
                    // gets a candidate of 10:15.
                    DateTime currentdatetime = DateTime.Now;


                    //nur wenn nächste Ausführung im Ausführungsfenster liegt wird es ausgeführt, ansonsten nur Zeit für nexte Ausführung
                    if (NextExecutionisWithinTimeWindow(Ereignis))
                    {

                        stopwatch.Start();

                        // Each case awaits a handler returning the result and the e-mail flag.
                        // GetSlotsInfo and GetOperatingStatistics both call
                        // GetOperatingStatistics, and the EGK and HBA cases share
                        // GetCardPutInBehaviour with a card type.
                        switch (Ereignis.Ereignis.Ereignisname)
                        {
                            case "CardTerminalNotReachable":
                                (jsonResult, SendEmail) = await CardTerminalNotReachableService(_dbcontext, Ereignis);
                                break;

                            case "ExpiryDategSMCKT":
                                (jsonResult, SendEmail) = await ExpiryDategSMCKT(_dbcontext, Ereignis);
                                break;

                            case "ExpiryDateSMCB":
                                (jsonResult, SendEmail) = await CheckSmcbExpiryDate(_dbcontext, Ereignis);
                                break;

                            case "GetCardInsertTime":
                                (jsonResult, SendEmail) = await GetCardInsertTime(Ereignis, _dbcontext);
                                break;

                            case "CardTerminalIsNotPaired":
                                (jsonResult, SendEmail) = await CardterminalIsNotPaired(_dbcontext, Ereignis);
                                break;

                            case "GetCardTerminalHistory":
                                (jsonResult, SendEmail) = await GetCardTerminalHistory(_dbcontext, Ereignis);
                                break;

                            case "WaitForRemotePinVerify":
                                (jsonResult, SendEmail) = await WaitForRemotePinVerify(_dbcontext, Ereignis);
                                break;

                            case "SMCBNotVerified":
                                (jsonResult, SendEmail) = await SMCBNotVerified(_dbcontext, Ereignis);
                                break;

                            case "GetSlotsInfo":
                                (jsonResult, SendEmail) = await GetOperatingStatistics(_dbcontext, Ereignis);
                                break;

                            case "GetKonnektorConnectivityStatus":
                                (jsonResult, SendEmail) = await MonitoringKonnektorConnectivityStatus(_dbcontext, Ereignis);
                                break;

                            case "KonnektorNotReachable":
                                (jsonResult, SendEmail) = await KonnektorNotReachableService(_dbcontext, Ereignis);
                                break;

                            case "CardterminalNotConnectedWithKonnektor":
                                (jsonResult, SendEmail) = await CardterminalNotConnectedWithKonnektor(_dbcontext, Ereignis);
                                break;

                            case "ProveAndVerifyPinSMCB":

                                (jsonResult, SendEmail) = await ProveAndVerifyPinSMCB(Ereignis, _dbcontext);
                                break;

                            case "ProveSISStatus":
                                (jsonResult, SendEmail) = await ProveSISStatus(_dbcontext, Ereignis);
                                break;

                            case "ProveTIStatus":
                                (jsonResult, SendEmail) = await ProveTIStatus(_dbcontext, Ereignis);
                                break;

                            case "GetEGKPutInBehaviour":
                                (jsonResult, SendEmail) = await GetCardPutInBehaviour(_dbcontext, Ereignis, "EGK");
                                break;

                            case "GetHBAPutInBehaviour":
                                (jsonResult, SendEmail) = await GetCardPutInBehaviour(_dbcontext, Ereignis, "HBA");
                                break;

                            case "CardterminalsShutdownTracking":
                                (jsonResult, SendEmail) = await Eventaktivitaeten_Kartenterminal_nichterreichbar(Ereignis, _dbcontext);
                                break;

                            case "RebootKonnektor":
                                (jsonResult, SendEmail) = await GetTaskKonnektorReboot(_dbcontext, Ereignis);
                                break;

                            case "ChangeKonnektorPassword":
                                (jsonResult, SendEmail) = await changeKonnektorPassword(_dbcontext, Ereignis);
                                break;

                            case "GetOperatingStatistics":
                                (jsonResult, SendEmail) = await GetOperatingStatistics(_dbcontext, Ereignis);
                                break;

                            case "BatteryStatus":
                                (jsonResult, SendEmail) = await BatteryStatus(_dbcontext, Ereignis);
                                break;

                            case "ExecuteConfigurationScript":
                                (jsonResult, SendEmail) = await ExecuteConfigurationScript(_dbcontext, Ereignis);
                                break;

                            case "SyncTMSKontexte":
                                (jsonResult, SendEmail) = await SyncTMSKontexte(_dbcontext, Ereignis);
                                break;

                            default:
                                Log.Error("MonitoringServiceController => Ereignis {Ereignis} nicht implementiert.", Ereignis.Ereignis.Ereignisname);
                                stopwatch.Stop();
                                // Returns before any scheduling fields are written, so the stored
                                // NextExecution is unchanged. The finally block still runs but
                                // logs nothing, because the result has no Event.
                                return;
                        }

                        stopwatch.Stop();

                        Log.Information($"MonitoringServiceController => Ereignis \"{Ereignis.Ereignis.Ereignisname}\" Dauer={stopwatch.ElapsedMilliseconds}ms");


                        // The total report counts only runs whose handler set an Event with a
                        // Status.
                        if (jsonResult.Event != null && jsonResult.Event.Status != null)
                        {
                            await MakeEntryInEventReport(_dbcontext, Ereignis, jsonResult.Event.Status == "NOK");
                        }

                        DateTime LastExecution = Ereignis.NextExecution;

                        //Event-Object neu laden, da in der verbleibenden Zeit zur Ausführung evtl. von der GUI noch die Wartungsmodus geändert wurde.
                        //Wurde zB Wartungsmodus eingeschaltet, kann das anhand des Object nicht neu entschieden werden.
                        _dbcontext.Entry(Ereignis).Reload();

                        // Set after the reload so that it survives; LastExecution is taken back by
                        // the duration to approximate the start time.
                        Ereignis.LastExecutionDuration = (int)stopwatch.Elapsed.TotalMilliseconds;
                        Ereignis.LastExecution = DateTime.Now.AddMilliseconds(-Ereignis.LastExecutionDuration.Value);
                    }
                    else
                    {
                        // Out-of-window runs only log a warning; the schedule below still moves
                        // forward.
                        Log.Warning($"MonitoringServiceController => Ereignisaktion \"{Ereignis.Aktionsname}\" war außerhalb des Zeitfensters. Geplante Ausführung: {Ereignis.NextExecution}, Konfiguriertes Zeitfenster: {getWochentage(Ereignis.DaysOfWeek)} => {Ereignis.WindowOfDayStart} - {Ereignis.WindowOfDayEnd}");
                    }

                    //=========================      nächstes ExVec setzen      ==============
                    //nächste Ausführung LASTEXECUTION + Interval (unabhängig von Zeitfenster)                
                    DateTime nextexecution = currentdatetime.AddMinutes(Convert.ToInt32(Ereignis.ExecutionPeriodInMin));

                    //Nächste Ausführung im Zeitfenster?
                    Ereignis.NextExecution = getNextExecution(Ereignis,nextexecution);

                    // Clears the flag so a forced run happens once; the next cycle again honours
                    // the window.
                    Ereignis.ForceExecution = false;

                    if (jsonResult.Event != null && jsonResult.Event.Status != null)
                    {
                        // The error time changes only on NOK; an OK result keeps the previous
                        // error time.
                        if (jsonResult.Event.Status == "NOK") Ereignis.LastExecutionErrorTime = DateTime.Now;
                    }

                    // Cleared here and persisted by the same SaveChangesAsync as the new schedule.
                    Ereignis.InExecution = false;

                    
                    // With no NextWarning yet, the mail goes out and NextWarning becomes
                    // NextExecution. Without a WarningPeriodInMin, every failing run sends a mail.
                    // With a period of 60 minutes and a last warning at 10:00, a failure at 10:30
                    // is suppressed, and a failure at 11:05 sends the mail and moves NextWarning
                    // to 12:05.
                    if (SendEmail)
                    {
                        //wenn schon im Fehler
                        if (Ereignis.NextWarning.HasValue)
                        {
                            if (Ereignis.WarningPeriodInMin.HasValue)
                            {
                                //JETZT GESENDET
                                if (DateTime.Compare(Ereignis.NextWarning.Value, DateTime.Now) <= 0)
                                {
                                    Ereignis.LastWarning = DateTime.Now;
                                    Ereignis.NextWarning = Ereignis.LastWarning.Value.AddMinutes(Convert.ToInt32(Ereignis.WarningPeriodInMin));
                                } else
                                {                                
                                    //keine e-Mail senden, da bereits vor Fehlerhaveniv gesendet
                                    SendEmail = false;
                                }

                                //NextExcecution <= Nextwarning
                                if (DateTime.Compare(Ereignis.NextWarning.Value, Ereignis.NextExecution) < 0)
                                {
                                    // NextWarning is never left earlier than NextExecution: with a
                                    // 5-minute warning period and a 15-minute execution period, it
                                    // is raised to the next execution.
                                    Ereignis.NextWarning = Ereignis.NextExecution;
                                }

                            }
                            else
                            {
                                //NextWarning = NextExecution, da Fehleralarm immer gesendet wird
                                Ereignis.NextWarning = Ereignis.NextExecution;
                            }
                        }
                        else
                        {
                            //keine NextWarning da bisher immer OK | einmalig melden
                            Ereignis.NextWarning = Ereignis.NextExecution;
                        }
                    }
                    else
                    {
                        //keine e-Mail
                        //Prüfen, ob NextExecution von NextWarning zu früh ansteht, dann setzen        
                        
                        if (Ereignis.WarningPeriodInMin.HasValue)
                        {
                            //EMail-Warten gesetzt
                            if (Ereignis.LastWarning.HasValue)
                            {
                                //Prüfung nach letztem Fehler inkl. Fehlerhaveniv
                                DateTime PossibleNextWarning = Ereignis.LastWarning.Value.AddMinutes(Convert.ToInt32(Ereignis.WarningPeriodInMin));
                                // With a last warning at 10:00 and a 60-minute period, NextWarning
                                // is 11:00 when the next execution is 10:15, but 11:30 when the
                                // next execution is 11:30.
                                if (DateTime.Compare(PossibleNextWarning, Ereignis.NextExecution) < 0)
                                {
                                    //erstes Warting zu früh, setze auf Zeit nach nextExecution
                                    Ereignis.NextWarning = Ereignis.NextExecution; ;
                                } else
                                {
                                    //Prüfung nach JETZT inkl. Fehlerhaveniv
                                    Ereignis.NextWarning = PossibleNextWarning;
                                }
                            }
                            else
                            {
                                //noch nie eine Warung gesendet
                                //End-W= Next-X
                                Ereignis.NextWarning = Ereignis.NextExecution;
                            }

                        }
                        else
                        {
                            //keine Fehlerhaltung konfiguriert
                            //End-W= Next-X
                            Ereignis.NextWarning = Ereignis.NextExecution;
                        }
                    }

                    // A single SaveChangesAsync writes the new schedule, the cleared flags, the
                    // warning times and the reloaded values.
                    _dbcontext.Ereignisaktion.Update(Ereignis);
                    await _dbcontext.SaveChangesAsync();
                    //=============================

                }
                catch (Exception ex)
                {
                    // Exceptions from the handler or from saving are logged by message only; the
                    // history and e-mail steps below still run with whatever result was set.
                    Log.Error("MonitoringServiceController => Bei Ausführung Ereignis \"{Ereignis}\" ist folgender Fehler aufgetreten: {ergebnis}", Ereignis.Ereignis.Ereignisname, ex.Message);
                }
                finally
                {
                    // The outcome line is logged only when a handler produced an Event.
                    if (jsonResult.Event != null)
                    {
                        Log.Information("MonitoringServiceController => Ereignis \"{Ereignis}\" mit Ergebnis {Ergebnis} ausgeführt.", Ereignis.Ereignis.Ereignisname, jsonResult.Event?.Status);
                    }
                }

                //=====================================




                string dbresult = JsonSerializer.Serialize(jsonResult, _jsonOptions);

                //---------------------
                Ereignishistorie? history = null;

                // History is written only for a serialized result that is not empty and not "{}";
                // a null history also prevents any e-mail below.
                if (dbresult != null && dbresult != "" && dbresult != "{}")
                {

                    history = await LogHistorieAsync(
                        _dbcontext,
                        Ereignis.EreignisaktionId,
                        jsonResult.Event.Status,
                        dbresult);
                }

                //E-Mail senden
                if ((history != null) && SendEmail && Ereignis.Emails != null && Ereignis.Emails != "")
                {
                    //Event-Senden von E-Mails im Monitoring-Dienst
                    string eventSendAttachmentJson = await Parameters.GetParameter(_dbcontext, "MonitorSendAttachmentJson", "false", "false");
                    // Both attachment parameters are compared against the exact lowercase strings
                    // "true" and "false".
                    string eventSendAttachmentHtml = await Parameters.GetParameter(_dbcontext, "MonitorSendAttachmentHtml", "true", "true");

                    string EventFileName = "Event_" + Ereignis.Ereignis.Ereignisname;
                    // The same attachment list and body are sent to every recipient.
                    List<AttachmentFile> attachment = new List<AttachmentFile>();

                    //two replacements for email later
                    string bodyofemail = "Sie erhalten folgenden JSON-Report zum Ereignis \"" + Ereignis.Ereignis.Ereignisname + "\":<br/> " + jsonResult.Event.Status;

                    // The JSON attachment is the stored history text, and the body changes to a
                    // note pointing at the attachments.
                    if (eventSendAttachmentJson == "true")
                    {
                        attachment.Add(new AttachmentFile { content = System.Text.Encoding.UTF8.GetBytes(history.EreignisergebnisInJson), FName = EventFileName + ".json" });
                        bodyofemail = $"Die Reports zum Ereignis \"{Ereignis.Ereignis.Ereignisname}\" finden Sie in den Attachments {EventFileName} im HTML- und/oder JSON-Format.";
                    }
                    if (eventSendAttachmentHtml == "true")
                    {
                        // The HTML report is built from the stored history text after it is parsed
                        // again; when both options are on, the mail carries both attachments.
                        JSONEventResult? JSONResult = JsonSerializer.Deserialize<JSONEventResult>(history.EreignisergebnisInJson);
                        string message = Report.GetJsonReport(JSONResult, "Ereignisbericht zum Ereignis \"" + JSONResult.Event.EventName + "\" am " + JSONResult.Event.EventTimeStamp.ToString("dd.MM.yyyy HH:mm"));

                        attachment.Add(new AttachmentFile { content = System.Text.Encoding.UTF8.GetBytes(message), FName = EventFileName + ".html" });
                        bodyofemail = $"Die Reports zum Ereignis \"{JSONResult.Event.EventName}\" finden Sie in den Attachments {EventFileName} im HTML- und/oder JSON-Format.";
                    }

                    //CleanMail
                    if (eventSendAttachmentHtml == "false" && eventSendAttachmentJson == "false")
                    {
                        // Only when both options are exactly "false" does the body become the
                        // clean-mail report without attachments; any other spelling keeps the
                        // initial body with the status.
                        JSONEventResult? JSONResult = JsonSerializer.Deserialize<JSONEventResult>(history.EreignisergebnisInJson);
                        bodyofemail = Report.GetCleanMailReport(JSONResult, "Ereignisbericht zum Ereignis \"" + JSONResult.Event.EventName + "\" am " + JSONResult.Event.EventTimeStamp.ToString("dd.MM.yyyy HH:mm"));
                    }

                    string[] eventemails = Ereignis.Emails.Split(new string[] { "\r\n", "\n", "\r", " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);

                    try
                    {
                        // The try surrounds the whole loop, so a failed send ends the loop, and
                        // later addresses in the list get no mail in that run.
                        foreach (string email in eventemails)
                        {
                            await _emailSender.SendEmailAsync("TMS-Nutzer", email.Trim(), "TMS Monitor-Service: " + Ereignis.Aktionsname + "_" + Ereignis.Ereignis.Ereignisname, bodyofemail, attachment);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("MonitoringServiceController => Ausführen Ereignis {Ereignis} mit Fehler beim E-Mail-Versand: {message}", Ereignis.Ereignis.Ereignisname, e.Message);
                    }
                }
            }

        }

        /// <summary>
        /// Performs one scheduling pass: every due action is executed in sequence using one scope
        /// and one context.
        /// </summary>
        private async Task ScheduleWorker()
        {
            List<Ereignisaktion> events;
            try
            {
                var _scope = _serviceScopeFactory.CreateScope();
                var _dbcontext = _scope.ServiceProvider.GetService<TMSContext>();

                // Old history is pruned before the due actions are loaded.
                await DeleteMonitoringLogs(_dbcontext);

                //alle Ereignisse suchen und ausführen, NextExecution < Now
                DateTime now = DateTime.Now;

                // Due means active with a NextExecution at or before the captured now, oldest
                // first. Mandant, Ereignis and Gruppe are included because executeProcess and the
                // handlers read Ereignis.Ereignis.Ereignisname and Typ.
                events = await _dbcontext.Ereignisaktion
                     .Include(e => e.Mandant)
                     .Include(e => e.Ereignis)
                     .Include(e => e.Gruppe)
                     .Where(e => e.Aktiv == true)
                     .Where(e => DateTime.Compare(e.NextExecution, now) <= 0)
                     .OrderBy(e => e.NextExecution)

                     .ToListAsync();

                if (events.Count > 0)
                {
                    foreach (var ereignis in events)
                    {
                        //durchsuche nach Packagelizenz für Konnektor-Ereignisaktionen
                        (int mValue, int iValue) liz = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _dbcontext, "Konnektor");

                        // The license is checked for each action inside the loop. When both values
                        // are zero, a Konnektor-type action is deleted from the database instead
                        // of being run.
                        if ((liz.mValue == 0 && liz.iValue == 0) && 
                            (ereignis.Ereignis.Typ == "Konnektor")
                            )
                        {
                            _dbcontext.Ereignisaktion.Remove(ereignis);
                            await _dbcontext.SaveChangesAsync();
                        }
                        else
                        {
                            // InExecution is saved before the run so the database shows the action
                            // as busy while it executes.
                            ereignis.InExecution = true;
                            _dbcontext.Ereignisaktion.Update(ereignis);
                            await _dbcontext.SaveChangesAsync();
                            // Actions run one after another; each awaits the previous one's
                            // completion.
                            await this.executeProcess(_dbcontext, ereignis);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception here ends the whole pass, and only the innermost exception's
                // message is logged.
                Log.Error("MonitoringServiceController => {Fehler}", e.GetBaseException().Message);
            }
        }

    }
}
