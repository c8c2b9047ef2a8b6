/*
 * Checks, for one event action, whether each card terminal of the connectors in the action's group
 * is connected to its connector, and builds an event result plus a flag for whether an email
 * should go out. The main method loads the group's connectors and deduplicated terminals, compares
 * each terminal's current state with its last stored history, and may ask the vendor-specific
 * connector API to reconnect a disconnected terminal. When such a call times out, a helper builds
 * a diagnostic text from the terminal's boarding timestamps. A separate helper resolves a card
 * terminal admin PIN by trying the boarding record, then a matching subnet, then a global
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Google.Apis.Http;
using KoCoConnector.CAPIControllers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MimeKit;
using QRCoder;
using RiseConnector.CAPIControllers;
using System.Timers;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;


namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : BackgroundService
    {
        #region Alarm CardterminalNotConnectedWithKonnektor

        /// <summary>
        /// Returns the aggregated result and whether to send an email. The flag is only ever
        /// raised, never cleared: it becomes true for a missing-configuration case, for any
        /// terminal that has just connected, or for any terminal that is not connected, and then
        /// stays true for the rest of the run.
        /// </summary>
        private async Task<(JSONEventResult result, bool sendEmail)> CardterminalNotConnectedWithKonnektor(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            // Shared across all terminals of the loop; a single qualifying terminal is enough to
            // trigger the email.
            bool sendEMail = false;
            // These four values are assigned per terminal during a reconnect attempt and are reset
            // at the start of every loop iteration, so nothing from one terminal carries over into
            // the next.
            string errormessage = null;
            bool? reconnect = null;
            string? benutzer = null;
            string? passwort = null;
            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            List<JSONKonnektor> JsonKonnektoren = new List<JSONKonnektor>();

            // Only memberships whose group is of type "Konnektor" and whose id matches the
            // action's group are used; the result is the list of connector entities in that group.
            var konnektoren = await _dbcontext.KonnektorGruppe
                .Include(g => g.Konnektor)
                .Where(g => g.Gruppe.Gruppentyp == "Konnektor" && g.GruppeId == ereignisaktion.GruppeId)
                .Select(g => g.Konnektor)
                .ToListAsync();

            // With an empty group there is nothing to check, so a single connector entry
            // describing the missing configuration is reported instead of terminal entries.
            if (konnektoren.Count == 0)
            {
                // The group name is taken from the loaded navigation property if present,
                // otherwise looked up by id, and falls back to an empty string so the message text
                // never contains null.
                var gruppenname = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                string result = $"Derzeit sind keine Konnektoren in dieser Gruppe {gruppenname} enthalten.";
                string errorMessage = $"Bitte fügen Sie mindestens einen Konnektor zu dieser Gruppe {gruppenname} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";

                // No connector object exists here, so only the message and result texts are filled
                // in and the email is requested.
                JsonKonnektoren.Add(SetKonnektorStatus(null, null, errorMessage, result));
                sendEMail = true;
            }
            else
            {
                // Loads all terminal records across all connectors and keeps one record per MAC
                // address. No ordering is applied before First, so this query does not fix which
                // of several records sharing a MAC represents it.
                var alleKartenterminals = await _dbcontext.KonnektorKartenterminal
                    .Include(k => k.KonnektorKontext)
                    .Include(k => k.KonnektorKontext.Konnektor)
                    .GroupBy(k => k.MACAddress) // Gruppieren nach MACAddress
                    .Select(k => k.First()) // Jeweils den ersten Datensatz aus der Gruppe auswählen
                    .ToListAsync();

                // Connector filtering happens in memory after the full load: a terminal is kept
                // only if its context belongs to one of the group's connectors.
                var gefilterteKartenterminals = alleKartenterminals
                    .Where(k => konnektoren.Any(konnektor => konnektor.KonnektorId == k.KonnektorKontext.KonnektorId))
                    .ToList();

                // Connectors exist but none has a terminal, which is again reported as a
                // configuration problem with an email.
                if (gefilterteKartenterminals.Count == 0)
                {
                    string errorMessage = $"Bitte ordnen Sie mindestens einen Kartenterminal einem Konnektor zu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                    string result = $"Derzeit sind keine Kartenterminals den jeweiligen Konnektoren zugeordnet.";

                    JsonKonnektoren.Add(SetKonnektorStatus(null, null, errorMessage, result));
                    sendEMail = true;
                }
                else
                {
                    // Histories for this event action are loaded once and reused for every
                    // terminal, giving the previously stored connection state.
                    List<Ereignishistorie> histories = await GetHistories(_dbcontext, ereignisaktion.EreignisaktionId);

                    foreach (var kartenterminal in gefilterteKartenterminals)
                    {
                        // Any exception not handled by the inner vendor-specific catches ends the
                        // whole method through the outer catch, discarding the entries collected
                        // so far.
                        try
                        {
                            // The connector is picked from the already loaded group list by id, so
                            // no extra query is needed per terminal.
                            BRIRENEX.Konnektor.Models.Konnektor konnektor = konnektoren.Where(k => k.KonnektorId == kartenterminal.KonnektorKontext.KonnektorId).FirstOrDefault();
                            string message = "";
                            errormessage = null;
                            reconnect = null;
                            benutzer = null;
                            passwort = null;

                            bool? connected = null;
                            // The last recorded status decides whether a change happened; with no
                            // history, connected stays null, which is treated as "never seen
                            // connected".
                            JSONCardTerminal last = GetLastHistory(histories, null, kartenterminal);
                            connected = last?.CardTerminalKonnektorConnectionStatus?.KonnektorConnected;

                            // Currently connected: an email is sent only when the previous state
                            // was false or unknown, so a steady connection does not repeat the
                            // notification. Example: last history false, now true, gives the
                            // "established" message and sets the email flag.
                            if (kartenterminal.Connected)
                            {
                                if (connected == null || connected == false)
                                {
                                    message = "Konnektor hat die Verbindung zum Kartenterminal aufgebaut.";
                                    sendEMail = true;
                                }
                                else
                                    message = "Konnektor ist mit Kartenterminal verbunden.";
                            }
                            else
                            {
                                // Currently disconnected: the text only distinguishes "just lost",
                                // "still not connected" and "never seen connected", while the
                                // email is requested in every disconnected case, after the
                                // reconnect logic below.
                                if (connected == true)
                                {
                                    message = "Konnektor hat die Verbindung zum Kartenterminal abgebaut.";
                                }
                                else if (connected == false)
                                {
                                    message = "Konnektor ist nicht mit Kartenterminal verbunden.";
                                }
                                else
                                {
                                    message = "Es wurde keine Verbindung zwischen Kartenterminal und Konnektor bisher festgestellt.";
                                }

                                bool flagReconnectConnection = false;

                                var ereignisparameter = await _dbcontext.Ereignisparameter.Where(e => e.EreignisId == ereignisaktion.EreignisId).FirstOrDefaultAsync();

                                // A value on the event action overrides the global setting; it
                                // enables reconnect only if it equals "true" ignoring case, so
                                // "TRUE" enables and "yes" or "1" disable it.
                                if (ereignisaktion.Parameterwert is not null)
                                {
                                    flagReconnectConnection = ereignisaktion.Parameterwert?.ToLower() == "true";
                                }
                                else
                                {
                                    // Without an action value the global parameter
                                    // ForceReconnectConnection decides, with "true" passed as its
                                    // default values.
                                    string getReconnect = await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext, "ForceReconnectConnection", "true", "true");
                                    if (getReconnect.ToLower() == "true")
                                    {
                                        flagReconnectConnection = true;
                                    }
                                    else
                                    {
                                        flagReconnectConnection = false;
                                    }
                                }

                                if (flagReconnectConnection == true)
                                {
                                    string kartenterminalvendor = await _dbcontext.KonnektorKartenterminalProduktInfo
                                        .Include(k => k.KonnektorKartenterminal)
                                        .Where(k => k.KonnektorKartenterminalId == kartenterminal.KonnektorKartenterminalId)
                                        .Select(k => k.ProductVendorID)
                                        .FirstOrDefaultAsync();

                                    // The connector's vendor id selects which vendor API client is
                                    // used for the reconnect call.
                                    var vendorid = await _dbcontext.KonnektorProduktInfo
                                        .Where(p => p.KonnektorId == kartenterminal.KonnektorKontext.KonnektorId)
                                        .Select(p => p.ProductVendorID)
                                        .FirstOrDefaultAsync();

                                    if (!kartenterminal.Connected)
                                    {
                                        // The API timeout starts at 30000 and is replaced only
                                        // when the KonnektorAPITimeout parameter parses as an
                                        // integer; an unparsable value keeps 30000.
                                        int konnektoraApiTimeout = 30000;
                                        var Timeout = await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext, "KonnektorAPITimeout", konnektoraApiTimeout.ToString(), konnektoraApiTimeout.ToString());
                                        if (int.TryParse(Timeout, out int timeout))
                                        {
                                            konnektoraApiTimeout = timeout;
                                        }

                                        // The credentials stored on the connector are copied into
                                        // the loop variables so the status below can report
                                        // whether user and password are set.
                                        benutzer = kartenterminal.KonnektorKontext.Konnektor.Benutzer;
                                        passwort = kartenterminal.KonnektorKontext.Konnektor.Passwort;

                                        // Without both credentials no API call is made and
                                        // reconnect stays null.
                                        if (benutzer != null && passwort != null)
                                        {
                                            // Each vendor branch follows the same sequence: create
                                            // the client with the timeout, log in, then request
                                            // the terminal connection by its CtId. A vendor id
                                            // matching no branch means no reconnect attempt.
                                            if (vendorid == KonnektorProvider.getProviderIdRise())
                                            {
                                                var capi = new CAPIBibliothekRise(kartenterminal.KonnektorKontext.Konnektor.IPAddress);
                                                try
                                                {
                                                    capi.CreateClient(konnektoraApiTimeout);

                                                    bool login = await capi.Login(benutzer, passwort);
                                                    // A failed login yields no reconnect result; the
                                                    // client's reason phrase becomes the error text
                                                    // instead.
                                                    if (login)
                                                    {
                                                        bool _reconnect = await capi.KartenterminalConnect(kartenterminal.CtId);


                                                        // Only the reported outcome of the connect request
                                                        // is stored; the terminal's Connected value used for
                                                        // the status below is not changed by it.
                                                        reconnect = _reconnect;


                                                    }
                                                    else
                                                    {
                                                        errormessage = capi.getReasonPhrase();
                                                    }
                                                }
                                                catch (TaskCanceledException ex)
                                                {

                                                    // A timeout produces a detailed diagnostic built
                                                    // from the boarding record and the configured
                                                    // timeout, and the message replaces the earlier
                                                    // status text with a bold HTML notice.
                                                    errormessage = await GetDetailedErrorMessageCardterminalNotConnectedWithKonnektor(_dbcontext, errormessage, kartenterminal, konnektoraApiTimeout);

                                                    message = $"<b>Verbindungsaufbau zwischen Konnektor und Kartenterminal fehlgeschlagen: KonnektorAPITimeout überschritten - Zeitlimit nicht ausreichend. Konnektor ist nicht mit Kartenterminal verbunden. </b>";
                                                }
                                                catch (System.Net.Sockets.SocketException socketException)
                                                {
                                                    // Socket failures get a fixed network hint rather
                                                    // than the client's reason phrase.
                                                    errormessage = "Bitte überprüfen Sie ihre Netzwerkverbindung oder die Konnektor-Einstellungen.";
                                                    message = $"<b>Keine Verbindung zwischen Konnektor und Kartenterminal aufgrund von Netzwerkproblemen möglich. Konnektor ist nicht mit Kartenterminal verbunden.</b>";
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Any other failure takes the text from the client's
                                                    // reason phrase, so its content depends on what the
                                                    // client last recorded.
                                                    errormessage = $"Ein unerwarteter Fehler ist aufgetreten: {capi.getReasonPhrase()}";
                                                    message = $"<b>Konnektor ist nicht mit Kartenterminal verbunden.</b>";
                                                }
                                            }
                                            else if (vendorid == KonnektorProvider.getProviderIdSecunet() || vendorid == KonnektorProvider.getProviderIdeHex())
                                            {

                                                // This client uses differently named login and
                                                // connect methods but the same order: create client,
                                                // log in, connect.
                                                var capi = new SecunetConnectorAPI.CAPIControllers.CAPIBibliothekSecunet(kartenterminal.KonnektorKontext.Konnektor.IPAddress);
                                                try
                                                {

                                                    capi.CreateClient(konnektoraApiTimeout);

                                                    bool login = await capi.BenutzerAnmelden(benutzer, passwort);
                                                    if (login)
                                                    {
                                                        bool _reconnect = await capi.KartenterminalVerbinden(kartenterminal.CtId);
                                                       

                                                        reconnect = _reconnect;
                                                    }
                                                    else
                                                    {
                                                        errormessage = capi.GetReasonPhrase();
                                                    }
                                                }
                                                catch (TaskCanceledException ex)
                                                {
                                                    // Same timeout handling as in the other vendor
                                                    // branches.
                                                    errormessage = await GetDetailedErrorMessageCardterminalNotConnectedWithKonnektor(_dbcontext, errormessage, kartenterminal, konnektoraApiTimeout);

                                                    message = $"<b>Verbindungsaufbau zwischen Konnektor und Kartenterminal fehlgeschlagen: KonnektorAPITimeout überschritten - Zeitlimit nicht ausreichend. Konnektor ist nicht mit Kartenterminal verbunden. </b>";
                                                }
                                                catch (System.Net.Sockets.SocketException socketException)
                                                {
                                                    errormessage = "Bitte überprüfen Sie ihre Netzwerkverbindung.";
                                                    message = $"<b>Keine Verbindung zwischen Konnektor und Kartenterminal aufgrund von Netzwerkproblemen möglich. Konnektor ist nicht mit Kartenterminal verbunden.</b>";
                                                }
                                                catch (Exception ex)
                                                {
                                                    errormessage = $"Ein unerwarteter Fehler ist aufgetreten: {capi.GetReasonPhrase()}";
                                                    message = $"<b>Konnektor ist nicht mit Kartenterminal verbunden.</b>";
                                                }

                                            }
                                            else if (vendorid == KonnektorProvider.getProviderIdKoCo())
                                            {
                                                // KoCo connectors use their own client with the same
                                                // create, login and connect order.
                                                var capi = new KoCoConnector.CAPIControllers.CAPIBibliothekKoCo(kartenterminal.KonnektorKontext.Konnektor.IPAddress);
                                                try
                                                {
                                                    capi.CreateClient(konnektoraApiTimeout);

                                                    bool login = await capi.Login(benutzer, passwort);
                                                    if (login)
                                                    {
                                                        bool _reconnect = await capi.KartenterminalVerbinden(kartenterminal.CtId);

                                                        reconnect = _reconnect;
                                                    }
                                                    else
                                                    {
                                                        errormessage = capi.GetReasonPhrase();
                                                    }
                                                }
                                                catch (TaskCanceledException ex)
                                                {
                                                    errormessage = await GetDetailedErrorMessageCardterminalNotConnectedWithKonnektor(_dbcontext, errormessage, kartenterminal, konnektoraApiTimeout);

                                                    message = $"<b>Verbindungsaufbau zwischen Konnektor und Kartenterminal fehlgeschlagen: KonnektorAPITimeout überschritten - Zeitlimit nicht ausreichend. Konnektor ist nicht mit Kartenterminal verbunden. </b>";
                                                }
                                                catch (System.Net.Sockets.SocketException socketException)
                                                {
                                                    errormessage = "Bitte überprüfen Sie ihre Netzwerkverbindung oder die Konnektor-Einstellungen.";
                                                    message = $"<b>Keine Verbindung zwischen Konnektor und Kartenterminal aufgrund von Netzwerkproblemen möglich. Konnektor ist nicht mit Kartenterminal verbunden.</b>";
                                                }
                                                catch (Exception ex)
                                                {
                                                    errormessage = $"Ein unerwarteter Fehler ist aufgetreten: {capi.GetReasonPhrase()}";
                                                    message = $"<b>Konnektor ist nicht mit Kartenterminal verbunden.</b>";
                                                }
                                            }
                                        }
                                    }
                                }
                                // Reached for every disconnected terminal whether or not a
                                // reconnect was tried, so any disconnected terminal in the group
                                // triggers an email.
                                sendEMail = true;
                            }


                            // The reported connection state is the value read from the database,
                            // not the reconnect outcome, which is kept separately in Reconnect
                            // (null when no attempt was made or login failed).
                            JSONCardTerminalKonnektorConnectionStatus status = new JSONCardTerminalKonnektorConnectionStatus()
                            {
                                Konnektorbezeichnung = konnektor.Bezeichnung,
                                KonnektorConnected = kartenterminal.Connected,
                                GetTerminalTimeStamp = kartenterminal.GetTerminalTimeStamp,
                                Reconnect = reconnect
                            };

                            // These flags are true when a value is present and null otherwise,
                            // never false; since benutzer and passwort are only filled during a
                            // reconnect attempt, they are also null for connected terminals.
                            status.Benutzergesetzt = string.IsNullOrEmpty(benutzer) ? null : true;
                            status.Passwortgesetzt = string.IsNullOrEmpty(passwort) ? null : true;

                            // The message and errormessage arguments are passed in swapped order
                            // depending on whether the terminal is connected.
                            if (status.KonnektorConnected)
                                JsonCardTerminals.Add(SetCardTerminalStatus(null, kartenterminal, null, null, null, null, null, null, null, null, null, null, status, message, errormessage));
                            else
                                JsonCardTerminals.Add(SetCardTerminalStatus(null, kartenterminal, null, null, null, null, null, null, null, null, null, null, status, errormessage, message));
                        }
                        catch (Exception ex)
                        {
                            // The error result replaces the whole event result and always requests
                            // an email.
                            return (GetErrorMessage(ereignisaktion, ex.Message), true);
                        }
                    }
                }
            }

            // Terminal entries and connector entries are combined into one event result; in the
            // configuration cases only a connector entry is present, otherwise only terminal
            // entries.
            JSONEventResult getResult = SetEventResult(ereignisaktion, null, JsonCardTerminals, JsonKonnektoren, null);

            return (getResult, sendEMail);
        }

        /// <summary>
        /// Builds the timeout diagnostic from the boarding record found by the terminal's MAC
        /// address; the incoming errormessage is always overwritten, by a status summary when a
        /// record exists and by a generic hint when none does.
        /// </summary>
        private static async Task<string> GetDetailedErrorMessageCardterminalNotConnectedWithKonnektor(TMSContext _dbcontext, string errormessage, KonnektorKartenterminal kartenterminal, int konnektoraApiTimeout)
        {
            Boarding? boarding = await _dbcontext.Boarding.Where(k => k.MacAdresse == kartenterminal.MACAddress).FirstOrDefaultAsync();
            if (boarding != null)
            {
                // The state whose timestamp is later is taken as current. Example: FirstOnline
                // 10:05 and FirstNotOnline 09:50 gives "Online"; equal timestamps count as
                // "Offline".
                string status = boarding.FirstOnline > boarding.FirstNotOnline ? "Online" : "Offline";
                string onlineSeit = boarding.FirstOnline.ToString("dd.MM.yyyy HH:mm:ss");
                string offlineSeit = boarding.FirstNotOnline.ToString("dd.MM.yyyy HH:mm:ss");
                // The same rule applies to the connection to the connector, and the "since" time
                // is the timestamp of whichever state is newer.
                bool verbundenSeitIstNeueste = boarding.FirstConnected > boarding.FirstNotConnected;
                string verbunden = verbundenSeitIstNeueste ? "Verbunden" : "Getrennt";
                string verbundenSeit = verbundenSeitIstNeueste ? boarding.FirstConnected.ToString("dd.MM.yyyy HH:mm:ss") : boarding.FirstNotConnected.ToString("dd.MM.yyyy HH:mm:ss");
                string lanStatus = kartenterminal.KonnektorKontext.Konnektor.LANStatus ? "Online" : "Offline";
                // Lines are separated by HTML line breaks and the connection state is bold, so the
                // text is meant for HTML output; the timeout value is shown so a too-small setting
                // can be spotted.
                errormessage = $@"Verbindungsstatus Kartenterminal: {status}<br>
                                  Online-Status seit: {onlineSeit}<br>
                                  Offline-Status seit: {offlineSeit}<br>
                                  Verbindungsstatus zum Konnektor: <b>{verbunden}</b><br>
                                  Verbindungsstatus seit: {verbundenSeit}<br>
                                  LAN-Status Konnektor: {lanStatus}<br>
                                  KonnektorAPITimeout: {konnektoraApiTimeout}";
            }
            else
            {
                // Without a boarding record no timestamps exist, so the text suggests checking the
                // connection, re-pairing, or raising the timeout parameter.
                errormessage = $"Bitte überprüfen Sie die Verbindung, führen Sie ggf. das Pairing erneut durch, oder erhöhen sie die Timeout-Zeit in den Parametereinstellungen.";
            }

            return errormessage;
        }


        /// <summary>
        /// Resolves a terminal admin PIN in three steps: the password of the boarding record
        /// matching both IP address and SICCT name, then the standard admin PIN of the first subnet
        /// containing the IP, then the StandardKtAdminPin parameter.
        /// </summary>
        private async Task<string> getKartenTerminalPin(TMSContext _dbcontext, string ipAddress, string sicctName)
        {
            // Both IP and SICCT name must match; only a null result moves on to the fallbacks, so
            // an empty stored password is returned as it is.
            var pin = await _dbcontext.Boarding.Where(kt => kt.IpAdresse == ipAddress && kt.SICCTName == sicctName).Select(p => p.Passwort).FirstOrDefaultAsync();
            if (pin == null)
            {
                // All subnets are loaded and tested in memory, and the first match in list order
                // wins when several subnets contain the address.
                var subnets = await _dbcontext.Subnet.ToListAsync();

                var subnet = subnets.FirstOrDefault(subnet => TerminalManagementsystem.Data.Network.IsIpInSubnet(subnet.CIDR, ipAddress));
                if (subnet != null)
                {
                    // The subnet's standard PIN is used even if it is itself null, in which case
                    // null is returned.
                    pin = subnet.StandardAdminPin;
                }
                else
                {
                    // The parameter lookup is given the same built-in value as both of its default
                    // arguments.
                    var getPassword = await TerminalManagementsystem.Data.Parameters.GetParameter(_dbcontext, "StandardKtAdminPin", "12345678", "12345678");
                    pin = getPassword;
                }
            }

            return pin;
        }


        #endregion
    }
}
