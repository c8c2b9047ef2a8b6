/*
 * Runs as a hosted background service that periodically polls every connector record in the
 * database, refreshes its service directory data and then stores its VPN connection status and its
 * current operating states. ExecuteAsync ticks once per second, compares the due time from
 * getInterval with the clock and calls DoWork when it is due. An interval of zero or less pauses
 * polling, and the service then rechecks the license and interval about once a minute. Every run
 * first replaces the shared _dbcontext with one from a fresh scope, and all helpers read
 * parameters and entities through that field. Within DoWork, each connector takes one of two
 * paths: a vendor REST API when user and password are stored, otherwise an event service SOAP
 * query for each of its contexts.
 */
using EventService;
using KMMS.Connected_Services;
using KoCoConnector.APIModel;
using KoCoConnector.CAPIControllers;
using BRIRENEX.Connected_Services;
using BRIRENEX.Konnektor.Models;
using LizenzServer.Data;
using APISecunetConnector.APIModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using RiseConnector.APIModel;
using RiseConnector.CAPIControllers;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using ServiceDirectory;
using Serilog;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using TerminalManagementsystem.Data;
using SecunetConnectorAPI.CAPIControllers;

namespace TerminalManagementsystem.Controllers
{
    public class KonnektorBackgroundController : BackgroundService
    {
        /// <summary>
        /// A hosted service lives as long as the host, so it keeps the factory and creates new
        /// scopes to get fresh TMSContext instances instead of holding one context forever.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Shared by every method in the class and replaced before each run and each pause check,
        /// so entities tracked in one pass are not carried into the next.
        /// </summary>
        private TMSContext _dbcontext;  
        /// <summary>
        /// Passed to the license check in getInterval on every reload.
        /// </summary>
        private IConfiguration _configuration;

        public KonnektorBackgroundController(IServiceScopeFactory serviceScopeFactory, IConfiguration configuration)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _configuration = configuration;
            // Initial context so that getInterval can run before the first tick.
            _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using PeriodicTimer timer = new(TimeSpan.FromSeconds(1));
            try
            {
                // Serves two roles. In active mode it is a one-shot flag that lets "Started" be
                // logged once. In paused mode it is a countdown that triggers a reload every 60
                // ticks. Starting at 1 makes the first paused tick reload at once.
                int period = 1;
                // The first due time is now plus the interval, so the first DoWork happens only
                // after one full interval has passed. An interval of 0 means polling is switched
                // off.
                var (timeInterval, interval) = await getInterval();
                // When stoppingToken is cancelled, WaitForNextTickAsync throws
                // OperationCanceledException, which leaves the loop through the outer catch.
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    // A positive interval means polling is active; zero or negative means paused.
                    if (interval > 0)
                    {
                        // period is positive on entry and after a pause (the countdown leaves it
                        // above 0), so "Started" is logged once per switch into active mode.
                        if (period > 0)
                        {
                            Log.Information("KonnektorBackgroundController => Started");
                            period = 0;
                        }
                        // The run is due once the stored time is at or before now. Example: an
                        // interval of 300 loaded at 10:00:00 gives a due time of 10:05:00, and the
                        // first tick at or after that runs DoWork.
                        if (DateTime.Compare(timeInterval, DateTime.Now) <= 0)
                        {
                            // Disposing the old context and resolving one from a new scope makes
                            // each run read current data instead of entities cached by the
                            // previous run.
                            _dbcontext.Dispose();
                            _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();
                            try
                            {
                                // getInterval is called only after DoWork, so the next due time
                                // counts from the end of the run. A 40-second run with an interval
                                // of 300 starts the next run 340 seconds after this one began. The
                                // call also re-reads the license and the parameter, so changes
                                // take effect here.
                                await DoWork();
                                (timeInterval, interval) = await getInterval();
                            }
                            catch (Exception ex) when (ex is not OperationCanceledException)
                            {
                                // A failed run is only logged and the loop keeps going.
                                Log.Error("KonnektorBackgroundController => Fehler beim Durchlauf, Ursache: " + ex.GetBaseException().Message);
                                // On failure, the retry is scheduled one interval later using the
                                // previous interval, without re-reading the license or the
                                // parameter.
                                timeInterval = DateTime.Now.AddSeconds(interval);
                            }
                        }
                    } 
                    else
                    {
                        // The paused branch reloads only when the countdown has reached 1 or
                        // below. Coming from active mode, period is 0, so the first paused tick
                        // reloads immediately.
                        if (period <= 1)
                        {
                            // A fresh context is taken here too, so the license and parameter are
                            // read from current data.
                            _dbcontext.Dispose();
                            _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();
                            (timeInterval, interval) = await getInterval();
                            // "Paused" is logged only if the reload still yields no interval. If
                            // the interval is now positive, the next tick enters the active
                            // branch.
                            if (interval <= 0)
                            {
                                Log.Information("KonnektorBackgroundController => Paused because of KonnektorInterval <= 0");
                            }
                            // The value is 61 rather than 60 because the decrement below runs on
                            // this same tick, leaving 60 ticks until the next reload.
                            period = 60 + 1;
                        }
                        period--;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Reached through cancellation when the host shuts down.
                Log.Information("KonnektorBackgroundController => Stopped");
            }
        }

        /// <summary>
        /// Reads the KonnektorAPITimeout parameter with 30000 as the default. A null or non-numeric
        /// value keeps the default. It is read again for every connector, so each API client uses
        /// the value stored at that moment.
        /// </summary>
        private async Task<int> apiTimeout()
        {
            int konnektorApiTimeout = 30000;
            string? timeout = await Parameters.GetParameter(_dbcontext, "KonnektorAPITimeout", konnektorApiTimeout.ToString(), konnektorApiTimeout.ToString());
            if (int.TryParse(timeout, out int result))
            {
                konnektorApiTimeout = result;
            }
            return konnektorApiTimeout;
        }

        /// <summary>
        /// Interprets the value as milliseconds since the Unix epoch in UTC and returns it in local
        /// time. A value given in seconds would land a thousand times too close to the epoch.
        /// </summary>
        private DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        /// <summary>
        /// The cast to DateTimeOffset applies the local offset for Local or Unspecified kinds, so
        /// DateTime.Now becomes the true UTC millisecond count.
        /// </summary>
        private long DateTimeToUnixTimeStamp(DateTime time)
        {
            long unixTimeStamp = ((DateTimeOffset)time).ToUnixTimeMilliseconds();
            return unixTimeStamp;
        }

        // Parameter eines Errors in einen String schreiben
        private string parameterToString(Dictionary<string, string>? parameters)
        {
            // Builds "key = value;" for each entry and then drops the last semicolon. Example:
            // {a:1, b:2} gives "a = 1;b = 2". A null or empty dictionary gives "". Any entry
            // yields at least four characters, so a non-empty result is always trimmed.
            string msg = "";
            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    msg = $"{msg}{param.Key} = {param.Value};";
                }
                if (msg.Length > 2)
                {
                    msg = msg.Substring(0, msg.Length - 1);
                }
            }
            return msg;
        }


        /// <summary>
        /// Returns the next due time and the interval in seconds. When the license check reports 0
        /// for both values, it returns (now, 0), which pauses the loop. Otherwise it reads
        /// KonnektorProveInterval with "300" as the stored default. A null or unparsable value
        /// falls back to defaultValue (30), not 300. A stored value of 0 or less also pauses
        /// polling.
        /// </summary>
        private async Task<(DateTime, int)> getInterval(int defaultValue = 30)
        {
           int interval = defaultValue;
            (int isLizenz, int tpStatus) = await JWTLizenz.PackageLicenseParameter(_configuration, _dbcontext, "Konnektor");
            // Polling is switched off only when both returned values are 0; any other combination
            // continues to the interval parameter.
            if (isLizenz == 0 && tpStatus == 0)
            {
                return (DateTime.Now, 0);
            }
            string? strInterval = await Parameters.GetParameter(_dbcontext, "KonnektorProveInterval", "300", "300");
            if (strInterval != null && int.TryParse(strInterval, out int result))
            {
                interval = result;
            }
            DateTime timeInterval = DateTime.Now.AddSeconds(interval);
            return (timeInterval, interval);
        }

        /// <summary>
        /// Reads the two SOAP timeouts, then handles each connector in turn. For each one it loads
        /// certificates and credentials, refreshes and stores the service directory, and then
        /// updates the connection status and operating states. Errors are caught per step, so one
        /// failing connector does not stop the others.
        /// </summary>
        private async Task DoWork()
        {
            // The service directory timeout defaults to 1000, and an unparsable value keeps the
            // default.
            int sdstimeout = 1000;
            string? sds = await Parameters.GetParameter(_dbcontext, "SDSTimeout", sdstimeout.ToString(), sdstimeout.ToString());
            if (sds != null && int.TryParse(sds, out int sdsResult)) { sdstimeout = sdsResult; }

            // The timeout for event service calls defaults to 3000, and an unparsable value keeps
            // the default.
            int konnektorSoapTimeout = 3000;
            string? to = await Parameters.GetParameter(_dbcontext, "KonnektorSoapTimeout", konnektorSoapTimeout.ToString(), konnektorSoapTimeout.ToString());
            if (int.TryParse(to, out int soapTimeout))
            {
                konnektorSoapTimeout = soapTimeout;
            }

            
            // Both helpers are created once per run and hold this run's context, so the per-run
            // context swap must happen before DoWork.
            GetSDS getsds = new GetSDS(_dbcontext, "connector.sds");
            ResourceInformation resourceInfo = new ResourceInformation(_dbcontext);

            // Ordering by Bezeichnung keeps the processing order, and therefore the log order,
            // stable across runs.
            List<BRIRENEX.Konnektor.Models.Konnektor> konnektorList = await _dbcontext.Konnektor.OrderBy(k => k.Bezeichnung).ToListAsync();
            foreach (BRIRENEX.Konnektor.Models.Konnektor konnektor in konnektorList)
            {
                // Credentials for the service directory call, and later for each context's event
                // service call.
                X509Certificate2? clientCert = null;
                string? clientuser = null;
                string? clientpassword = null;
                string? info = null;
                // Becomes true only when the service directory update returns "OK", and it gates
                // the event service path further down.
                bool onlinestatus = false;

                X509Certificate2? konCert = null;
                // All client connections of this connector: the first one supplies the https
                // credentials, and later each context is matched against them.
                List<KonnektorClientConnection> verbindungen = await _dbcontext.KonnektorClientConnection.Where(v => v.KonnektorId == konnektor.KonnektorId).ToListAsync();
                try
                {
                    // Certificates are stored as base64 text. Bad base64 or certificate data
                    // throws, and the catch below skips the whole connector.
                    konCert = konnektor.KonnektorCert == null ? null : new X509Certificate2(Convert.FromBase64String(konnektor.KonnektorCert));
                    // A client certificate, user and password are used only when the service
                    // directory is reached over https, and they come from the first connection the
                    // query returned.
                    if (konnektor.HttpSDS == "https")
                    {
                        var clientVerbindung = verbindungen.FirstOrDefault();
                        if (clientVerbindung != null)
                        {
                            if (clientVerbindung.ClientCert != null)
                            {
                                clientCert = new X509Certificate2(Convert.FromBase64String(clientVerbindung.ClientCert));
                            }
                            clientuser = clientVerbindung.ClientUser;
                            clientpassword = clientVerbindung.ClientPasswort;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"KonnektorBackgroundController => Zertifikat beim Konnektor {konnektor.Bezeichnung} ungültig, Ursache: {ex.GetBaseException().Message}");
                    // Skips to the next connector without writing any status for this one.
                    continue;
                }


                try
                {
                    // The directory is fetched with the connector certificate, the optional client
                    // credentials and the SDS timeout, then passed straight on to be stored.
                    var connectorService = await getsds.Get(konnektor.IPAddress, konnektor.HttpSDS, konCert, clientCert, clientuser, clientpassword, sdstimeout);
                    string? result = await getsds.UpdateConnectorServices(connectorService, konnektor.KonnektorId);
                    if (result == "OK")
                    {
                        info = $"Die Aktualisierung der Konnektordaten erfolgte erfolgreich!";
                        onlinestatus = true;
                    }
                    else
                    {
                        info = $"Das ServiceDirectory des Konnektors \"{konnektor.Bezeichnung}\" konnte nicht ausgelesen werden.";
                    }
                    Log.Information($"KonnektorBackgroundController => Folgende Operation wurde durchgeführt: {info} und OnlineStatus: {onlinestatus}.");
                }
                catch (Exception ex) 
                {
                    // On an exception, UpdateConnectorServices is still called, with null, so
                    // every connector gets one update call in this step; onlinestatus stays false.
                    await getsds.UpdateConnectorServices(null, konnektor.KonnektorId);
                    info = ex.GetBaseException().Message;
                    Log.Error($"KonnektorBackgroundController => Fehler bei GetSDS beim Konnektor {konnektor.Bezeichnung}, Ursache: {info}");
                }

                // Starts as true in the credential path and is cleared only where a provider
                // branch stores fresh status. An unmatched provider or a failed call leaves it
                // true, which forces both statuses to false below.
                bool hasError = false;
                if (konnektor.Benutzer != null && konnektor.Passwort != null)
                {
                    hasError = true;
                    // The vendor ID from the stored product info decides which API client is used.
                    // A vendor matching none of the branches falls through to the hasError
                    // handling.
                    string? provider = await _dbcontext.KonnektorProduktInfo.Where(p => p.KonnektorId == konnektor.KonnektorId).Select(p => p.ProductVendorID).FirstOrDefaultAsync();

                    // This first branch serves two vendor IDs with the same client class.
                    if (provider == KonnektorProvider.getProviderIdSecunet() || provider == KonnektorProvider.getProviderIdeHex())
                    {
                        try
                        {
                            CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(konnektor.IPAddress, null);
                            // The client is created with the API timeout read for this connector;
                            // it must exist before login.
                            capi.CreateClient(await apiTimeout());
                            bool login = await capi.BenutzerAnmelden(konnektor.Benutzer, konnektor.Passwort);
                            if (login)
                            {
                                bool status = await capi.ConnectorStatusLesen();
                                if (status)
                                {
                                    CAPIConnectorStatus connectorStatus = capi.GetConnectorStatus();
                                    // Null connection flags count as false. The timestamps come
                                    // from the state dates reported by the connector, in
                                    // milliseconds, instead of from the local clock.
                                    konnektor.TIStatus = connectorStatus.vpnTiConnected ?? false;
                                    konnektor.TITimestamp = UnixTimeStampToDateTime(connectorStatus.vpnTiConnectionStateDate.Value);
                                    konnektor.SISStatus = connectorStatus.vpnSisConnected ?? false;
                                    konnektor.SISTimestamp = UnixTimeStampToDateTime(connectorStatus.vpnSisConnectionStateDate.Value);
                                    // The connector status is saved before the operating states
                                    // are replaced, so it is kept even if the state step throws.
                                    _dbcontext.Konnektor.Update(konnektor);
                                    await _dbcontext.SaveChangesAsync();
                                    hasError = false;

                                    // Konnektorfehlerstatus setzen
                                    List<KonnektorBetriebsstatus> status_l = await _dbcontext.KonnektorBetriebsstatus.Where(b => b.KonnektorId == konnektor.KonnektorId).ToListAsync();
                                    // Replace-all: the existing rows of this connector are deleted
                                    // and saved first, then the current set is inserted, so the
                                    // table holds only the latest snapshot.
                                    if (status_l.Any())
                                    {
                                        _dbcontext.KonnektorBetriebsstatus.RemoveRange(status_l);
                                        await _dbcontext.SaveChangesAsync();
                                    }
                                    status_l = new List<KonnektorBetriebsstatus>();
                                    // Only states whose value is true count as active errors; null
                                    // counts as inactive.
                                    List<CAPIOperationState> activeError = connectorStatus.operatingStates.Where(p => p.value ?? false).ToList();
                                    foreach (CAPIOperationState state in activeError)
                                    {
                                        status_l.Add(new KonnektorBetriebsstatus
                                        {
                                            KonnektorId = konnektor.KonnektorId,
                                            ErrorType = state.errorType,
                                            ErrorCondition = state.mainCondition,
                                            Severity = state.severity,
                                            ValidFrom = UnixTimeStampToDateTime((long)state.validFrom),
                                            Beschreibung = parameterToString(state.parameters)
                                        });
                                    }
                                    // An empty list adds nothing, so a connector with no active
                                    // errors ends up with no rows.
                                    _dbcontext.KonnektorBetriebsstatus.AddRange(status_l);
                                    await _dbcontext.SaveChangesAsync();
                                }
                                else {Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {capi.GetReasonPhrase(true)}");}
                            }
                            else {Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {capi.GetReasonPhrase(true)}");}
                        }
                        catch (Exception ex) {Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {ex.Message}");}
                    }
                    else if (provider == KonnektorProvider.getProviderIdKoCo())
                    {
                        try
                        {
                            // Second provider branch: it logs in, then queries the two VPN states
                            // and the operating states separately.
                            CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(konnektor.IPAddress, null);
                            capi.CreateClient(await apiTimeout());
                            bool login = await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                            if (login)
                            {
                                // The TI state is requested with the "connectTI" argument, and the
                                // OK flag of the response is taken as the state.
                                bool statusti = await capi.ConnectVPN("connectTI");
                                if (statusti)
                                {
                                    KoCoConnector.APIModel.CAPIJsonKoCoOKResponse ok = capi.GetOkResponse();
                                    bool b = ok.OK;
                                    // The timestamp changes only when the state flips. Example:
                                    // stored true and reported true keeps the old timestamp;
                                    // reported false sets it to now.
                                    konnektor.TITimestamp = b == konnektor.TIStatus ? konnektor.TITimestamp : DateTime.Now;
                                    konnektor.TIStatus = b;
                                }
                                else { Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {capi.GetReasonPhrase(true)}"); }
                                // The SIS query runs even if the TI query failed. A response with
                                // noSIS set forces the SIS state to false.
                                bool statussis = await capi.ConnectVPN("connectSIS");
                                if (statussis)
                                {
                                    KoCoConnector.APIModel.CAPIJsonKoCoOKResponse ok = capi.GetOkResponse();
                                    bool b = ok.OK;
                                    if (ok.noSIS) {b = false;}
                                    konnektor.SISTimestamp = b == konnektor.SISStatus ? konnektor.SISTimestamp : DateTime.Now;
                                    konnektor.SISStatus = b;
                                    // hasError is cleared only on SIS success, so a TI success
                                    // with a SIS failure still ends with both states forced to
                                    // false below.
                                    hasError = false;
                                }
                                else { Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {capi.GetReasonPhrase(true)}"); }
                                // The connector is saved regardless of which VPN queries
                                // succeeded; fields of a failed query keep their previous values.
                                _dbcontext.Konnektor.Update(konnektor);
                                await _dbcontext.SaveChangesAsync();
                                // The current time is passed as Unix milliseconds.
                                bool statusoperational = await capi.StatusOperationsStates(DateTimeToUnixTimeStamp(DateTime.Now));
                                if (statusoperational)
                                {
                                    List<CAPIJsonKoCoStatusOperationalState> connectorStatus = capi.getKonnektorOperationalStates();

                                    // Konnektorfehlerstatus setzen
                                    List<KonnektorBetriebsstatus> status_l = await _dbcontext.KonnektorBetriebsstatus.Where(b => b.KonnektorId == konnektor.KonnektorId).ToListAsync();
                                    if (status_l.Any())
                                    {
                                        _dbcontext.KonnektorBetriebsstatus.RemoveRange(status_l);
                                        await _dbcontext.SaveChangesAsync();
                                    }
                                    status_l = new List<KonnektorBetriebsstatus>();
                                    // Every returned state is stored here, with no active filter.
                                    // The timestamp goes through DateTime.Parse with the current
                                    // culture. An unparsable value throws into the branch catch
                                    // after the old rows were already deleted and saved.
                                    foreach (var state in connectorStatus)
                                    {
                                        status_l.Add(new KonnektorBetriebsstatus
                                        {
                                            KonnektorId = konnektor.KonnektorId,
                                            ErrorType = state.OPERATIONALSTATE__TYPE,
                                            ErrorCondition = state.OPERATIONALSTATE__CONDITION,
                                            Severity = state.OPERATIONALSTATE__SEVERITY,
                                            ValidFrom = DateTime.Parse(state.OPERATIONALSTATE__TIMESTAMP),
                                            Beschreibung = state.OPERATIONALSTATE__PARAMETERS
                                        });
                                    }
                                    _dbcontext.KonnektorBetriebsstatus.AddRange(status_l);
                                    await _dbcontext.SaveChangesAsync();
                                }
                                else { Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {capi.GetReasonPhrase(true)}"); }
                            }
                            else {Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {capi.GetReasonPhrase(true)}"); }
                        }
                        catch (Exception ex) { Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {ex.Message}"); }
                    }
                    else if (provider == KonnektorProvider.getProviderIdRise())
                    {
                        try
                        {
                            // Third provider branch: it runs a status check for both VPN states,
                            // then fetches the operating states.
                            CAPIBibliothekRise capi = new CAPIBibliothekRise(konnektor.IPAddress, null);
                            capi.CreateClient(await apiTimeout());
                            bool login = await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                            if (login)
                            {
                                bool status = await capi.StatusCheck();
                                if (status)
                                {
                                    CAPIJsonRiseConnectorStatusCheck connectorStatus = capi.getKonnektorStatusCheck();
                                    // The reported state is compared with "up" ignoring case; any
                                    // other text counts as down.
                                    bool b = connectorStatus.vpnTiConnectionState.ToLower() == "up";
                                    konnektor.TITimestamp = b == konnektor.TIStatus ? konnektor.TITimestamp : DateTime.Now;
                                    konnektor.TIStatus = b;
                                    b = connectorStatus.vpnSisConnectionState.ToLower() == "up";
                                    konnektor.SISTimestamp = b == konnektor.SISStatus ? konnektor.SISTimestamp : DateTime.Now;
                                    konnektor.SISStatus = b;
                                    _dbcontext.Konnektor.Update(konnektor);
                                    await _dbcontext.SaveChangesAsync();
                                    // hasError is cleared as soon as the status check is stored.
                                    // The operating states are fetched whether or not that check
                                    // succeeded.
                                    hasError = false;
                                }
                                else { Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {capi.getReasonPhrase(true)}"); }
                                bool statusop = await capi.KonnektorOperationalStates();
                                if (statusop)
                                {
                                    List<CAPIJsonRiseOperationalState> connectorStatus = capi.getKonnektorOperationalStates();
                                    // Konnektorfehlerstatus setzen
                                    List<KonnektorBetriebsstatus> status_l = await _dbcontext.KonnektorBetriebsstatus.Where(b => b.KonnektorId == konnektor.KonnektorId).ToListAsync();
                                    if (status_l.Any())
                                    {
                                        _dbcontext.KonnektorBetriebsstatus.RemoveRange(status_l);
                                        await _dbcontext.SaveChangesAsync();
                                    }
                                    status_l = new List<KonnektorBetriebsstatus>();
                                    // Only states with active set to true are stored; null counts
                                    // as inactive.
                                    List<CAPIJsonRiseOperationalState> activeError = connectorStatus.Where(p => p.active ?? false).ToList();
                                    foreach (CAPIJsonRiseOperationalState state in activeError)
                                    {
                                        // The parameters get a leading ";" only when there are
                                        // any, so Beschreibung reads "Bedeutung = <description>;k
                                        // = v" or just "Bedeutung = <description>".
                                        string param = parameterToString(state.errorParameterMap);
                                        if (param.Length > 0) { param = ";" + param;}
                                        status_l.Add(new KonnektorBetriebsstatus
                                        {
                                            KonnektorId = konnektor.KonnektorId,
                                            ErrorType = state.type,
                                            ErrorCondition = state.errorConditionWithParameter,
                                            Severity = state.severity,
                                            ValidFrom = DateTime.Parse(state.validFrom),
                                            Beschreibung = "Bedeutung = " + state.description + param
                                        });
                                    }
                                    _dbcontext.KonnektorBetriebsstatus.AddRange(status_l);
                                    await _dbcontext.SaveChangesAsync();
                                }
                                else { Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {capi.getReasonPhrase(true)}"); }
                            }
                            else {Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {capi.getReasonPhrase(true)}"); }
                        }
                        catch (Exception ex) {Log.Error($"KonnektorBackgroundController => Konnektor \"{konnektor.Bezeichnung}\": {ex.Message}"); }
                    }

                    // When no branch stored status, both states are set to false. Each timestamp
                    // changes only if its state was true before, so a connector that was already
                    // down keeps the time it went down.
                    if (hasError)
                    {
                        bool b = false;
                        konnektor.TITimestamp = b == konnektor.TIStatus ? konnektor.TITimestamp : DateTime.Now;
                        konnektor.TIStatus = b;
                        konnektor.SISTimestamp = b == konnektor.SISStatus ? konnektor.SISTimestamp : DateTime.Now;
                        konnektor.SISStatus = b;
                        _dbcontext.Konnektor.Update(konnektor);
                        await _dbcontext.SaveChangesAsync();
                    }
                }
                else
                {
                    // wenn kein Benutzer und Passwort angegeben -> versuchen Informationen über den EventService abzufragen
                    List<KonnektorKontext> kontextList = await _dbcontext.KonnektorKontext.Where(k => k.KonnektorId == konnektor.KonnektorId).ToListAsync();
                    // The event service path runs only when the service directory step succeeded
                    // and the connector has contexts. Otherwise UpdateConnectorResources is called
                    // with null and false.
                    if (onlinestatus && kontextList.Count > 0)
                    {
                        foreach (KonnektorKontext kontext in kontextList)
                        {
                            // The connection is matched on the context's client system, so each
                            // context can use its own certificate and credentials.
                            var clientVerbindung = verbindungen.Where(v => v.ClientSystemId == kontext.ClientSystemId).Where(v => v.KonnektorId == konnektor.KonnektorId).FirstOrDefault();
                            if (clientVerbindung != null)
                            {
                                // A bad certificate here skips only this context, not the whole
                                // connector.
                                if (clientVerbindung.ClientCert != null)
                                {
                                    try
                                    {
                                        clientCert = new X509Certificate2(Convert.FromBase64String(clientVerbindung.ClientCert));
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error($"KonnektorBackgroundController => Zertifikat beim Konnektor {konnektor.Bezeichnung} ungültig, Ursache: {ex.GetBaseException().Message}");
                                        // Moves on to the next context of the same connector.
                                        continue;
                                    }
                                }
                                clientuser = clientVerbindung.ClientUser;
                                clientpassword = clientVerbindung.ClientPasswort;
                            }
                            else
                            {
                                // With no matching connection, the values are cleared so a
                                // previous context's credentials are not reused.
                                clientCert = null;
                                clientuser = null;
                                clientpassword = null;
                            }
                            // The EventService entry with the highest Version for this connector
                            // is chosen. Its Endpoint is preferred and EndpointTLS is the
                            // fallback. Without any entry, eventService stays null and is passed
                            // on as null.
                            KonnektorServiceVersion? eventServiceVersion = await _dbcontext.KonnektorServiceVersion
                                .Include(s => s.KonnektorServiceInfo).Where(s => s.KonnektorServiceInfo.KonnektorId == konnektor.KonnektorId)
                                .Where(s => s.KonnektorServiceInfo.ServiceName == "EventService").OrderByDescending(v => v.Version).FirstOrDefaultAsync();
                            string? eventService = null;
                            if (eventServiceVersion != null)
                            {
                                if (eventServiceVersion.Endpoint != null)
                                {
                                    eventService = eventServiceVersion.Endpoint;
                                }
                                else
                                {
                                    eventService = eventServiceVersion.EndpointTLS;
                                }
                            }
                            // The request carries this context's mandant, client system and
                            // workplace IDs.
                            GetResourceInformation request = new EventService.GetResourceInformation
                            {
                                Context = new EventService.ContextType()
                                {
                                    MandantId = kontext.MandantId,
                                    ClientSystemId = kontext.ClientSystemId,
                                    WorkplaceId = kontext.WorkplaceId,
                                }
                            };
                            try
                            {
                                // Uses the SOAP timeout, not the SDS timeout, together with the
                                // same connector certificate as the directory call.
                                var result = await resourceInfo.GetResourceInfo(eventService, request, konCert, clientCert, clientuser, clientpassword, konnektorSoapTimeout);
                                if (result != null)
                                {
                                    string status = await resourceInfo.UpdateConnectorResources(result, konnektor, true);
                                    if (status == "OK")
                                    {
                                        info = "Update des Betriebsstatus zum Konnektor \"" + konnektor.Bezeichnung + "\" erfolgreich.";
                                        Log.Information($"KonnektorBackgroundController => Folgende Operation wurde durchgeführt: {info}.");
                                        // The first context whose result is stored with "OK" ends
                                        // the loop, so the remaining contexts of this connector
                                        // are not queried.
                                        break;
                                    }
                                    else
                                    {
                                        info = $"Der Betriebsstatus zum Konnektor \"" + konnektor.Bezeichnung + "\" konnte nicht ausgelesen.";
                                    }
                                }
                                else
                                {
                                    info = $"Der Konnektor \"" + konnektor.Bezeichnung + "\" lieferte keine Betriebszustände.";
                                }
                                // Reached only for outcomes other than "OK", after which the next
                                // context is tried.
                                Log.Information($"KonnektorBackgroundController => Folgende Operation wurde durchgeführt: {info}.");
                            }
                            catch (Exception ex) 
                            {
                                // On an exception, UpdateConnectorResources is called with null
                                // and false, and the loop goes on with the next context.
                                await resourceInfo.UpdateConnectorResources(null, konnektor, false);
                                info = ex.GetBaseException().Message;
                                Log.Error($"KonnektorBackgroundController => Fehler bei GetSDS beim Konnektor {konnektor.Bezeichnung}, Ursache: {info}");
                            }
                        }
                    }
                    else
                    {
                        // Loesche Betriebsstatus
                        await resourceInfo.UpdateConnectorResources(null, konnektor, false); 
                    }
                }
                clientCert = null;
                clientuser = null;
                clientpassword = null;
            }
        }
    }
}
