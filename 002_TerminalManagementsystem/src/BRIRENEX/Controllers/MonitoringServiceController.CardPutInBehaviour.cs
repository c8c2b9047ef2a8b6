using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using Microsoft.Extensions.Hosting;
using TerminalManagementsystem.Models;
using TerminalManagementsystem;
using TerminalManagementsystem.Data;
using System.ComponentModel.Design;
using static System.Runtime.InteropServices.JavaScript.JSType;
using static Microsoft.Extensions.Logging.EventSource.LoggingEventSource;
using static Google.Apis.Auth.OAuth2.Requests.TokenRequestExtenstions;
using Microsoft.AspNetCore.Http;
using Azure.Core;
using Microsoft.Graph.Models.ExternalConnectors;
using System.Security.Policy;
using static System.Net.Mime.MediaTypeNames;
using RiseConnector.CAPIControllers;
using RiseConnector.APIModel;
using BRIRENEX.Konnektor.Models;
using KoCoConnector.CAPIControllers;
using SecunetConnectorAPI.CAPIControllers;
using System.Reflection.PortableExecutable;
using MailKit;

namespace BRIRENEX.Controllers
{
    /// <summary>
    /// Hintergrundservice zur Überwachung von Kartenterminals und Ausgabe nach der parametrierten Ereignisregel .
    /// </summary>
    public partial class MonitoringServiceController : BackgroundService
    {

        /// <summary>
        /// Ermittelt die Anzahl von EGK oder HBA im Kartenterminal innerhalb der parametrierten Anzahl vour Tagen.
        /// </summary>
        /// <param name="_dbcontext">Datenbankcontext</param>
        /// <param name="ereignisaktion">Ereignisaktion|</param>
        /// <param name="cardtype">CardType</param>
        /// <returns>JSONEventResult</returns>
        private async Task<(JSONEventResult, bool)> GetCardPutInBehaviour(TMSContext _dbcontext, Ereignisaktion ereignisaktion, string cardtype)
        {
            // Returns the event result plus a mail flag; every path of this method leaves the flag
            // true. Only the counter and time span for the requested card type are filled. A card
            // type other than "EGK" or "HBA" still yields terminal entries, but with no counts
            // set.
            bool sendEMail = true;
            // Look-back window in days. With the default of 7, the protocol is searched from seven
            // days before DateTimeNow up to DateTimeNow.
            int PutInDays = 7;
            Ereignisparameter parameter = await _dbcontext.Ereignisparameter.Where(e => e.EreignisId == ereignisaktion.EreignisId).FirstOrDefaultAsync();
            //Falls der Parameter nicht gefunden wird, bleibt die PutInDays-Grenze bei 7-Tagen per default.
            if (ereignisaktion.Parameterwert != null)
            {
                // Int32.Parse throws a FormatException on a non-numeric Parameterwert and an
                // OverflowException on values outside the int range. Neither is caught here, so
                // the whole evaluation fails rather than falling back to 7.
                PutInDays = Int32.Parse(ereignisaktion.Parameterwert!);
            }

            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            List<JSONKonnektor> JsonKonnektor = new List<JSONKonnektor>();

            // The own tenant id is seeded into the list and also passed in, so it takes part in
            // the terminal lookup together with whatever ErhalteSubMandantenListe returns.
            List<int> mids = new List<int> { ereignisaktion.Mandant!.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant!.MandantId);

            //Query zur Ermittelung der Konnektoren geändert, weil String Casesensitive verglichen wurde.
            //Query vor der Schleife(eine Query)
            List<string> kartenterminalMacs = await _dbcontext.KartenterminalGruppe
                           .Include(k => k.Kartenterminal)
                           .Include(g => g.Gruppe)
                           .Where(e => mids.Contains(e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
                           .Select(g => g.Kartenterminal.MacAdresse.ToLower())
                           .Distinct()
                           .ToListAsync();
            // An empty MAC list means the group holds no terminals of these tenants. The else
            // branch then reports the group by name instead of contacting any connector.
            if (kartenterminalMacs.Any())
            {
                // GroupBy on MACAddress keeps one connector terminal row per MAC. A terminal known
                // to several connector contexts is queried only through the context of that first
                // row. Grouping uses the stored spelling, so rows whose MACs differ only in case
                // are not merged.
                List<BRIRENEX.Konnektor.Models.KonnektorKartenterminal> konKartenterminals = await _dbcontext.KonnektorKartenterminal
                                                                                            .Include(k => k.KonnektorKontext)
                                                                                            .Include(k => k.KonnektorKontext.Konnektor)
                                                                                            .Where(k => kartenterminalMacs.Contains(k.MACAddress.ToLower()))
                                                                                            .GroupBy(g => g.MACAddress)
                                                                                            .Select(g => g.First())
                                                                                            .ToListAsync();

                List<BRIRENEX.Konnektor.Models.KonnektorProduktInfo> konnektorProduktInfos = await _dbcontext.KonnektorProduktInfo.ToListAsync();
                // Distinct works on entity instances here. It relies on the tracked query handing
                // back one Konnektor instance per key, so each connector is contacted once.
                List<BRIRENEX.Konnektor.Models.Konnektor> Konnektoren = konKartenterminals.Select(k => k.KonnektorKontext.Konnektor).Distinct().ToList();

                // Timeout in milliseconds, handed to CreateClient of each provider API.
                int konnektoraApiTimeout = 30000; //30 Sekunden default;
                string s = await Parameters.GetParameter(_dbcontext, "KonnektorAPITimeout", konnektoraApiTimeout.ToString(), konnektoraApiTimeout.ToString());
                // A stored value that is not an integer leaves the 30000 ms default in place.
                if (Int32.TryParse(s, out int i))
                {
                    konnektoraApiTimeout = i;
                }

                // Taken once, so every terminal and every connector in this run shares the same
                // window end and the same reported time span.
                DateTime DateTimeNow = DateTime.Now;
                // The else branch handles connector terminal rows that matched none of the MACs.
                // In that case one generic connector entry without connector data is reported.
                if (Konnektoren.Count > 0)
                {
                    foreach (var konnektor in Konnektoren)
                    {
                        // Without user or password no login is attempted. The connector gets one
                        // entry with the reason, and its terminals get no put-in entries.
                        if (konnektor.Benutzer == null)
                        {
                            JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, "Benutzer im Konnektor wurde nicht gesetzt."));
                            continue;
                        }

                        if (konnektor.Passwort == null)
                        {
                            JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, "Passwort im Konnektor wurde nicht gesetzt."));
                            continue;
                        }
                        //Karteterminal unter dem aktuellen Konnektor-Context
                        //welche abgefragt werden sollen


                        List<BRIRENEX.Konnektor.Models.KonnektorKartenterminal> kartenterminals = konKartenterminals
                                                                                         .Where(k => k.KonnektorKontext.KonnektorId == konnektor.KonnektorId)
                                                                                         .OrderBy(k => k.IPAddress)
                                                                                         .ToList();



                        // Only the first product info row of the connector is used. The provider
                        // checks below are separate ifs, so a connector whose id matches no
                        // provider adds nothing to either list.
                        string? providerId = await _dbcontext.KonnektorProduktInfo
                              .Where(p => p.KonnektorId == konnektor.KonnektorId)
                              .Select(p => p.ProductVendorID)
                              .FirstOrDefaultAsync();

                        //#############Rise
                        if (providerId == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdRise())
                        {
                            try
                            {

                                //Aufruf für Rise
                                CAPIBibliothekRise capi = new CAPIBibliothekRise(konnektor.IPAddress);
                                // The client must exist with its timeout before Login, since all
                                // following calls use it.
                                capi.CreateClient(konnektoraApiTimeout);
                                bool isLogedIn = await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                                if (isLogedIn)
                                {
                                    foreach (var kartenterminal in kartenterminals)
                                    {
                                        // Rise is queried per terminal over the whole window.
                                        // Filtering by card type and topic happens locally on the
                                        // returned messages.
                                        bool retSuccess = await capi.SystemProtocol(DateTimeNow.AddDays(-PutInDays), DateTimeNow, kartenterminal.CtId);

                                        if (retSuccess)
                                        {
                                            var protokollList = capi.getSystemProtocol();

                                            JSONCardTerminalPutInInfos? putIn = new JSONCardTerminalPutInInfos();

                                            if (cardtype == "EGK")
                                            {
                                                // Counts messages containing both "EGK" and
                                                // "CARD/INSERTED". String.Contains compares
                                                // ordinally, so a differently cased message text is
                                                // not counted.
                                                putIn.egkpluginCycles = (long)protokollList.Where(
                                                    p => p.msg.Contains("EGK")
                                                    && p.msg.Contains("CARD/INSERTED")
                                                    ).Count();
                                                putIn.egkTimeSpan = DateTimeNow.AddDays(-PutInDays);
                                            }
                                            else if (cardtype == "HBA")
                                            {
                                                putIn.hbapluginCycles = (long)protokollList.Where(
                                                    p => p.msg.Contains("HBA")
                                                    && p.msg.Contains("CARD/INSERTED")
                                                    ).Count();
                                                // The time span holds the window start, not the day
                                                // count. With PutInDays = 7 it is DateTimeNow minus
                                                // seven days.
                                                putIn.hbaTimeSpan = DateTimeNow.AddDays(-PutInDays);
                                            }

                                            JsonCardTerminals.Add(new JSONCardTerminal()
                                            {
                                                CardTerminalName = kartenterminal.CardTerminalName,
                                                MACAddress = kartenterminal.MACAddress,
                                                IPAddress = kartenterminal.IPAddress,
                                                CardTerminalKonnektorConnectionStatus = new JSONCardTerminalKonnektorConnectionStatus()
                                                {
                                                    Konnektorbezeichnung = konnektor.Bezeichnung,
                                                    KonnektorConnected = kartenterminal.Connected,
                                                    GetTerminalTimeStamp = kartenterminal.GetTerminalTimeStamp
                                                },
                                                PutInInfos = putIn
                                            });
                                        }
                                        else
                                        {
                                            // Added per failing terminal. One connector can
                                            // therefore appear several times, once for each
                                            // terminal whose protocol query failed.
                                            JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, capi.getReasonPhrase(true)));
                                        }
                                    }
                                }
                                else
                                {
                                    // A failed login with no reason phrase adds no entry at all
                                    // for this connector.
                                    string? reasonPhrase = capi.getReasonPhrase(true);
                                    if (reasonPhrase != null)
                                    {
                                        JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, reasonPhrase));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception only ends this provider block. The loop continues
                                // with the next connector, and terminals already added stay in the
                                // result.
                                JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, ex.Message));
                            }
                        }

                        //#############KoCo
                        if (providerId == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdKoCo())
                        {
                            //KoCo Addon
                            try
                            {
                                // KoCo filters on the connector side. The search pattern joins
                                // topic, card type and CtID with '%', and the count comes from
                                // GetAnzahlEvents instead of a local list.
                                CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(konnektor.IPAddress);
                                capi.CreateClient(konnektoraApiTimeout);
                                bool isLogedIn = await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                                if (isLogedIn)
                                {
                                    foreach (var kartenterminal in kartenterminals)
                                    {
                                        bool retSuccess = await capi.ProtokollSuchen(DateTimeNow.AddDays(-PutInDays), DateTimeNow, $"CARD/INSERTED%CardType={cardtype}%CtID={kartenterminal.CtId}");
                                        if (retSuccess)
                                        {
                                            JSONCardTerminalPutInInfos putIn = new JSONCardTerminalPutInInfos();

                                            if (cardtype == "EGK")
                                            {
                                                putIn.egkpluginCycles = capi.GetAnzahlEvents();
                                                putIn.egkTimeSpan = DateTimeNow.AddDays(-PutInDays);
                                            }
                                            else if (cardtype == "HBA")
                                            {
                                                putIn.hbapluginCycles = capi.GetAnzahlEvents();
                                                putIn.hbaTimeSpan = DateTimeNow.AddDays(-PutInDays);
                                            }

                                            JsonCardTerminals.Add(new JSONCardTerminal()
                                            {
                                                CardTerminalName = kartenterminal.CardTerminalName,
                                                MACAddress = kartenterminal.MACAddress,
                                                IPAddress = kartenterminal.IPAddress,
                                                CardTerminalKonnektorConnectionStatus = new JSONCardTerminalKonnektorConnectionStatus()
                                                {
                                                    Konnektorbezeichnung = konnektor.Bezeichnung,
                                                    KonnektorConnected = kartenterminal.Connected,
                                                    GetTerminalTimeStamp = kartenterminal.GetTerminalTimeStamp
                                                },
                                                PutInInfos = putIn
                                            });

                                        }
                                        else
                                        {
                                            JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, capi.GetReasonPhrase(true)));
                                        }
                                    }
                                }
                                else
                                {
                                    string? reasonPhrase = capi.GetReasonPhrase(true);
                                    if (reasonPhrase != null)
                                    {
                                        JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, reasonPhrase));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, ex.Message));
                            }
                        }

                        //#############Secunet
                        if (providerId == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdSecunet() || providerId == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdeHex())
                        {
                            //Secunet Addon
                            try
                            {
                                // Secunet and eHex connectors share this API path.
                                CAPIBibliothekSecunet secunet = new CAPIBibliothekSecunet(konnektor.IPAddress);
                                secunet.CreateClient(konnektoraApiTimeout);
                                bool isLogedIn = await secunet.BenutzerAnmelden(konnektor.Benutzer, konnektor.Passwort);
                                if (isLogedIn)
                                {
                                    foreach (var kartenterminal in kartenterminals)
                                    {
                                        // Secunet expects the window as Unix timestamps, converted
                                        // here from the same DateTimeNow-based bounds as the other
                                        // providers.
                                        int retStatus = await secunet.ProtokollSuchen(
                                            DateTimeToUnixTimestamp(DateTimeNow.AddDays(-PutInDays)),
                                            DateTimeToUnixTimestamp(DateTimeNow),
                                            "system",
                                            "OP",
                                            "false",
                                            $"%topic=CARD/INSERTED%{cardtype}%CtID={kartenterminal.CtId}%",
                                            "I",
                                            "false"
                                            );
                                        if (retStatus == 200 || retStatus == 404)//Secunet gibt HTTPOK(200) oder NotFound(404) bei NullProtokollauszug
                                        {
                                            JSONCardTerminalPutInInfos putIn = new JSONCardTerminalPutInInfos();
                                            if (cardtype == "EGK")
                                            {
                                                putIn.egkpluginCycles = secunet.GetAnzahlEvents();
                                                putIn.egkTimeSpan = DateTimeNow.AddDays(-PutInDays);
                                            }
                                            else if (cardtype == "HBA")
                                            {
                                                putIn.hbapluginCycles = secunet.GetAnzahlEvents();
                                                putIn.hbaTimeSpan = DateTimeNow.AddDays(-PutInDays);
                                            }

                                            JsonCardTerminals.Add(new JSONCardTerminal()
                                            {
                                                CardTerminalName = kartenterminal.CardTerminalName,
                                                MACAddress = kartenterminal.MACAddress,
                                                IPAddress = kartenterminal.IPAddress,
                                                CardTerminalKonnektorConnectionStatus = new JSONCardTerminalKonnektorConnectionStatus()
                                                {
                                                    Konnektorbezeichnung = konnektor.Bezeichnung,
                                                    KonnektorConnected = kartenterminal.Connected,
                                                    GetTerminalTimeStamp = kartenterminal.GetTerminalTimeStamp
                                                },
                                                PutInInfos = putIn
                                            });
                                        }
                                        else
                                        {
                                            JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, secunet.GetReasonPhrase(true)));
                                        }
                                    }
                                }
                                else
                                {
                                    string? reasonPhrase = secunet.GetReasonPhrase(true);
                                    if (reasonPhrase != null)
                                    {
                                        JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, reasonPhrase));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                JsonKonnektor.Add(SetKonnektorStatus(konnektor, null, null, ex.Message));
                            }
                        }
                    }
                }
                else
                {
                    if (Konnektoren.Count == 0)
                    {
                        if (Konnektoren.Count == 0) //Keine Konnektoren in der Monitroingsongruppe
                        {
                            string? konnektormsg = "Derzeit sind keine Konnektoren in den jeweilien Kartenterminals vorhanden.";
                            string? detailmsg = "Bitte fügen Sie mindestens einen Konnektor zum Kartenterminal hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                            JsonKonnektor.Add(SetKonnektorStatus(null, null, detailmsg, konnektormsg));
                        }
                    }
                }
            }
            else
            {
                //Keine Terminals in der Monitoringgruppe
                string? gruppenname;
                // The group name is looked up in the database when the navigation is not loaded. A
                // missing group gives an empty name so the messages below can still be built.
                if (ereignisaktion.Gruppe?.Gruppenname == null)
                {
                    gruppenname = await _dbcontext.Gruppe
                        .Where(g => g.GruppeId == ereignisaktion.GruppeId)
                        .Select(g => g.Gruppenname)
                        .FirstOrDefaultAsync();
                    gruppenname = gruppenname ?? string.Empty;
                }
                else
                    gruppenname = ereignisaktion.Gruppe?.Gruppenname;
                string? terminalsmsg = $@"Derzeit sind keine Kartenterminals in dieser Gruppe {gruppenname} enthalten.";
                string? detailmsg = $@"Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe {gruppenname} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                // A placeholder terminal entry without name, MAC or IP. It carries only the hint
                // and the message text.
                JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, detailmsg, terminalsmsg));
                sendEMail = true;
            }

            JSONEventResult JSONEvent = SetEventResult(ereignisaktion, parameter, JsonCardTerminals, JsonKonnektor);
            return (JSONEvent, sendEMail);
        }

        #region Card Terminal Dienste trennen

#if false // Doppelt: gebaut wird Eventaktivitaeten_Kartenterminal_nichterreichbar in MonitoringServiceController.CardterminalsShutdownTracking.cs
        /// <summary>
        /// Ermittelt die Daten zur Verbindungstrennung von Kartenterminals
        /// </summary>
        /// <param name="_dbcontext">Datenbankcontext</param>
        /// <param name="ereignisaktion">Aktuell zu bearbeitende Ereignisaktion</param>
        /// <returns>JSONEventResult mit Datensätzen der getrennten Terminals</returns>
        private async Task<(JSONEventResult, bool)> CardterminalsShutdownTracking(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            // Returns the event result plus a mail flag. Terminals are taken from all tenants of
            // the action, not only from its group.
            bool sendEMail = true;
            List<JSONCardTerminal> jsonCardTerminalList = new List<JSONCardTerminal>();
            List<JSONKonnektor> jsonKonnektorList = new List<JSONKonnektor>();

            //Alarmparameter holen
            Ereignisparameter parameter = await _dbcontext.Ereignisparameter.Where(e => e.EreignisaktionId == ereignisaktion.EreignisaktionId).FirstOrDefaultAsync();

            //Alarmmandanten rekursiv prüfen
            List<int> mandantids = new List<int> { (int)ereignisaktion.Mandant!.MandantId };
            // The own tenant id is seeded and also passed, so it is part of the tenant filter
            // below.
            mandantids = await ErhalteSubMandantenListe(_dbcontext, mandantids, (int)ereignisaktion.Mandant!.MandantId);

            //HeartBeat des Terminals in Sekunden umrechnen
            long ticksHeartBeatInSecs = KartenterminalHeartBeat.GetTicks(_dbcontext);

            //Konnektoren holen
            List<BRIRENEX.Konnektor.Models.KonnektorProduktInfo> konnektorProduktInfos = await _dbcontext.KonnektorProduktInfo.ToListAsync();

            //Kartenterminals, die gerade so getrennt sind (Datenbank veraltet, zwischen den Hartbeats fehlen noch die Aktualisierungen in der TMS-DB), holen
            //DateitimeNow minus HeartBeatintervall
            DateTime unixStartTimeStamp = new DateTime(new DateTime(1970, 1, 1).Ticks, DateTimeKind.Utc).AddHours(-2);
            unixStartTimeStamp = unixStartTimeStamp.AddTicks((DateTime.Now.Ticks - ticksHeartBeatInSecs));
            double unixGetTime = DateTime.Now.AddTicks(-ticksHeartBeatInSecs).Subtract(new DateTime(new DateTime(1970, 1, 1).Ticks, DateTimeKind.Utc).AddHours(-2)).TotalSeconds;
            Konnektor.Models.KonnektorKartenterminal konnektorKartenterminal = new BRIRENEX.Konnektor.Models.KonnektorKartenterminal();

            // Candidates are terminals of these tenants that are marked disconnected or whose
            // GetTerminalTimeStamp is older than the value from KartenterminalGetTime, further
            // bounded by the timestamp conditions.
            List<Kartenterminal> kartenterminals = await _dbcontext.Kartenterminal
                                                                            .Include(k => k.KartenterminalGruppenZuordnung)
                                                                            .ThenInclude(k => k.Gruppe)
                                                                            .ThenInclude(k => k.Mandant)
                                                                                .Where(e =>
                                                                                    mandantids.Contains((int)e.MandantId)
                                                                                        && (e.Connected == false || e.GetTerminalTimeStamp < KartenterminalGetTime.GetTimeDiffAsync(_dbcontext).Result)
                                                                                            && e.GetTerminalTimeStamp < unixGetTime
                                                                                                && e.Timestamp > unixGetTime)
                                                                                                    .ToListAsync();

            if (kartenterminals.Any())
            {
                foreach (var kartenterminal in kartenterminals)
                {
                    BRIRENEX.Konnektor.Models.KonnektorKartenterminal? konnektorKartenterminals = null;

                    // Only the parameter value "1" makes connectors be contacted. Any other value
                    // adds a plain terminal entry per candidate.
                    if (parameter.Wert == "1")
                    {
                        // Exact MAC comparison; whether case matters depends on the database
                        // collation. With several matches only the first row is used.
                        konnektorKartenterminals = await _dbcontext.KonnektorKartenterminal
                                                                   .Include(k => k.KonnektorKontext)
                                                                   .Include(k => k.KonnektorKontext.Konnektor)
                                                                        .Where(k => k.MACAddress == kartenterminal.MacAdresse)
                                                                        .FirstOrDefaultAsync();

                        // Read again for every terminal, so a changed setting takes effect within
                        // the same run.
                        int konnektoraApiTimeout = 30000; //30 Sekunden default;
                        string s = await Parameters.GetParameter(_dbcontext, "KonnektorAPITimeout", konnektoraApiTimeout.ToString(), konnektoraApiTimeout.ToString());
                        if (Int32.TryParse(s, out int i))
                        {
                            konnektoraApiTimeout = i;
                        }

                        // Without a matching connector terminal row or context, the terminal is
                        // skipped and nothing is reported for it.
                        if (konnektorKartenterminals?.KonnektorKontext != null)
                        {
                            //Das KarteterminalList.Connected-Flag aus der TMS-Datenbank aktualisieren
                            kartenterminal.Connected = konnektorKartenterminals.Connected;
                            // The Connected flag is copied from the connector record and saved
                            // before any connector is called. The saved value stays even if the
                            // API calls below fail.
                            await _dbcontext.SaveChangesAsync();

                            var konnektor = konnektorKartenterminals.KonnektorKontext.Konnektor;
                            // Ticks divided by TicksPerSecond give whole seconds for the log text.
                            string getTime = (unixStartTimeStamp.Ticks / TimeSpan.TicksPerSecond).ToString();
                            string secondsTicks = (konnektorKartenterminals.GetTerminalTimeStamp - kartenterminal.GetTerminalTimeStamp).ToString();
                            string kartenterminalInfo = $"Name: {kartenterminal.CardTerminalName},IP: {kartenterminal.IpAdresse}, Mac: {kartenterminal.MacAdresse}";
                            string logMessage = $"Benutzer ({ereignisaktion.Erstelldurch}) im Mandanten ({ereignisaktion.Mandant.Mandantenname}) = Ticks eingelesen in den letzten Sekunden: {getTime}, Kartenerminal.GetTerminalTimeStamp: {konnektorKartenterminals.GetTerminalTimeStamp}, TMS.GetTerminalTimeStamp: {kartenterminal.GetTerminalTimeStamp}, unterschied: {secondsTicks}, NOK, verlorene Verbindung: {kartenterminalInfo} Konnektor: {konnektorKartenterminals.IPAddress}";

                            Task writelog = Task.Run(() => WriteLog.WriteEntry(_dbcontext, null, logMessage, null));
                            await writelog;

                            // A context without a connector is reported with empty connector
                            // fields, because SetKonnektorStatus accepts null.
                            if (konnektor == null)
                            {
                                jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, "Im Konnektor wurde kein Eintrag vorgenommen."));
                                continue;
                            }

                            if (konnektor.Benutzer == null)
                            {
                                jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, "Benutzer im Konnektor wurde nicht gesetzt."));
                                continue;
                            }

                            if (konnektor.Passwort == null)
                            {
                                jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, "Passwort im Konnektor wurde nicht gesetzt."));
                                continue;
                            }

                            //KonnektorProvider holen
                            RiseConnectorAPI.KonnektorDiscovery konnektorDisc = new RiseConnectorAPI.KonnektorDiscovery();

                            //##Rise
                            //Aufruf für Rise
                            if (konnektorDisc.GetKonnektorProvider(jsonKonnektorList, konnektorProduktInfos, konnektor) == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdRise())
                            {
                                CAPIBibliothekRise capi = new CAPIBibliothekRise(konnektor.IPAddress);
                                capi.CreateClient(konnektoraApiTimeout);
                                bool isLogedIn = await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                                if (isLogedIn)
                                {
                                    // The window runs from the terminal's first sighting until one
                                    // minute after the current local time. Entries stamped
                                    // slightly later than this host's clock are still included.
                                    bool retSuccess = await capi.SystemProtocol(kartenterminal.Terminalfirstseen, DateTime.Now.AddMinutes(1), kartenterminal.CtId);
                                    if (retSuccess)
                                    {
                                        var protokollList = capi.getSystemProtocol();
                                        (bool connectUp, List<CAPIJsonRiseSystemProtocol> firstconnectUp, List<CAPIJsonRiseSystemProtocol> lastconnectUp) = ConnectionUpDown(protokollList, "CARD/CONNECTION/UP");

                                        // Rise hands over the full protocol list. KoCo and Secunet
                                        // instead pass the first and last UP lists from
                                        // ConnectionUpDown.
                                        GetConnectionStateTimestamp(jsonCardTerminalList,
                                                                    jsonKonnektorList,
                                                                    kartenterminal,
                                                                    konnektor,
                                                                    false,
                                        konnektorKartenterminals.GetTerminalTimeStamp,
                                                                    protokollList);
                                    }
                                    else
                                    {
                                        jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, capi.getReasonPhrase(true)));
                                    }
                                }
                                else
                                {
                                    string? reasonPhrase = capi.getReasonPhrase(true);
                                    if (reasonPhrase != null)
                                    {
                                        jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, reasonPhrase));
                                    }
                                }
                            }

                            if (konnektorDisc.GetKonnektorProvider(jsonKonnektorList, konnektorProduktInfos, konnektor) == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdKoCo())
                            {
                                CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(konnektor.IPAddress);
                                capi.CreateClient(konnektoraApiTimeout);

                                bool isLogedIn = await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                                if (isLogedIn)
                                {
                                    // KoCo narrows the search on the connector side to this
                                    // terminal's CtID via the '%'-separated pattern.
                                    bool retSuccess = await capi.ProtokollSuchen(kartenterminal.Terminalfirstseen, DateTime.Now.AddMinutes(1), $"CARD/CONNECTION/DOWN%CtID={kartenterminal.CtId}");
                                    if (retSuccess)
                                    {
                                        var protokollList = capi.getSystemProtocol();
                                        (bool connectUp, List<CAPIJsonRiseSystemProtocol> firstconnectUp, List<CAPIJsonRiseSystemProtocol> lastconnectUp) = ConnectionUpDown(protokollList, "CARD/CONNECTION/UP");

                                        GetConnectionStateTimestamp(jsonCardTerminalList,
                                                                    jsonKonnektorList,
                                                                    kartenterminal,
                                                                    konnektor,
                                                                    false,
                                                                     konnektorKartenterminals.GetTerminalTimeStamp,
                                                                     null,
                                                                     lastconnectUp,
                                                                     firstconnectUp);
                                    }
                                    else
                                    {
                                        jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, capi.GetReasonPhrase(true)));
                                    }
                                }
                                else
                                {
                                    string? reasonPhrase = capi.GetReasonPhrase(true);
                                    if (reasonPhrase != null)
                                    {
                                        jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, reasonPhrase));
                                    }
                                }
                            }

                            // Secunet and eHex share this path. The provider is resolved again for
                            // each branch condition.
                            if (konnektorDisc.GetKonnektorProvider(jsonKonnektorList, konnektorProduktInfos, konnektor) == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdSecunet() || konnektorDisc.GetKonnektorProvider(jsonKonnektorList, konnektorProduktInfos, konnektor) == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdeHex())
                            {
                                //##Secunet
                                //Aufruf für Secunet

                                CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(konnektor.IPAddress);
                                capi.CreateClient(konnektoraApiTimeout);
                                bool isLogedIn = await capi.BenutzerAnmelden(konnektor.Benutzer, konnektor.Passwort);
                                if (isLogedIn)
                                {
                                    int retSuccess = await capi.ProtokollSuchen(
                                        DateTimeToUnixTimestamp(kartenterminal.Terminalfirstseen),
                                        DateTimeToUnixTimestamp(DateTime.Now.AddMinutes(1)),
                                        "system",
                                        "OP",
                                        "false",
                                        $"%topic=CARD/CONNECTION/DOWN%CtID={kartenterminal.CtId}%",
                                        "I",
                                        "false");
                                    // 404 is handled like 200, so the result is passed on as an
                                    // empty protocol extract.
                                    if (retSuccess == 200 || retSuccess == 404)//Secunet gibt HTTPOK(200) oder NotFound(404) bei NullProtokollauszug
                                    {
                                        var protokollList = capi.getSystemProtocol();
                                        (bool connectUp, List<CAPIJsonRiseSystemProtocol> firstconnectUp, List<CAPIJsonRiseSystemProtocol> lastconnectUp) = ConnectionUpDown(protokollList, "CARD/CONNECTION/UP");

                                        GetConnectionStateTimestamp(jsonCardTerminalList,
                                                                    jsonKonnektorList,
                                                                    kartenterminal,
                                                                    konnektor,
                                                                    false,
                                                                     konnektorKartenterminals.GetTerminalTimeStamp,
                                                                     null,
                                                                     lastconnectUp,
                                                                     firstconnectUp);
                                    }
                                    else
                                    {
                                        jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, capi.GetReasonPhrase(true)));
                                    }
                                }
                                else
                                {
                                    string? reasonPhrase = capi.GetReasonPhrase(true);
                                    if (reasonPhrase != null)
                                    {
                                        jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, reasonPhrase));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        sendEMail = true;
                        //Meldungsausgabe ist aus. Beim Auto-Recovery soll der Kanal net gesendet werden
                        jsonCardTerminalList.Add(SetCardTerminalStatus(kartenterminal, konnektorKartenterminals));
                    }
                }
            }
            else //Kartenterminals wurden im Alarm gar nicht gefunden. Stand aSynced
            {
                string? terminalsmsg;
                string? gruppenname;
                string? detailmsg;
                // Same group name fallback as in GetCardPutInBehaviour. An unknown group gives an
                // empty name in the messages.
                if (ereignisaktion.Gruppe == null || ereignisaktion.Gruppe.Gruppenname == null)
                {
                    gruppenname = await _dbcontext.Gruppe
                        .Where(g => g.GruppeId == ereignisaktion.GruppeId)
                        .Select(g => g.Gruppenname)
                        .FirstOrDefaultAsync();
                    if (gruppenname == null)
                    {
                        gruppenname = string.Empty;
                    }
                }
                else
                    gruppenname = ereignisaktion.Gruppe.Gruppenname;

                terminalsmsg = $@"Derzeit sind keine Kartenterminals in dieser Gruppe {gruppenname} enthalten.";
                detailmsg = $@"Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe {gruppenname} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                jsonCardTerminalList.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, detailmsg, terminalsmsg));
                sendEMail = true;

            }

            JSONEventResult JSONEvent = SetEventResult(ereignisaktion, parameter, jsonCardTerminalList, jsonKonnektorList);
            return (JSONEvent, sendEMail);
        }
#endif
        #endregion

        #region Card Terminal Dienste neu starten

#if false // Doppelt: gebaut wird GetTaskKonnektorReboot in MonitoringServiceController.KonnektorReboot.cs
        /// <summary>
        /// Ermittelt die Daten zur Konnektorbasierter Neustart der Kartendienste
        /// </summary>
        /// <param name="_dbcontext">Datenbankcontext</param>
        /// <param name="ereignisaktion">Aktuell zu bearbeitende Ereignisaktion</param>
        /// <returns>JSONEventResult mit Datensätzen der getrennten Terminals</returns>
        private async Task<(JSONEventResult, bool)> RebootKonnektor(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            // Returns the event result plus a mail flag. Candidates are all disconnected terminals
            // of the tenants, independent of the action's group, ordered by name.
            bool sendAlarm = false;
            bool sendEMail = true;
            List<JSONCardTerminal> jsonCardTerminalList = new List<JSONCardTerminal>();
            List<JSONKonnektor> jsonKonnektorList = new List<JSONKonnektor>();

            //Holen Alarmparameter
            Ereignisparameter parameter = await _dbcontext.Ereignisparameter.Where(e => e.EreignisaktionId == ereignisaktion.EreignisaktionId).FirstOrDefaultAsync();

            List<int> mids = new List<int> { (int)ereignisaktion.Mandant!.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, (int)ereignisaktion.Mandant!.MandantId);

            List<TerminalManagementsystem.Models.Kartenterminal> kartenterminals = await _dbcontext.Kartenterminal
                                                                                                   .Include(k => k.KartenterminalGruppenZuordnung)
                                                                                                   .ThenInclude(k => k.Gruppe)
                                                                                                   .ThenInclude(k => k.Mandant)
                                                                                                   .Where(e => mids.Contains((int)e.MandantId) && e.Connected == false)
                                                                                                   .OrderBy(k => k.Kartenterminalname)
                                                                                                   .ToListAsync();

            if (kartenterminals.Any())
            {
                foreach (var kartenterminal in kartenterminals)
                {
                    // Only the first connector terminal row with this exact MAC is used.
                    BRIRENEX.Konnektor.Models.KonnektorKartenterminal? konnektorKartenterminal = await _dbcontext.KonnektorKartenterminal
                                                                                     .Include(k => k.KonnektorKontext)
                                                                                     .Include(k => k.KonnektorKontext.Konnektor)
                                                                                     .Where(k => k.MACAddress == kartenterminal.MacAdresse)
                                                                                     .FirstOrDefaultAsync();

                    // Terminals without a connector context are skipped without any entry.
                    if (konnektorKartenterminal?.KonnektorKontext != null)
                    {
                        var konnektor = konnektorKartenterminal.KonnektorKontext.Konnektor;
                        if (konnektor == null)
                        {
                            // The entry carries only the message. No connector exists to describe.
                            jsonKonnektorList.Add(SetKonnektorStatus(null, null, null, "Im Konnektor wurde kein Eintrag vorgenommen."));
                            continue;
                        }

                        if (konnektor.Benutzer == null)
                        {
                            jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, "Benutzer im Konnektor wurde nicht gesetzt."));
                            continue;
                        }

                        if (konnektor.Passwort == null)
                        {
                            jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, "Passwort im Konnektor wurde nicht gesetzt."));
                            continue;
                        }

                        //KonnektorProvider holen

                        RiseConnectorAPI.KonnektorDiscovery konnektorDisc = new RiseConnectorAPI.KonnektorDiscovery();


                        //##Rise
                        if (konnektorDisc.GetKonnektorProvider(jsonKonnektorList, null, konnektor) == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdRise())
                        {
                            //Aufruf für Rise
                            CAPIBibliothekRise capi = new CAPIBibliothekRise(konnektor.IPAddress);
                            await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                            // A false result means the system information could not be read. The
                            // reason phrase is reported and no restart is tried.
                            bool isRebootEnabled = await capi.SystemInformationGet();

                            // Wenn Kartendienste konfiguriert sind
                            if (isRebootEnabled)
                            {
                                var rebootstatus = capi.getSystemInformationGet();
                                // RebootState is compared against two exact strings. Any other
                                // value, including null, ends in the hint entry below.
                                if (rebootstatus.RebootState == "no_reboot_required")
                                {
                                    //Nur wenn der Konnektor Kartendienste Funktion aktiv ist, wird die Restart-Funktion ausgeführt
                                    if (capi.getSystemInformationGet().Services.Contains("CARD"))
                                    {
                                        // Restart der Kartendienste
                                        bool isCardRestarted = await capi.RestartCardActivation();

                                        //sendAlarm ist bei Erfolg true und im Fehlerfall false
                                        if (isCardRestarted)
                                            sendAlarm = true;
                                        else
                                            sendAlarm = false;
                                        // Rise adds the terminal entry whether or not the restart
                                        // succeeded. KoCo below adds it only on success.
                                        jsonCardTerminalList.Add(SetCardTerminalStatus(kartenterminal, konnektorKartenterminal));
                                    }
                                    else
                                    {
                                        // bei Nichtvorhandensein der Dienste keine Aktivitäten.
                                        sendAlarm = false;
                                    }
                                }
                                else if (rebootstatus.RebootState == "reboot_required")
                                {
                                    //Wenn der RestartState auf Reboot steht, dann wird die Retsart-Funktion ebenfalls ausgeführt
                                    if (await capi.RestartCardActivation())
                                        sendAlarm = true;
                                    else
                                        sendAlarm = false;
                                    // Also added regardless of the restart result.
                                    jsonCardTerminalList.Add(SetCardTerminalStatus(kartenterminal, konnektorKartenterminal));
                                }
                                else
                                {
                                    //Hier muss ein Fehler in die Email rein..Der Alarm ist abgefeuert worden, die EMail darf also nicht unterdrückt werden
                                    jsonCardTerminalList.Add(SetCardTerminalStatus(null, konnektorKartenterminal, null, null, null, null, null, null, null, null, null, null, null, "Achtung, der Neustart-Status des Konnektor konnte nicht korrekt gelesen werden."));
                                    sendAlarm = false;
                                }
                            }
                            else
                            {
                                // Reported once per terminal. A connector serving several
                                // disconnected terminals appears once for each of them.
                                jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, capi.getReasonPhrase(true)));
                            }
                        }

                        //##Secunet
                        if (konnektorDisc.GetKonnektorProvider(jsonKonnektorList, null, konnektor) == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdSecunet() || konnektorDisc.GetKonnektorProvider(jsonKonnektorList, null, konnektor) == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdeHex())
                        {
                            //Aufruf für Secunet

                            CAPIBibliothekSecunet capi = new CAPIBibliothekSecunet(konnektor.IPAddress);
                            // The login result is only checked together with the service check
                            // below. Both must be true before any restart.
                            bool isLogedIn = await capi.BenutzerAnmelden(konnektor.Benutzer, konnektor.Passwort);
                            bool isCardConnectorService = await capi.IsCardConnectorServiceAsync();

                            //Nur wenn der Konnektor Kartendienste Funktion aktiv ist, wird die Restart-Funktion ausgeführt
                            if (isLogedIn && isCardConnectorService)
                            {
                                // Restart der Kartendienste
                                bool isCardRestarted = await capi.RestartDeviceAsync();

                                if (isCardRestarted)
                                {
                                    sendEMail = true;
                                    jsonCardTerminalList.Add(SetCardTerminalStatus(kartenterminal, konnektorKartenterminal));
                                }
                                else
                                {
                                    // The failure entry is written before the second attempt, so
                                    // it stays in the result even when the retry succeeds. Name,
                                    // MAC and IP come from the connector terminal row.
                                    jsonCardTerminalList.Add(SetCardTerminalStatus(null, konnektorKartenterminal, null, null, null, null, null, null, null, null, null, null, null, "Achtung, der Konnektor konnte im ersten Versuch nicht neugestartet werden.", capi.GetReasonPhrase(true)));

                                    //Bei Secunet besteht die Möglichkeit, dass RestartCardActivation fehl läuft, weil der Konnektor im Reboot ist
                                    //Für den 2.ten Versuch dann einfach sicherheitshalber den cardconnectoradapter-service neustarten
                                    bool isRestarted = await capi.RestartCardActivation(true);
                                    // The fallback restarts card activation with the flag set to
                                    // true. Only this second attempt decides sendAlarm.
                                    if (isRestarted)
                                    { sendAlarm = true; }
                                    else
                                    {
                                        //Fehlgeschlagen, kein Retry an dieser Stelle. Der Alarm wird nicht gesendet, 5 Minuten bis zum nächsten Alarmlauf
                                        //Ggf. sprinten wir dann schon schneller als die 5 Minuten, die der Poller braucht.
                                        //Bei Secunet 2.11.0 ist das Neustartverhalten bereits verbessert.
                                        sendAlarm = false;
                                    }
                                }
                            }
                            else
                            {
                                // Covers both a failed login and a connector without the card
                                // connector service. The reason phrase comes from the last call
                                // made.
                                jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, capi.GetReasonPhrase(true)));
                            }
                        }

                        //##KoCo
                        if (konnektorDisc.GetKonnektorProvider(jsonKonnektorList, null, konnektor) == TerminalManagementsystem.Data.KonnektorProvider.getProviderIdKoCo())
                        {
                            //Aufruf für KoCo
                            CAPIBibliothekKoCo capi = new CAPIBibliothekKoCo(konnektor.IPAddress);
                            await capi.Login(konnektor.Benutzer, konnektor.Passwort);
                            bool isCardActivationEnabled = await capi.SystemInformationGetAsync();

                            //Nur wenn der Konnektor Kartendienste Funktion aktiv ist, wird die Restart-Funktion ausgeführt
                            if (isCardActivationEnabled)
                            {
                                var rebootstatus = capi.getSystemInformationGet();
                                // Same state strings as for Rise. Here the terminal entry is only
                                // added when the restart succeeds.
                                if (rebootstatus.RebootState == "no_reboot_required")
                                {
                                    //Nur wenn der Konnektor Kartendienste Funktion aktiv ist, wird die Restart-Funktion ausgeführt
                                    if (capi.getSystemInformationGet().Services.Contains("CARD"))
                                    {
                                        bool isCardRestarted = await capi.RestartCardActivation();

                                        if (isCardRestarted)
                                        {
                                            sendAlarm = true;
                                            jsonCardTerminalList.Add(SetCardTerminalStatus(kartenterminal, konnektorKartenterminal));
                                        }
                                        else
                                            sendAlarm = false;
                                    }
                                    else
                                    {
                                        sendAlarm = false;
                                    }
                                }
                                else if (rebootstatus.RebootState == "reboot_required")
                                {
                                    //Wenn der RestartState eschon auf Reboot steht, dann wird aber trotzdem noch die Dienste neu gestested um es ggf. anzuschubsen.
                                    if (await capi.RestartCardActivation())
                                    {
                                        sendAlarm = true;
                                        jsonCardTerminalList.Add(SetCardTerminalStatus(kartenterminal, konnektorKartenterminal));
                                    }
                                    else
                                        sendAlarm = false;
                                }
                                else
                                {
                                    //Hier muss ein Fehler in die Email rein..Der Alarm ist abgefeuert worden, die EMail darf also nicht unterdrückt werden
                                    jsonCardTerminalList.Add(SetCardTerminalStatus(null, konnektorKartenterminal, null, null, null, null, null, null, null, null, null, null, null, "Achtung, der Neustart-Status des Konnektor konnte nicht korrekt gelesen werden."));
                                    sendAlarm = false;
                                }
                            }
                            else
                            {
                                jsonKonnektorList.Add(SetKonnektorStatus(konnektor, null, null, capi.GetReasonPhrase(true)));
                            }
                        }
                    }
                }
            }
            else
            {
                //Keine Terminals offline gefunden
                jsonCardTerminalList.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, "Keine Kartenterminals mit getrennten Kartendiensten vorhanden.", "Es konnte mit dem Konnektor keine Verbindungstrennung der Kartendienste festgestellt werden. Alles gut."));
                sendEMail = true;
            }

            JSONEventResult JSONEvent = SetEventResult(ereignisaktion, parameter, jsonCardTerminalList, jsonKonnektorList);
            return (JSONEvent, sendEMail);
        }
#endif
        #endregion
        #region Allgemeine Aufraeumfunktionen

        /// <summary>
        /// Builds a connector entry. With a null connector, name, description and label become
        /// empty strings while IP and LAN status stay null. The Exception parameter carries message
        /// text, not an exception object.
        /// </summary>
        private JSONKonnektor SetKonnektorStatus(
            Konnektor.Models.Konnektor? konnektor = null,
            JSONKonnektorConnectionStatus? Verbindungsstatus = null,
            string? Hint = null,
            string? Exception = null
            )
        {
            JSONKonnektor JsonKonnektor = new JSONKonnektor()
            {
                KonnektorName = konnektor?.Konnektorname ?? string.Empty,
                IPAddress = konnektor?.IPAddress ?? null,
                KonnektorBeschreibung = konnektor?.Beschreibung ?? string.Empty,
                KonnektorBezeichnung = konnektor?.Bezeichnung ?? string.Empty,
                KonnektorLANStatus = konnektor?.LANStatus,
                Verbindungsstatus = Verbindungsstatus,
                Hint = Hint,
                Exception = Exception
            };
            return JsonKonnektor;
        }
        /// <summary>
        /// Builds a terminal entry. A TMS terminal takes precedence over the connector row for
        /// name, MAC and IP, and uses SICCTName as the name. With both null these three fields stay
        /// null and only the passed values are set.
        /// </summary>
        private JSONCardTerminal SetCardTerminalStatus(
            TerminalManagementsystem.Models.Kartenterminal? kartenterminal = null,
            BRIRENEX.Konnektor.Models.KonnektorKartenterminal? KonnektorKartenterminal = null,
            JSONCardTerminalConnectionStatus? Verbindungsstatus = null,
            JSONCardTerminalMacAddresses? MacAddresses = null,
            JSONCardTerminalAdministrationParameter? Einstellungen = null,
            JSONCardTerminalCredentialParameter? Credentials = null,
            JSONgSMCKTParameter? gSMCKT = null,
            JSONCardTerminalNetworkParameter? Netzwerk = null,
            JSONCardTerminalRemotePIN? remotePIN = null,
            JSONCardTerminalFirmwareParameter? Firmware = null,
            JSONCardTerminalAnnouncementParameter? Announcement = null,
            JSONCardTerminalPairingInfo? PairingInfo = null,
            JSONCardTerminalKonnektorConnectionStatus? KonnektorConnectionStatus = null,
            string? Hint = null,
            string? Exception = null
            )
        {

            string? tname = null, tmac = null, tip = null;
            if (kartenterminal != null)
            {
                tname = kartenterminal.SICCTName;
                tmac = kartenterminal.MacAdresse;
                tip = kartenterminal.IpAdresse;
            }
            else if (KonnektorKartenterminal != null)
            {
                tname = KonnektorKartenterminal.CardTerminalName;
                tmac = KonnektorKartenterminal.MACAddress;
                tip = KonnektorKartenterminal.IPAddress;
            }
            JSONCardTerminal JsonCardTerminals = new JSONCardTerminal()
            {
                CardTerminalName = tname,
                MACAddress = tmac,
                IPAddress = tip,
                Verbindungsstatus = Verbindungsstatus,
                MacAddresses = MacAddresses,
                Einstellungen = Einstellungen,
                Credentials = Credentials,
                gSMCKT = gSMCKT,
                Netzwerk = Netzwerk,
                RemotePin = remotePIN,
                Firmware = Firmware,
                Announcement = Announcement,
                PairingInfo = PairingInfo,
                CardTerminalKonnektorConnectionStatus = KonnektorConnectionStatus,
                Hint = Hint,
                Exception = Exception
            };
            return JsonCardTerminals;

        }
        /// <summary>
        /// Wraps a message into a failed result with Status "NOK". Ereignis must be loaded, since
        /// its name and description are read without a null check. A null Mandant is shown as "Alle
        /// Mandanten".
        /// </summary>
        private JSONEventResult GetErrorMessage(Ereignisaktion ereignisaktion, string exceptionMessage)
        {
            List<JSONCardTerminal> jsonCardTerminalList = new List<JSONCardTerminal>();
            // The message sits in a terminal entry, so it appears in EventResult, not in
            // KonnektorEventResult.
            jsonCardTerminalList.Add(new JSONCardTerminal { Exception = exceptionMessage });
            JSONEventResult JSONEvent = new JSONEventResult()
            {
                Event = new JSONEventProperty()
                {
                    Actionname = ereignisaktion.Ereignis.Ereignisname,
                    EventName = ereignisaktion.Ereignis.Ereignisname,
                    EventDescription = ereignisaktion.Ereignis.Beschreibung,
                    EventTimeStamp = DateTime.Now,
                    EventUser = "Ereignisprozess",
                    Mandant = ereignisaktion.Mandant == null ? "Alle Mandanten" : ereignisaktion.Mandant.Mandantenname,
                    Status = "NOK"
                },
                EventResult = jsonCardTerminalList
            };
            return JSONEvent;
        }
        /// <summary>
        /// Same shape as GetErrorMessage, but the message is placed in KonnektorEventResult.
        /// </summary>
        private JSONEventResult GetKonnektorErrorMessage(Ereignisaktion ereignisaktion, string exceptionMessage)
        {
            List<JSONKonnektor> jsonKonnektorList = new List<JSONKonnektor>();
            jsonKonnektorList.Add(new JSONKonnektor
            {
                Exception = exceptionMessage
            });
            JSONEventResult JSONEvent = new JSONEventResult()
            {
                Event = new JSONEventProperty()
                {
                    Actionname = ereignisaktion.Ereignis.Ereignisname,
                    EventName = ereignisaktion.Ereignis.Ereignisname,
                    EventDescription = ereignisaktion.Ereignis.Beschreibung,
                    EventTimeStamp = DateTime.Now,
                    EventUser = "Ereignisprozess",
                    Mandant = ereignisaktion.Mandant == null ? "Alle Mandanten" : ereignisaktion.Mandant.Mandantenname,
                    Status = "NOK"
                },
                KonnektorEventResult = jsonKonnektorList
            };
            return JSONEvent;
        }
        /// <summary>
        /// Writes one history row and saves it immediately. The value passed as EreignisId is
        /// stored as EreignisaktionId.
        /// </summary>
        private async Task<Ereignishistorie> LogHistorieAsync(TMSContext _dbcontext, int EreignisId, string ergebnis, string jsonEventSerialized)
        {
            // The status text is passed through validErgebnis before it is stored.
            ergebnis = validErgebnis(ergebnis);
            // The row timestamp is read from the serialized result, so the history carries the
            // event time rather than the time of writing.
            DateTime EventTimeStamp = getTimestampFromEventResult(jsonEventSerialized);
            Ereignishistorie historie = new Ereignishistorie()
            {
                EreignisaktionId = EreignisId,
                EreignisergebnisInJson = jsonEventSerialized,
                Fehlerstatus = ergebnis,
                Timestamp = EventTimeStamp
            };
            _dbcontext.Ereignishistorie.Add(historie);
            await _dbcontext.SaveChangesAsync();
            return historie;
        }
        #endregion
    }
}
