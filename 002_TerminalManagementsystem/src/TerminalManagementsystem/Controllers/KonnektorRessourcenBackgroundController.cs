/*
 * Runs as a hosted background loop that periodically reads card terminals, cards, ECC certificate
 * expiration dates and PIN states from every stored Konnektor and writes them to the database.
 * ExecuteAsync ticks once per second and compares the clock with a due time from getInterval,
 * which returns a zero interval while the licence check fails or the interval parameter is zero or
 * negative. On each due tick the loop swaps the shared TMSContext for a fresh one and calls
 * DoWork. DoWork resolves each Konnektor's service endpoints and then queries each of its Kontexte
 * in turn, passing every response to helper classes that store it. UpdateKartenGesammelt mirrors
 * the fetched cards into KarteVerwaltet, and every step works through the single _dbcontext field,
 * so runs happen one after another on the loop.
 */
using System.Diagnostics.CodeAnalysis;
using CardService;
using CertificateService;
using EventService;
using KMMS.Connected_Services;
using LizenzServer.Data;
using Microsoft.EntityFrameworkCore;
using Serilog;
using BRIRENEX.Connected_Services;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;


namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// BackgroundService subclass; the host calls ExecuteAsync once and the polling loop stays
    /// inside that call until the stopping token is cancelled.
    /// </summary>
    public class KonnektorRessourcenBackgroundController : BackgroundService
    {
        /// <summary>
        /// Source of new DI scopes; a fresh TMSContext is resolved from it at construction and
        /// again before each run or pause re-check.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Shared by every method in the class and replaced, not reused, before each run, so the
        /// change tracker starts empty each time and entities loaded by an earlier run are not
        /// carried over.
        /// </summary>
        private TMSContext _dbcontext;
        /// <summary>
        /// Passed only to the licence check in getInterval.
        /// </summary>
        private IConfiguration _configuration;

        public KonnektorRessourcenBackgroundController(IServiceScopeFactory serviceScopeFactory, IConfiguration configuration)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _configuration = configuration;
            // The context comes from a scope created here rather than by constructor injection;
            // ExecuteAsync disposes and replaces it before the first use that follows a due time.
            _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();
        }

        /// <summary>
        /// Two states share one loop. With a positive interval it waits for the due time and then
        /// runs DoWork. With a zero or negative interval it is paused and re-reads the interval
        /// every 60 ticks, so a licence or parameter change takes effect within about a minute
        /// without a restart.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                using PeriodicTimer timer = new(TimeSpan.FromSeconds(1));
                // Dual-purpose counter: a positive value while active means "Started" has not been
                // logged yet, and while paused it counts down the ticks until the next re-read. It
                // starts at 1 so that the first tick logs "Started" when active, or re-reads at
                // once when paused.
                int period = 1;

                (DateTime timeInterval, int interval) = await getInterval();
                // WaitForNextTickAsync throws OperationCanceledException once stoppingToken is
                // cancelled; that leaves the loop through the outer catch, which logs "Stopped".
                while (await timer.WaitForNextTickAsync(stoppingToken))

                {
                    // Active state. The interval is fixed until the next successful run or the
                    // next paused re-read, so a parameter change made while active is only seen
                    // after the current wait.
                    if (interval > 0)
                    {
                        // After a pause the counter is still positive (somewhere from 1 to 60), so
                        // "Started" is logged again on the first active tick after a resume, as
                        // well as at start-up.
                        if (period > 0)
                        {
                            Log.Information("KonnektorRessourcesBackgroundController => Started");
                            period = 0;
                        }

                        // Due once the stored due time is at or before now. Because getInterval
                        // returns now plus the interval, the first run happens one full interval
                        // after start-up, not at once: with interval 300, about 300 seconds in.
                        if (DateTime.Compare(timeInterval, DateTime.Now) <= 0)
                        {
                            // Replaces the context before the run so DoWork and the follow-up
                            // getInterval read current rows rather than entities tracked by an
                            // earlier run.
                            _dbcontext.Dispose();
                            _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();

                            try
                            {
                                // The next due time is computed after DoWork returns, so the
                                // interval counts from the end of a run; a slow run pushes later
                                // runs back instead of overlapping them.
                                await DoWork();

                                (timeInterval, interval) = await getInterval();
                            }
                            catch (Exception ex) when (ex is not OperationCanceledException)
                            {
                                // The filter lets OperationCanceledException pass to the outer
                                // handler, so shutdown is not logged as a failed run; every other
                                // error keeps the loop alive.
                                Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Durchlauf, Ursache: " + ex.GetBaseException().Message);
                                // After a failure the last interval is reused without re-checking
                                // the licence or parameter. Example: interval 300, failure at
                                // 10:00:00, next attempt at 10:05:00.
                                timeInterval = DateTime.Now.AddSeconds(interval);
                            }
                        }
                    }
                    else
                    {
                        // Paused state: true on the first paused tick (period 1 from the start, or
                        // 0 after having been active) and then every 60 ticks.
                        if (period <= 1)
                        {
                            // Fresh context so the licence and parameter reads see current
                            // database values rather than rows cached by the previous context.
                            _dbcontext.Dispose();
                            _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();

                            (timeInterval, interval) = await getInterval();
                            // Logged on every paused re-read, so a persistent pause writes one
                            // line about every 60 seconds.
                            if (interval <= 0)
                            {
                                Log.Information("KonnektorRessourcesBackgroundController => Paused because of KonnektorInterval <= 0");
                            }

                            // Set to 61 and decremented to 60 on this same tick; the following
                            // ticks count 59 down to 1, so the re-read recurs 60 ticks later. If
                            // the re-read returned a positive interval, the next tick is active
                            // and logs "Started" because the counter is still positive.
                            period = 61;
                        }

                        // Runs on every paused tick, including the one that just reset the
                        // counter.
                        period--;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is handled here. Any other exception raised outside a run
                // escapes ExecuteAsync and ends the loop.
                Log.Information("KonnektorRessourcesBackgroundController => Stopped");
            }
        }

        /// <summary>
        /// Returns the next due time and the interval in seconds. An interval of 0 tells
        /// ExecuteAsync to pause; in the unlicensed case the due time is simply now and goes
        /// unused.
        /// </summary>
        private async Task<(DateTime, int)> getInterval(int defaultValue = 300)
        {
            // Used when the parameter is missing or not an integer.
            int interval = defaultValue;

            // Licence gate for the "Konnektor" package: only when both returned values are 0 is
            // polling switched off, whatever the interval parameter says.
            var (licensed, restricted) = await JWTLizenz.PackageLicenseParameter(_configuration, _dbcontext, "Konnektor");
            if (licensed == 0 && restricted == 0)
            {
                return (DateTime.Now, 0);
            }


            // Reads KonnektorRessourcesInterval in seconds; defaultValue is passed as text so the
            // same default can come back from the parameter lookup.
            string? param = await Parameters.GetParameter(_dbcontext, "KonnektorRessourcesInterval", "300", defaultValue.ToString());
            // A non-integer value such as "5m" keeps the default of 300. A parsed value of 0 or
            // less is returned as is and pauses the loop just like a failed licence check.
            if (param != null && int.TryParse(param, out int paramInterval))
            {
                interval = paramInterval;
            }

            // Example: interval 300 read at 12:00:00 gives a due time of 12:05:00.
            DateTime timeInterval = DateTime.Now.AddSeconds(interval);

            return (timeInterval, interval);
        }

        /// <summary>
        /// Lists the card types kept in KarteVerwaltet, read from CardTypesForManagedCards as a
        /// semicolon-separated list.
        /// </summary>
        private async Task<List<string>> getCardTypesForManagedCards()
        {
            var cardTypesList = new List<string>();

            // Both fallback arguments are "SMCB;HBA", so without a stored value SMCB and HBA cards
            // are managed.
            string? cardtypes = await Parameters.GetParameter(_dbcontext, "CardTypesForManagedCards", "SMCB;HBA", "SMCB;HBA");
            if (cardtypes != null)
            {
                // Splits on ';' and trims each entry, so "SMCB; HBA " yields "SMCB" and "HBA".
                // Entries are later compared with the card type's ToString() text, so spelling and
                // case must match.
                string[] cardTypes = cardtypes.Split(";");
                foreach (string ct in cardTypes)
                {
                    cardTypesList.Add(ct.Trim());
                }
            }

            // Empty when the parameter lookup returns null; UpdateKartenGesammelt then stores no
            // cards and removes every row loaded from KarteVerwaltet.
            return cardTypesList;
        }

        /// <summary>
        /// Formats an EventService version as Major.Minor.Revision; for example 4, 5 and 2 give
        /// "4.5.2". Returns null for a missing version so the matching KarteVerwaltet column stays
        /// empty.
        /// </summary>
        private string? GetVersionStr(EventService.VersionInfoType? version)
        {
            if (version != null)
            {
                string versionStr = version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Revision.ToString();
                return versionStr;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Synchronises KarteVerwaltet with one Kontext's card list: adds unknown cards of managed
        /// types, refreshes changed expiration dates and removes rows whose type is no longer
        /// managed. DoWork calls it once per Kontext, and any exception is logged and swallowed so
        /// the PIN step still runs.
        /// </summary>
        private async Task UpdateKartenGesammelt(EventService.GetCardsResponse? cardsResponse, CheckCertificateExpirationResponse? expirationResponse)
        {
            try
            {
                // A null response, such as after a failed GetCards call, leaves the table
                // untouched, which also skips the removal step at the end.
                if (cardsResponse == null)
                {
                    return;
                }

                var cardTypes = await getCardTypesForManagedCards();

                // Loaded once before the loop; rows added during this call are not in this list.
                var managedCards = await _dbcontext.KarteVerwaltet.ToListAsync();

                // Only cards whose type text appears in the configured list are considered; all
                // others in the response are ignored here.
                foreach (EventService.CardInfoType cInfo in cardsResponse.Cards.Where(c => cardTypes.Contains(c.CardType.ToString())))
                {
                    // The card's own expiration date is the fallback when no ECC expiration entry
                    // exists for it.
                    DateTime certificateExpirationDate = cInfo.CertificateExpirationDate;

                    // An ECC entry with the same ICCSN overrides that date. When
                    // CertificateService was unavailable, expirationResponse is null and the
                    // null-conditional chain yields null, so the fallback stays.
                    CertificateExpirationType? certificate = expirationResponse?.CertificateExpiration?.Where(e => e.ICCSN == cInfo.Iccsn).FirstOrDefault();
                    if (certificate != null)
                    {
                        certificateExpirationDate = certificate.validity;
                    }

                    // Matching is by ICCSN only, so a card seen again in another Kontext or slot
                    // updates the same row.
                    var managedCard = managedCards.Where(k => k.ICCSN == cInfo.Iccsn).FirstOrDefault();
                    if (managedCard != null)
                    {
                        // existing Card in table
                        if (managedCard.CertificateExpirationDate != certificateExpirationDate)
                        {
                            // Only the expiration date is refreshed for a known card; version
                            // fields, holder name and KVNR stay as first stored.
                            managedCard.CertificateExpirationDate = certificateExpirationDate;
                            _dbcontext.KarteVerwaltet.Update(managedCard);
                            // Each change is saved at once, so a failure later in the loop keeps
                            // the rows already written.
                            await _dbcontext.SaveChangesAsync();
                        }
                    }
                    else
                    {
                        // new card to add in table
                        if (cInfo.CardVersion != null)
                        {
                            // SMC/A, SMC/B, HBA(x)
                            var newManagedCard = new KarteVerwaltet()
                            {
                                CardType = cInfo.CardType.ToString(),
                                ICCSN = cInfo.Iccsn,
                                COSVersion = GetVersionStr(cInfo.CardVersion?.COSVersion),
                                ObjectSystemVersion = GetVersionStr(cInfo.CardVersion.ObjectSystemVersion),
                                CardPTPersVersion = GetVersionStr(cInfo.CardVersion.CardPTPersVersion),
                                DataStructureVersion = GetVersionStr(cInfo.CardVersion.DataStructureVersion),
                                LoggingVersion = GetVersionStr(cInfo.CardVersion.LoggingVersion),
                                ATRVersion = GetVersionStr(cInfo.CardVersion.ATRVersion),
                                GDOVersion = GetVersionStr(cInfo.CardVersion.GDOVersion),
                                KeyInfoVersion = GetVersionStr(cInfo.CardVersion.KeyInfoVersion),
                                CardHolderName = cInfo.CardHolderName,
                                KVNR = cInfo.Kvnr,
                                CertificateExpirationDate = certificateExpirationDate,
                                KartenPin = null
                            };
                            // Cards with version data get the full row; KartenPin always starts as
                            // null.
                            _dbcontext.KarteVerwaltet.Add(newManagedCard);
                            await _dbcontext.SaveChangesAsync();

                        }
                        else
                        {
                            // eGK
                            var newManagedCard = new KarteVerwaltet()
                            {
                                CardType = cInfo.CardType.ToString(),
                                ICCSN = cInfo.Iccsn,
                                CardHolderName = cInfo.CardHolderName,
                                KVNR = cInfo.Kvnr,
                                CertificateExpirationDate = certificateExpirationDate,
                                KartenPin = null
                            };
                            // Cards without CardVersion are stored with identity, holder and
                            // expiration only; their version columns stay null.
                            _dbcontext.KarteVerwaltet.Add(newManagedCard);
                            await _dbcontext.SaveChangesAsync();
                        }
                    }

                }

                // Keeps only the loaded rows whose type is no longer in the configured list, so
                // removing a type from CardTypesForManagedCards deletes its rows on the next run.
                // Rows of managed types are kept even when their card is absent from this
                // response.
                managedCards = managedCards.Where(c => !cardTypes.Contains(c.CardType.ToString())).ToList();
                if (managedCards.Any())
                {
                    _dbcontext.KarteVerwaltet.RemoveRange(managedCards);
                    await _dbcontext.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged without rethrowing, so one failed card update does not abort
                // the Kontext loop in DoWork.
                Serilog.Log.Error($"KonnektorRessourcesBackgroundController => Fehler beim Update der Karten: {ex.GetBaseException().Message}");
            }
        }

        /// <summary>
        /// One full polling pass over all Konnektoren. A failure inside one Konnektor is caught and
        /// logged so the others are still queried, while a failure in the parameter reads at the
        /// top propagates to ExecuteAsync.
        /// </summary>
        private async Task DoWork()
        {
            int DiscoveryFakePort = 4742;
            string? DiscoveryFakePortStr = await Parameters.GetParameter(_dbcontext, "TMSDiscoveryPort", DiscoveryFakePort.ToString(), DiscoveryFakePort.ToString());
            if (DiscoveryFakePortStr != null)
            {
                // int.Parse throws FormatException on a non-numeric stored value; that ends the
                // run, and ExecuteAsync logs it and retries one interval later. The same holds for
                // the three parameters below.
                DiscoveryFakePort = int.Parse(DiscoveryFakePortStr);
            }

            int DiscoveryPort = 4742;
            string? DiscoveryPortStr = await Parameters.GetParameter(_dbcontext, "KTDiscoveryPort", DiscoveryPort.ToString(), DiscoveryPort.ToString());
            if (DiscoveryPortStr != null)
            {
                DiscoveryPort = int.Parse(DiscoveryPortStr);
            }

            int Timeout = 300;
            string? TimeoutStr = await Parameters.GetParameter(_dbcontext, "KTDiscoveryTimeout", Timeout.ToString(), Timeout.ToString());
            if (TimeoutStr != null)
            {
                Timeout = int.Parse(TimeoutStr);
            }

            int BoardingTimeout = 1000;
            string? BoardingTimeoutStr = await Parameters.GetParameter(_dbcontext, "KTBoardingAPITimeout", BoardingTimeout.ToString(), BoardingTimeout.ToString());
            if (BoardingTimeoutStr != null)
            {
                BoardingTimeout = int.Parse(BoardingTimeoutStr);
            }

            int BoardingPingTimeout = 200;
            string? BoardingPingTimeoutStr = await Parameters.GetParameter(_dbcontext, "KTBoardingPingTimeout", BoardingPingTimeout.ToString(), BoardingPingTimeout.ToString());
            if (BoardingPingTimeoutStr != null)
            {
                BoardingPingTimeout = int.Parse(BoardingPingTimeoutStr);
            }

            int konnektorSoapTimeout = 3000;
            string? konnektorSoapTimeoutStr = await Parameters.GetParameter(_dbcontext, "KonnektorSoapTimeout", konnektorSoapTimeout.ToString(), konnektorSoapTimeout.ToString());
            // TryParse is used here, so an unparsable or null value keeps 3000 instead of failing
            // the run. This timeout is passed to every SOAP call below.
            if (int.TryParse(konnektorSoapTimeoutStr, out int konnektorSoapTimeoutInt))
            {
                konnektorSoapTimeout = konnektorSoapTimeoutInt;
            }

            (string caFileName, string ownIPAddress) = Network.GetOwnIpAddressDirect();

            var activeKonnektorEndpoints = new List<string>();

            // Ordered by Bezeichnung so Konnektoren are polled, and logged, in name order.
            List<BRIRENEX.Konnektor.Models.Konnektor> konnektorenList = await _dbcontext.Konnektor.OrderBy(k => k.Bezeichnung).ToListAsync();
            foreach (BRIRENEX.Konnektor.Models.Konnektor konnektor in konnektorenList)
            {
                // Per-Konnektor guard: any error, including an invalid stored certificate or a
                // failing database query, is logged with the Konnektor's name and the loop moves
                // to the next Konnektor.
                try
                {
                    // Picks the EventService entry with the highest Version string for this
                    // Konnektor. Endpoint is preferred and EndpointTLS is used only when Endpoint
                    // is null; without any entry the whole Konnektor is skipped below.
                    BRIRENEX.Konnektor.Models.KonnektorServiceVersion? thisKonnEndpointEventService = await _dbcontext.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo).Where(s => s.KonnektorServiceInfo.KonnektorId == konnektor.KonnektorId).Where(s => s.KonnektorServiceInfo.ServiceName == "EventService").OrderByDescending(v => v.Version).FirstOrDefaultAsync();
                    string? EventServiceEndpoint = null;
                    if (thisKonnEndpointEventService != null)
                    {
                        if (thisKonnEndpointEventService.Endpoint != null)
                        {
                            EventServiceEndpoint = thisKonnEndpointEventService.Endpoint;
                        }
                        else
                        {
                            EventServiceEndpoint = thisKonnEndpointEventService.EndpointTLS;
                        }
                    }
                    // Only CardService version 8.1.2 is accepted; without it CardServiceEndpoint
                    // stays null and no PIN states are read for this Konnektor.
                    BRIRENEX.Konnektor.Models.KonnektorServiceVersion? thisKonnEndpointCardService = await _dbcontext.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo).Where(s => s.KonnektorServiceInfo.KonnektorId == konnektor.KonnektorId).Where(s => s.KonnektorServiceInfo.ServiceName == "CardService").Where(s => s.Version == "8.1.2").FirstOrDefaultAsync();
                    string? CardServiceEndpoint = null;
                    if (thisKonnEndpointCardService != null)
                    {
                        if (thisKonnEndpointCardService.Endpoint != null)
                        {
                            CardServiceEndpoint = thisKonnEndpointCardService.Endpoint;
                        }
                        else
                        {
                            CardServiceEndpoint = thisKonnEndpointCardService.EndpointTLS;
                        }
                    }
                    // Accepts CertificateService versions 6.0.x except 6.0.0, taking the highest
                    // Version string. For example "6.0.1" qualifies but "6.0.0" and "6.1.0" do
                    // not; without a match ECC expiration dates are not queried.
                    BRIRENEX.Konnektor.Models.KonnektorServiceVersion? thisKonnEndpointCertificateService = await _dbcontext.KonnektorServiceVersion.Include(s => s.KonnektorServiceInfo).Where(s => s.KonnektorServiceInfo.KonnektorId == konnektor.KonnektorId).Where(s => s.KonnektorServiceInfo.ServiceName == "CertificateService").Where(s => s.Version.StartsWith("6.0.") && s.Version != "6.0.0").OrderByDescending(v => v.Version).FirstOrDefaultAsync();
                    string? CertificateServiceEndpoint = null;
                    if (thisKonnEndpointCertificateService != null)
                    {
                        if (thisKonnEndpointCertificateService.Endpoint != null)
                        {
                            CertificateServiceEndpoint = thisKonnEndpointCertificateService.Endpoint;
                        }
                        else
                        {
                            CertificateServiceEndpoint = thisKonnEndpointCertificateService.EndpointTLS;
                        }
                    }
                    // Everything per Kontext, including card and PIN queries, needs the
                    // EventService, so a Konnektor without that endpoint is skipped entirely.
                    if (EventServiceEndpoint != null)
                    {
                        var cardTerminals = new CardTerminals(_dbcontext);

                        var cards = new BRIRENEX.Connected_Services.Cards(_dbcontext);

                        System.Security.Cryptography.X509Certificates.X509Certificate2? konnCertificate = null;
                        // The stored Konnektor certificate is Base64 text of certificate bytes.
                        // Invalid Base64 or certificate data throws here and is caught by the
                        // per-Konnektor handler, skipping all of that Konnektor's Kontexte.
                        if (konnektor.KonnektorCert != null)
                        {
                            konnCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(konnektor.KonnektorCert));
                        }

                        // Kontexte are processed in MandantId, ClientSystemId and WorkplaceId
                        // order, each with its own client credentials and SOAP context.
                        List<BRIRENEX.Konnektor.Models.KonnektorKontext> KonnektorKontextens = await _dbcontext.KonnektorKontext.Where(k => k.KonnektorId == konnektor.KonnektorId).OrderBy(k => k.MandantId).ThenBy(k => k.ClientSystemId).ThenBy(k => k.WorkplaceId).ToListAsync();
                        foreach (BRIRENEX.Konnektor.Models.KonnektorKontext kontext in KonnektorKontextens)
                        {
                            bool result = false;
                            EventService.Error? myerror = null;

                            var clientCertificate = default(System.Security.Cryptography.X509Certificates.X509Certificate2);
                            string? ClientUser = null;
                            string? ClientPasswort = null;
                            // Credentials are looked up by Konnektor and client system only, so
                            // all workplaces of one client system share them. Without a matching
                            // row the certificate, user and password stay null for every call of
                            // this Kontext.
                            BRIRENEX.Konnektor.Models.KonnektorClientConnection? kc = await _dbcontext.KonnektorClientConnection.Where(k => k.KonnektorId == kontext.KonnektorId).Where(k => k.ClientSystemId == kontext.ClientSystemId).FirstOrDefaultAsync();
                            if (kc != null)
                            {
                                if (kc.ClientCert != null)
                                {
                                    // Decoded the same way as the Konnektor certificate; a
                                    // decoding failure aborts the remaining Kontexte of this
                                    // Konnektor.
                                    clientCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(kc.ClientCert));
                                }
                                ClientUser = kc.ClientUser;
                                ClientPasswort = kc.ClientPasswort;
                            }

                            // get card terminals:
                            EventService.GetCardTerminalsResponse? cardTerminalInformationResponse = null;
                            // Mandant, client system and workplace identify the calling context
                            // for the Konnektor; the same three values are reused for every
                            // request of this Kontext.
                            var cardTerminalsContext = new EventService.GetCardTerminals()
                            {
                                Context = new EventService.ContextType()
                                {
                                    MandantId = kontext.MandantId,
                                    ClientSystemId = kontext.ClientSystemId,
                                    WorkplaceId = kontext.WorkplaceId
                                }
                            };
                            try
                            {
                                cardTerminalInformationResponse = await cardTerminals.GetCardTerms(EventServiceEndpoint, cardTerminalsContext, konnCertificate, clientCertificate, ClientUser, ClientPasswort, konnektorSoapTimeout);
                                // A response is stored even when its status is not OK; the error
                                // trace is only logged.
                                result = (cardTerminalInformationResponse.Status.Result == EventService.Result.OK);
                                myerror = cardTerminalInformationResponse.Status.Error;

                                // Joins the trace texts with " | ", so traces "A" and "B" give "A
                                // | B".
                                if (myerror != null)
                                {
                                    string errorText = string.Empty;
                                    foreach (EventService.ErrorTrace et in myerror.Trace)
                                    {
                                        errorText += et.ErrorText;
                                        if (et != myerror.Trace.Last())
                                        {
                                            errorText += " | ";
                                        }
                                    }

                                    Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen der Kartenterminals vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + errorText);
                                }
                            }
                            catch (Exception ctex)
                            {
                                string errText = ctex.GetBaseException().Message;
                                Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen der Kartenterminals vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + errText);
                            }
                            // Runs whether or not the request succeeded; after an exception the
                            // response passed here is null.
                            await cardTerminals.UpdateCardTerminals(cardTerminalInformationResponse, kontext.KonnektorKontextId);

                            // get cards:
                            EventService.GetCardsResponse? cardInformationResponse = null;
                            var cardsContext = new EventService.GetCards()
                            {
                                Context = new EventService.ContextType()
                                {
                                    MandantId = kontext.MandantId,
                                    ClientSystemId = kontext.ClientSystemId,
                                    WorkplaceId = kontext.WorkplaceId
                                }
                            };
                            try
                            {
                                // Same pattern as the terminal query: a non-OK status is logged,
                                // an exception leaves the response null.
                                cardInformationResponse = await cards.GetCds(EventServiceEndpoint, cardsContext, konnCertificate, clientCertificate, ClientUser, ClientPasswort, konnektorSoapTimeout);
                                result = (cardInformationResponse.Status.Result == EventService.Result.OK);
                                myerror = cardInformationResponse.Status.Error;

                                if (myerror != null)
                                {
                                    string errorText = string.Empty;
                                    foreach (EventService.ErrorTrace et in myerror.Trace)
                                    {
                                        errorText += et.ErrorText;
                                        if (et != myerror.Trace.Last())
                                        {
                                            errorText += " | ";
                                        }
                                    }

                                    Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen der Karten vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + errorText);
                                }
                            }
                            catch (Exception cex)
                            {
                                string errText = cex.Message;
                                Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen der Karten vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + errText);
                            }
                            // Called with the response or null, like UpdateCardTerminals; the
                            // third argument is always null here.
                            await cards.UpdateCards(cardInformationResponse, kontext.KonnektorKontextId, null);

                            // Get certified validity dates for ECC:
                            CertificateService.CheckCertificateExpirationResponse? expirationResponse = null;
                            // ECC expiration dates are only requested when the CertificateService
                            // endpoint exists and the Konnektor reported at least one card.
                            if (CertificateServiceEndpoint != null && cardInformationResponse != null && cardInformationResponse.Cards.Count() > 0)
                            {
                                // CryptSpecified must be true for the optional Crypt element to be
                                // sent; without it the ECC selection would be left out of the
                                // request.
                                var certCtx = new CertificateService.CheckCertificateExpiration()
                                {
                                    Context = new CertificateService.ContextType()
                                    {
                                        MandantId = kontext.MandantId,
                                        ClientSystemId = kontext.ClientSystemId,
                                        WorkplaceId = kontext.WorkplaceId
                                    },
                                    Crypt = CertificateService.CryptType.ECC,
                                    CryptSpecified = true
                                };
                                try
                                {
                                    // A failure leaves expirationResponse null, so
                                    // UpdateKartenGesammelt falls back to the expiration dates
                                    // from the card list.
                                    expirationResponse = await cards.GetCertExpirations(CertificateServiceEndpoint, certCtx, konnCertificate, clientCertificate, ClientUser, ClientPasswort, konnektorSoapTimeout);
                                }
                                catch (Exception esx)
                                {
                                    string errText = esx.Message;
                                    Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen der ECC-Ablaufdaten vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + errText);
                                }
                            }

                            // Update table KartenGesammelt
                            await UpdateKartenGesammelt(cardInformationResponse, expirationResponse);

                            // get pinstatus:
                            if (CardServiceEndpoint != null && cardInformationResponse != null && cardInformationResponse.Cards.Count() > 0)
                            {
                                // PIN states need the CardService endpoint and at least one card;
                                // each card is queried separately, and a failure for one card is
                                // logged without stopping the rest.
                                var PinStatus = new KMMS.Connected_Services.PINStatus(_dbcontext);

                                foreach (EventService.CardInfoType card in cardInformationResponse.Cards)
                                {
                                    if (card != null)
                                    {
                                        // EGK and SMCB each have one PIN to query; HBA is handled
                                        // below with two PINs, and any other card type gets no PIN
                                        // query.
                                        List<string> PinCards = new List<string> { "EGK", "SMCB" };
                                        if (PinCards.Contains(card.CardType.ToString()))
                                        {
                                            string pintype = "";
                                            // Maps the card type to the PIN name: EGK uses PIN.CH,
                                            // SMCB uses PIN.SMC.
                                            switch (card.CardType.ToString())
                                            {
                                                case "EGK":
                                                    pintype = "PIN.CH";
                                                    break;
                                                case "SMCB":
                                                    pintype = "PIN.SMC";
                                                    break;
                                            }
                                            // No UserId is set here, unlike the HBA requests.
                                            var pinstatusctx = new CardService.GetPinStatus()
                                            {
                                                CardHandle = card.CardHandle,
                                                PinTyp = pintype,
                                                Context = new CardService.ContextType()
                                                {
                                                    MandantId = kontext.MandantId,
                                                    ClientSystemId = kontext.ClientSystemId,
                                                    WorkplaceId = kontext.WorkplaceId
                                                }
                                            };

                                            try
                                            {
                                                // The response is stored even when it carries an
                                                // error status; only an exception skips the update
                                                // for this card.
                                                CardService.GetPinStatusResponse pinStatusResponse = await PinStatus.PinStatus(CardServiceEndpoint, pinstatusctx, konnCertificate, clientCertificate, ClientUser, ClientPasswort, konnektorSoapTimeout);
                                                CardService.Error? dberror = pinStatusResponse.Status.Error;
                                                if (dberror != null)
                                                {
                                                    string errorText = string.Empty;
                                                    foreach (CardService.ErrorTrace et in dberror.Trace)
                                                    {
                                                        errorText += et.ErrorText;
                                                        if (et != dberror.Trace.Last())
                                                        {
                                                            errorText += " | ";
                                                        }
                                                    }

                                                    Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen des PINStatus vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + errorText);
                                                }
                                                // The last argument is false because no QES PIN is
                                                // involved for EGK or SMCB.
                                                await PinStatus.UpdateCardPinStatus(pinStatusResponse, card.Iccsn, kontext.KonnektorKontextId, DateTime.Now, false);
                                            }
                                            catch (Exception pex)
                                            {
                                                string errText = pex.GetBaseException().Message;
                                                Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen der PINStatus vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + errText);
                                            }
                                        }
                                        else
                                        {
                                            // HBA cards are queried twice, once for PIN.CH and
                                            // once for PIN.QES.
                                            if (card.CardType.ToString() == "HBA")
                                            {
                                                // The UserId is built from the ICCSN, so ICCSN "123"
                                                // gives "TMS123"; both HBA requests use it.
                                                string userid = "TMS" + card.Iccsn;
                                                var hbaPinTypes = new List<string> { "PIN.CH", "PIN.QES" };
                                                foreach (string pintype in hbaPinTypes)
                                                {
                                                    var pinstatusctx = new CardService.GetPinStatus()
                                                    {
                                                        CardHandle = card.CardHandle,
                                                        PinTyp = pintype,
                                                        Context = new CardService.ContextType()
                                                        {
                                                            MandantId = kontext.MandantId,
                                                            ClientSystemId = kontext.ClientSystemId,
                                                            WorkplaceId = kontext.WorkplaceId,
                                                            UserId = userid
                                                        }
                                                    };

                                                    try
                                                    {
                                                        CardService.GetPinStatusResponse pinStatusResponse = await PinStatus.PinStatus(CardServiceEndpoint, pinstatusctx, konnCertificate, clientCertificate, ClientUser, ClientPasswort, konnektorSoapTimeout);
                                                        CardService.Error? dberror = pinStatusResponse.Status.Error;
                                                        if (dberror != null)
                                                        {
                                                            string errorText = string.Empty;
                                                            foreach (CardService.ErrorTrace et in dberror.Trace)
                                                            {
                                                                errorText += et.ErrorText;
                                                                if (et != dberror.Trace.Last())
                                                                {
                                                                    errorText += " | ";
                                                                }
                                                            }

                                                            Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen des PINStatus vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + errorText);
                                                        }

                                                        // The last argument is true only for the PIN.QES
                                                        // result, so both PIN states of one HBA can be
                                                        // stored for the same ICCSN.
                                                        await PinStatus.UpdateCardPinStatus(pinStatusResponse, card.Iccsn, kontext.KonnektorKontextId, DateTime.Now, pintype == "PIN.QES");
                                                    }
                                                    catch (Exception pex)
                                                    {
                                                        string errText = pex.GetBaseException().Message;
                                                        Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen der PINStatus vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + errText);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                            }

                            // Logged after each Kontext, even when some or all of its queries
                            // failed; failures appear only in the earlier error lines.
                            Log.Information($"KonnektorRessourcesBackgroundController => Konnektor {konnektor.Bezeichnung}: Es wurden die Ressourcen vom Kontext Mandantid={kontext.MandantId}, ClientsystemId={kontext.ClientSystemId}, ArbeitsplatzId={kontext.WorkplaceId} ausgelesen.");

                            clientCertificate = null;
                            ClientUser = null;
                            ClientPasswort = null;
                            cardTerminalInformationResponse = null;
                            cardInformationResponse = null;
                            expirationResponse = null;
                        }
                        konnCertificate = null;
                    }
                    EventServiceEndpoint = null;
                    CardServiceEndpoint = null;
                    CertificateServiceEndpoint = null;
                }
                catch (Exception ex)
                {
                    // Only the outer exception's message is logged here; the loop then continues
                    // with the next Konnektor.
                    string err = ex.Message;
                    Log.Error("KonnektorRessourcesBackgroundController => Fehler beim Auslesen der Ressourcen vom Konnektor " + konnektor.Bezeichnung + ", Ursache: " + err);
                }
            }

        }
    }
}
