/*
 * A hosted background service wakes once per second and asks EventProcessStopped whether
 * monitoring is paused; if it is not, it awaits ScheduleWorker. The other methods are helpers. One
 * gathers a mandant's descendants from the database. One packs terminal, connector and card
 * results into a JSONEventResult with an OK/NOK status. One pings addresses concurrently. Others
 * read Ereignishistorie rows, deserialize their stored JSON, pick out the entries for one card
 * terminal (by MAC address) or one connector (by Bezeichnung), and count the entries that report a
 * failed connection.
 */
using System.Net.NetworkInformation;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using Microsoft.EntityFrameworkCore;
using Serilog;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : BackgroundService
    {
        /// <summary>
        /// Stored from the constructor; the helpers in this class receive their TMSContext as a
        /// parameter rather than taking it from a field.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;

        private readonly EmailSender _emailSender;

        private readonly JsonSerializerOptions _jsonOptions;

        private readonly IConfiguration _configuration;

        private readonly IWebHostEnvironment _env;

        public MonitoringServiceController(IServiceScopeFactory serviceScopeFactory,
                                           EmailSender emailsender,
                                           IConfiguration configuration,
                                           IWebHostEnvironment env)
        {
            _emailSender = emailsender;

            _jsonOptions = new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                WriteIndented = true,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.All)
            };

            _serviceScopeFactory = serviceScopeFactory;
            _configuration = configuration;
            _env = env;
        }

        /// <summary>
        /// Hintergrunddienst
        /// </summary>
        /// <param name="stoppingToken"></param>
        /// <returns></returns>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using PeriodicTimer timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            // When the host cancels stoppingToken, WaitForNextTickAsync throws
            // OperationCanceledException, which ends the loop through the catch below.
            try
            {
                // The counter limits log output. It starts at 1, so the first running tick logs
                // "Started" once and sets it to 0. On a stopped tick with counter 0 or 1, it
                // warns, sets 61, and then decrements to 60. It then counts down on later stopped
                // ticks, so the warning repeats about every 60 ticks (roughly a minute). When the
                // pause ends, any positive counter triggers one "Started" log.
                int counter = 1;
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    // Each tick awaits its work before waiting for the next tick, so runs never
                    // overlap. A slow ScheduleWorker call delays the next check instead of queuing
                    // extra runs.
                    bool stop = await EventProcessStopped();

                    if (stop)
                    {
                        if (counter <= 1)
                        {
                            Log.Warning("MonitoringServiceController => Temporarily stopped by Event-Monitor!");

                            counter = 61;
                        }
                        counter--;
                    }
                    else
                    {
                        if (counter > 0)
                        {
                            Log.Information("MonitoringServiceController => Started");

                            counter = 0;
                        }

                        await ScheduleWorker();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Information("MonitoringServiceController => Stopped");

                return;
            }
        }

        /// <summary>
        /// Erhalten der SubMandantenliste
        /// </summary>
        /// <param name="subManIds"></param>
        /// <param name="mid"></param>
        /// <returns></returns>
        private async Task<List<int>> ErhalteSubMandantenListe(TMSContext _dbcontext, List<int> subManIds, int mid)
        {
            // This walks the tree depth-first and appends each child before that child's own
            // descendants. For example, with mid 1, children 2 and 3, and 4 under 2, it appends 2,
            // 4, 3. The starting mid is not added, and the caller's list is filled in place as
            // well as returned.
            TerminalManagementsystem.Models.Mandant[] submandant_list = await _dbcontext.Mandant.Where(m => m.ParentMandantId == mid).ToArrayAsync();
            foreach (TerminalManagementsystem.Models.Mandant submandant in submandant_list)
            {
                subManIds.Add(submandant.MandantId);
                subManIds = await ErhalteSubMandantenListe(_dbcontext, subManIds, submandant.MandantId);
            }
            return subManIds;
        }

        /// <summary>
        /// Setzt die Eregnisaktionsergebnisse
        /// </summary>
        /// <param name="ereignisaktion"></param>
        /// <param name="ereignisparameter"></param>
        /// <param name="Eventresults"></param>
        /// <param name="KonnektorEventResult"></param>
        /// <param name="KartenEventResult"></param>
        /// <returns></returns>
        private JSONEventResult SetEventResult(Ereignisaktion ereignisaktion, Ereignisparameter ereignisparameter, List<JSONCardTerminal> Eventresults = null, List<JSONKonnektor> KonnektorEventResult = null, List<JSONCard> KartenEventResult = null)
        {
            // This counts the entries carrying an Exception across all three lists; null lists add
            // nothing. For example, two terminals, one of them with an Exception, and no other
            // lists give count 1, so the status becomes "NOK".
            int count = 0;
            if (Eventresults != null)
            {
                count += Eventresults.Where(j => j.Exception != null).Count();
            }
            if (KartenEventResult != null)
            {
                count += KartenEventResult.Where(j => j.Exception != null).Count();
            }
            if (KonnektorEventResult != null)
            {
                count += KonnektorEventResult.Where(j => j.Exception != null).Count();
            }

            string status = "OK";
            if (count > 0)
            {
                status = "NOK";
            }

            // Ereignis, Mandant and Gruppe on the action are dereferenced directly, so they must
            // be loaded and non-null. The timestamp is local time from DateTime.Now.
            JSONEventProperty eventProperty = new JSONEventProperty()
            {
                Actionname = ereignisaktion.Aktionsname,
                EventName = ereignisaktion.Ereignis.Ereignisname,
                EventTimeStamp = DateTime.Now,
                EventUser = $"Terminalmanagement Monitor-Prozess",
                Mandant = ereignisaktion.Mandant.Mandantenname,
                Gruppenname = ereignisaktion.Gruppe.Gruppenname,
                EventParameter = ereignisaktion?.Parameterwert,
                EventParameterName = ereignisparameter?.KurzeBeschreibung,
                EventDescription = ereignisaktion.Ereignis.Beschreibung,
                Status = status
            };

            // The lists are attached exactly as passed, so any of them may be null in the result.
            JSONEventResult eventResult = new JSONEventResult()
            {
                Event = eventProperty,
                EventResult = Eventresults,
                KonnektorEventResult = KonnektorEventResult,
                CardEventResult = KartenEventResult
            };

            return eventResult;
        }

        /// <summary>
        /// Ping einerList von IP Adressen
        /// </summary>
        /// <param name="theListOfIPs"></param>
        /// <returns></returns>
        private async Task<List<PingReply>> PingAsync(List<System.Net.IPAddress> theListOfIPs)
        {
            // All pings start at once, each with a 500 ms timeout, and are awaited together. Only
            // replies with Success status are returned; unreachable addresses are dropped. An
            // empty input gives an empty list.
            var pingerTasks = theListOfIPs.Select(ip => new System.Net.NetworkInformation.Ping().SendPingAsync(ip, 500));
            var results = await Task.WhenAll(pingerTasks);

            return results.Where(r => r.Status == IPStatus.Success).ToList();
        }

        /// <summary>
        /// HistorienListe mit den zufälligen Ergebnissen in der Property (Eventresults) z.B. Kartenterminalname = XY, Manufactor= XYZ
        /// </summary>
        /// <param name="histories"></param>
        /// <param name="kartenterminal"></param>
        /// <returns></returns>
        public List<JSONCardTerminal> GetFilteredHistories(List<Ereignishistorie> histories, Kartenterminal kartenterminal = null, BRIRENEX.Konnektor.Models.KonnektorKartenterminal konnektorKartenterminal = null)
        {
            List<JSONCardTerminal> results = new List<JSONCardTerminal>();

            // The MAC address comes from kartenterminal if it has one, otherwise from
            // konnektorKartenterminal. If neither yields a non-empty value, no history is
            // examined.
            if (string.IsNullOrEmpty(kartenterminal?.MacAdresse ?? konnektorKartenterminal?.MACAddress))
            {
                return results;
            }

            foreach (Ereignishistorie history in histories)
            {
                // Passing null options means default serializer settings are used. Each history
                // row contributes at most one entry (its first MAC match), in the order the rows
                // were given.
                JSONEventResult jSONEventResult = System.Text.Json.JsonSerializer.Deserialize<JSONEventResult>(history.EreignisergebnisInJson, (System.Text.Json.JsonSerializerOptions)null);
                if (jSONEventResult != null && jSONEventResult.EventResult != null)
                {
                    JSONCardTerminal jSONCardTerminal = jSONEventResult.EventResult.Where((JSONCardTerminal l) => l.MACAddress == (kartenterminal?.MacAdresse ?? konnektorKartenterminal?.MACAddress)).FirstOrDefault();
                    if (jSONCardTerminal != null)
                    {
                        results.Add(jSONCardTerminal);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Letztes Terminal in der Historie
        /// </summary>
        /// <param name="histories"></param>
        /// <param name="kartenterminal"></param>
        /// <returns></returns>
        public JSONCardTerminal GetLastHistory(List<Ereignishistorie> histories, Kartenterminal kartenterminal = null, BRIRENEX.Konnektor.Models.KonnektorKartenterminal konnektorKartenterminal = null)
        {
            JSONCardTerminal result = null;

            // Same MAC selection as in GetFilteredHistories. If there is no MAC address, the
            // result stays null.
            if (!string.IsNullOrEmpty(kartenterminal?.MacAdresse ?? konnektorKartenterminal?.MACAddress))
            {
                // Rows are scanned newest first by Timestamp. The first row containing an entry
                // for this MAC address supplies the result, and later-matching older rows are
                // ignored.
                foreach (Ereignishistorie history in histories.OrderByDescending(h => h.Timestamp))
                {
                    JSONEventResult jSONEventResult = System.Text.Json.JsonSerializer.Deserialize<JSONEventResult>(history.EreignisergebnisInJson, (System.Text.Json.JsonSerializerOptions)null);
                    if (jSONEventResult != null && jSONEventResult.EventResult != null)
                    {
                        JSONCardTerminal jSONCardTerminal = jSONEventResult.EventResult.Where((JSONCardTerminal l) => l.MACAddress == (kartenterminal?.MacAdresse ?? konnektorKartenterminal?.MACAddress)).FirstOrDefault();
                        if (jSONCardTerminal != null)
                        {
                            result = jSONCardTerminal;
                            break;
                        }

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Holt die historischen Ereignisse für das EreignisaktionId
        /// </summary>
        /// <param name="_dbcontext"></param>
        /// <param name="ereigsnisAktionId"></param>
        /// <returns></returns>
        public async Task<List<Ereignishistorie>> GetHistories(TMSContext _dbcontext, int ereigsnisAktionId)
        {
            // This returns every history row for the action, without ordering. Callers that need
            // the newest entry sort it themselves, as the Last* methods do.
            return await _dbcontext.Ereignishistorie.Where(e => e.EreignisaktionId == ereigsnisAktionId).ToListAsync();
        }

        /// <summary>
        /// Berechnung der Fehleranzahl der Kartenterminals
        /// </summary>
        /// <param name="gefilterte_liste"></param>
        /// <returns></returns>
        public int CalculateErrorCount(List<JSONCardTerminal> gefilterte_liste)
        {
            // An entry counts as an error only when it has a Verbindungsstatus whose Connected
            // equals false. Entries without a status are not counted. A null or empty list gives
            // 0.
            return gefilterte_liste == null || !gefilterte_liste.Any() ? 0 : gefilterte_liste.Where(h => h.Verbindungsstatus != null).Where(h => h.Verbindungsstatus.Connected == false).Count();
        }

        /// <summary>
        /// Konnektor Hitorien mit zufälligen Properties
        /// </summary>
        /// <param name="histories"></param>
        /// <param name="konnektor"></param>
        /// <returns></returns>
        public List<JSONKonnektor> GetKonnektorFilteredHistories(List<Ereignishistorie> histories, BRIRENEX.Konnektor.Models.Konnektor konnektor)
        {
            var results = new List<JSONKonnektor>();

            // The IP address only serves as a guard here; matching below is done by
            // KonnektorBezeichnung against the connector's Bezeichnung.
            if (konnektor == null || string.IsNullOrEmpty(konnektor.IPAddress))
            {
                return results;
            }

            foreach (Ereignishistorie history in histories)
            {
                // The default serializer settings are used, the same as with null options above.
                JSONEventResult jSONEventResult = JsonSerializer.Deserialize<JSONEventResult>(history.EreignisergebnisInJson);
                if (jSONEventResult?.KonnektorEventResult != null)
                {
                    JSONKonnektor jSONCardTerminal = jSONEventResult.KonnektorEventResult.Where((JSONKonnektor l) => l.KonnektorBezeichnung == konnektor.Bezeichnung).FirstOrDefault();
                    if (jSONCardTerminal != null)
                    {
                        results.Add(jSONCardTerminal);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Letztes Konnektorerg. in der Historie
        /// </summary>
        /// <param name="histories"></param>
        /// <param name="konnektor"></param>
        /// <returns></returns>
        public JSONKonnektor GetKonnektorLastHistory(List<Ereignishistorie> histories, BRIRENEX.Konnektor.Models.Konnektor konnektor)
        {
            // Unlike the filtered variant, there is no guard here. konnektor must be non-null
            // whenever any row holds connector results, because the match reads its Bezeichnung.
            JSONKonnektor result = null;

            // Rows are scanned newest first. The first row with a connector entry of the same
            // Bezeichnung wins, and null is returned if none matches.
            foreach (Ereignishistorie history in histories.OrderByDescending(h => h.Timestamp))
            {
                JSONEventResult jSONEventResult = JsonSerializer.Deserialize<JSONEventResult>(history.EreignisergebnisInJson);
                if (jSONEventResult?.KonnektorEventResult != null)
                {
                    JSONKonnektor jsonkonnektor = jSONEventResult.KonnektorEventResult.Where(l => l.KonnektorBezeichnung == konnektor.Bezeichnung).FirstOrDefault();

                    if (jsonkonnektor != null)
                    {
                        result = jsonkonnektor;
                        break;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Konnektorereignisse holen nach EreignisaktionId
        /// </summary>
        /// <param name="_dbcontext"></param>
        /// <param name="ereigsnisAktionId"></param>
        /// <returns></returns>
        public async Task<List<Ereignishistorie>> GetKonnektorHistories(TMSContext _dbcontext, int ereigsnisAktionId)
        {
            // This is the same query as GetHistories; connector and terminal results are stored in
            // the same Ereignishistorie rows for an action.
            return await _dbcontext.Ereignishistorie.Where(e => e.EreignisaktionId == ereigsnisAktionId).ToListAsync();
        }

        /// <summary>
        /// LAN Fehleranzahl holen für den Konnektor
        /// </summary>
        /// <param name="gefilterte_liste"></param>
        /// <returns></returns>
        public int KonnektorCalculateLanStatusErrorCount(List<JSONKonnektor> gefilterte_liste)
        {
            // Only entries with an explicit LANStatus of false are counted; null statuses are
            // skipped. For example, LANStatus values false, null, true, false give 2.
            return gefilterte_liste == null || !gefilterte_liste.Any() ? 0 : gefilterte_liste.Where(h => h.Verbindungsstatus != null && h.Verbindungsstatus.LANStatus != null).Where(h => h.Verbindungsstatus.LANStatus == false).Count();
        }

        /// <summary>
        /// TI-Fehleranzahl holen für den Konnektor
        /// </summary>
        /// <param name="gefilterte_liste"></param>
        /// <returns></returns>
        public int KonnektorCalculateTIStatusErrorCount(List<JSONKonnektor> gefilterte_liste)
        {
            // Same rule as the LAN count, applied to TIStatus. Entries without Verbindungsstatus
            // or with a null TIStatus are ignored, and a null or empty list gives 0.
            return gefilterte_liste == null || !gefilterte_liste.Any() ? 0 : gefilterte_liste.Where(h => h.Verbindungsstatus != null && h.Verbindungsstatus.TIStatus != null).Where(h => h.Verbindungsstatus.TIStatus == false).Count();
        }

        /// <summary>
        /// SIS-Fehleranzahl holen für den Konnektor
        /// </summary>
        /// <param name="gefilterte_liste"></param>
        /// <returns></returns>
        public int KonnektorCalculateSISStatusErrorCount(List<JSONKonnektor> gefilterte_liste)
        {
            // Same rule as the LAN count, applied to SISStatus. For example, SISStatus values
            // true, false, null give 1.
            return gefilterte_liste == null || !gefilterte_liste.Any() ? 0 : gefilterte_liste.Where(h => h.Verbindungsstatus != null && h.Verbindungsstatus.SISStatus != null).Where(h => h.Verbindungsstatus.SISStatus == false).Count();
        }
    }
}
