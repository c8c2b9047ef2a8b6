/*
 * Checks whether each card terminal in an event action's group, across the mandant and its
 * sub-mandants, currently holds a session with its Konnektor. It then compares each reading with
 * the newest status stored in that action's event history and writes a terminal log entry on any
 * change, steady state or error. Cherry and Worldline terminals are queried through different
 * device-info calls, and each vendor has its own rule for "connected". The per-terminal results
 * are gathered into one event result, returned with a flag that tells the caller whether to
 * notify.
 */
using System.Net.NetworkInformation;
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using BRIRENEX.Backup;

using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Services;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : BackgroundService
    {
        /// <summary>
        /// The boolean in the tuple is true when any terminal changed state, stayed disconnected,
        /// could not be queried, or the group is empty, and also when an exception aborts the loop;
        /// only steady "connected" readings leave it false.
        /// </summary>
        private async Task<(JSONEventResult? result, bool isNotification)> MonitoringKonnektorConnectivityStatus(TMSContext? _dbcontext, Ereignisaktion ereignisaktion)
        {
            bool jsonChanges = false;
            List<JSONCardTerminal> cardterminalstatuslist = new List<JSONCardTerminal>();

            // The list starts with the action's own mandant and is then extended with its
            // sub-mandants, so terminals of child mandants in the same group are checked too.
            List<int> mids = new List<int>() { ereignisaktion.Mandant.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext!, mids, ereignisaktion.Mandant.MandantId);

            // select all card terminals of the mandant and its sub-mandants
            var kartenterminalen = await _dbcontext!.KartenterminalGruppe
                .Include(g => g.Kartenterminal)
                .Include(g => g.Gruppe)
                .Where(e => mids.Contains(e.Kartenterminal!.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
                .Select(g => g.Kartenterminal)
                .ToListAsync();
            // An empty group skips all device queries and produces a single placeholder entry in
            // the else branch below.
            if (kartenterminalen.Count > 0)
            {
                // Any exception inside the loop, including a failed history query or
                // deserialization, discards every status collected so far and returns only an
                // error result.
                try
                {
                    // get event history
                    List<Ereignishistorie>? eventhistory = await _dbcontext!.Ereignishistorie
                                                                            .Where(h => h.EreignisaktionId == ereignisaktion.EreignisaktionId)
                                                                            .OrderByDescending(h => h.EreignishistorieId)
                                                                            .ToListAsync();

                    foreach (var kartenterminal in kartenterminalen)
                    {
                        // Each terminal gets its own protocol writer over the shared context; it
                        // is only used when a log message results.
                        KartenterminalProtokoll kartenterminalprotokoll = new KartenterminalProtokoll(_dbcontext);
                        JSONCardTerminalKonnectorConnectivityStatus jsonstatus = new JSONCardTerminalKonnectorConnectivityStatus();
                        string? hint = null;
                        string? logmessage = null;
                        string? error = null;

                        // For a manufacturer matching neither provider, no query runs and error
                        // stays null, so the terminal is evaluated with jsonstatus left at its
                        // defaults.
                        if (kartenterminal!.Hersteller == MACAddress.getProviderCherry())
                        {
                            CTAPIDeviceInformationResponse response = await CherryKTAttributes.getDeviceInfo(kartenterminal!.IpAdresse!, kartenterminal!.Benutzer!, kartenterminal!.Passwort!, 5000);
                            error = response.error;
                            if (error == null)
                            {
                                // A Cherry terminal counts as connected whenever it reports any
                                // non-empty SICCT peer IP, and that IP is kept as the Konnektor
                                // address.
                                jsonstatus.Verbunden = !String.IsNullOrEmpty(response.sicctPeerIp);
                                jsonstatus.KonnektorIp = response.sicctPeerIp;
                            }
                        }
                        else if (kartenterminal!.Hersteller == MACAddress.getProviderWorldline())
                        {
                            OrgaCTAPIDevicePropertyList response = await OrgaKTAttributes.getDeviceInfo(kartenterminal!.IpAdresse!, kartenterminal!.Benutzer!, kartenterminal!.Passwort!, 5000);
                            error = response.errormessage;
                            if (error == null)
                            {
                                var tls = response.tls_connction_status;
                                var sicct = response.sicct_session_status;
                                // A Worldline terminal counts as connected only if both status
                                // strings match exactly; the raw values are kept in
                                // Verbindungsstatus for display.
                                jsonstatus.Verbunden = tls == "SICCT open" && sicct == "OpenControl";
                                jsonstatus.Verbindungsstatus = "TLS: " + tls + ", SICCT Session: " + sicct;
                            }
                        }

                        if (error == null)
                        {
                            // The history is ordered newest first, so this finds the latest stored
                            // status for this terminal's SICCT name. Entries written after a
                            // failed query carry no connectivity status and are skipped, so the
                            // comparison is always against the last successful reading.
                            var statusLast = eventhistory
                                             .Select(log => JsonSerializer.Deserialize<JSONEventResult>(log.EreignisergebnisInJson!))
                                             .Where(result => result != null
                                                           && result.Event != null
                                                           && result.EventResult != null)
                                             .SelectMany(result => result!.EventResult!)
                                             .Where(status => status!.CardTerminalName == kartenterminal!.SICCTName)
                                             .Where(status => status!.KonnektorConnectivityStatus != null)
                                             .FirstOrDefault();

                            // With no earlier reading, the previous state counts as disconnected,
                            // so the first connected reading is treated as a reconnection and sets
                            // jsonChanges.
                            bool verbunden = statusLast?.KonnektorConnectivityStatus?.Verbunden ?? false;
                            // Wenn noch kein Zeitpunkt im Gruppenstatus vorhanden ist, dann den aktuellen Zeitpunkt verwenden
                            var zeitpunktStatusLast = (statusLast?.KonnektorConnectivityStatus?.Zeitpunkt == null) ? DateTime.Now : statusLast?.KonnektorConnectivityStatus?.Zeitpunkt;
                            // Zeitpunkt marks since when the current state holds. If the terminal
                            // was connected at 08:00 and is still connected, 08:00 is kept; any
                            // transition stamps the current time.
                            if (verbunden == true && jsonstatus.Verbunden == true)
                            {
                                jsonstatus.Zeitpunkt = zeitpunktStatusLast;
                                hint = "Das Kartenterminal ist mit dem Konnektor verbunden.";
                                logmessage = "GetKonnektorConnectivityStatus => " + hint;
                            }
                            else if (verbunden == false && jsonstatus.Verbunden == true)
                            {
                                // Disconnected before and connected now: the timestamp restarts
                                // and the caller is told of the recovery.
                                jsonstatus.Zeitpunkt = DateTime.Now;
                                hint = "Das Kartenterminal hat die Verbindung zum Konnektor wieder aufgenommen.";
                                logmessage = "GetKonnektorConnectivityStatus => " + hint;
                                jsonChanges = true;
                            }
                            else if (verbunden == true && jsonstatus.Verbunden == false)
                            {
                                // Connected before and disconnected now: the message goes into
                                // Exception rather than Hint, marking the entry as a failure.
                                jsonstatus.Zeitpunkt = DateTime.Now;
                                error = "Das Kartenterminal hat die Verbindung zum Konnektor verloren.";
                                logmessage = "GetKonnektorConnectivityStatus => " + error;
                                jsonChanges = true;
                            }
                            else if (verbunden == false && jsonstatus.Verbunden == false)
                            {
                                // Still disconnected keeps the original loss time but still sets
                                // jsonChanges, so this state is reported on every run.
                                jsonstatus.Zeitpunkt = zeitpunktStatusLast;
                                error = "Das Kartenterminal hat keine Verbindung zum Konnektor.";
                                logmessage = "GetKonnektorConnectivityStatus => " + error;
                                jsonChanges = true;
                            }

                            // The entry carries either a hint (connected) or an exception text
                            // (disconnected), together with the connectivity status that later
                            // runs read back at the lookup above.
                            cardterminalstatuslist.Add(new JSONCardTerminal()
                            {
                                CardTerminalName = kartenterminal!.SICCTName,
                                IPAddress = kartenterminal.IpAdresse,
                                MACAddress = kartenterminal.MacAdresse,
                                KonnektorConnectivityStatus = jsonstatus,
                                Hint = hint,
                                Exception = error
                            });
                        }
                        else
                        {
                            // insert a new log entry when any error occurs
                            logmessage = error;
                            // Failed queries produce an entry without a connectivity status, so
                            // they never replace the last known state for later comparisons.
                            cardterminalstatuslist.Add(new JSONCardTerminal()
                            {
                                CardTerminalName = kartenterminal!.SICCTName,
                                IPAddress = kartenterminal.IpAdresse,
                                MACAddress = kartenterminal.MacAdresse,
                                Exception = error
                            });
                            jsonChanges = true;
                            logmessage = error;
                        }

                        // insert a new log entry when any error or status changes occurs
                        if (logmessage != null)
                        {
                            // This runs whenever a message was set, which includes the steady
                            // connected case, so a log line is written on each run for most
                            // terminals.
                            await kartenterminalprotokoll.Schreibe(kartenterminal!.KartenterminalId, nameof(MonitoringServiceController), logmessage!);
                        }

                        kartenterminalprotokoll = null;
                        jsonstatus = null;
                        hint = null;
                        logmessage = null;
                    }
                }
                catch (Exception ex)
                {
                    // The error result replaces all per-terminal entries and always requests a
                    // notification.
                    return (GetErrorMessage(ereignisaktion, ex.Message), true);
                }
            }
            else
            {
                // The group name comes from the loaded navigation if present, otherwise from a
                // database lookup, and falls back to an empty string if the group no longer
                // exists.
                string grp = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext!.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                string clmsg = $"Derzeit sind keine Kartenterminals in dieser Gruppe {grp} enthalten.";
                string hint = $"Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe {grp} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                // The placeholder entry has no terminal name or address; it only carries the
                // instruction to add terminals and the reason.
                cardterminalstatuslist.Add(SetCardTerminalStatus(Hint: hint, Exception: clmsg));
                jsonChanges = true;
            }

            // All collected terminal entries are combined into one event result for the action,
            // and jsonChanges decides whether the caller treats it as a notification.
            JSONEventResult jsonstatusAll = SetEventResult(ereignisaktion, null, cardterminalstatuslist);
            return (jsonstatusAll, jsonChanges);
        }
    }
}
