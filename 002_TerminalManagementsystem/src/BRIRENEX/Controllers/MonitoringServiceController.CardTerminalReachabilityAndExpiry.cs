namespace BRIRENEX.Controllers
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.Hosting;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Http.Json;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Text.Json;
    using TerminalManagementsystem.Data;
    using TerminalManagementsystem.Models;
    using TerminalManagementsystem.Services;

    public partial class MonitoringServiceController : BackgroundService
    {
        /// <summary>
        /// Builds one connection-status entry per matched terminal. The returned flag is true when
        /// any terminal is unreachable, when a reachable terminal's last history entry is missing
        /// or not marked connected, when the group has no terminals, or when an exception was
        /// caught.
        /// </summary>
        private async Task<(JSONEventResult, bool)> CardTerminalNotReachableService(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            bool sendEMail = false;

            // Only the first parameter row for the event is used; it may be null and is passed
            // unchanged to SetEventResult at the end.
            var ereignisparameter = _dbcontext.Ereignisparameter.Where(ep => ep.EreignisId == ereignisaktion.EreignisId)
                .FirstOrDefault();

            List<JSONCardTerminal> JsonKTs = new List<JSONCardTerminal>();

            // The list starts with the action's own tenant so that ErhalteSubMandantenListe can
            // extend it with sub-tenants; the query below matches terminals of any tenant in the
            // resulting list.
            List<Int32> mids = new List<Int32>() { ereignisaktion.Mandant.MandantId };
            mids = await this.ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);

            // Selects terminals through their group links, keeping only links to the action's
            // group whose terminal belongs to a tenant in the list.
            List<Kartenterminal> identifizierte_kts = await _dbcontext.KartenterminalGruppe.Include(g => g.Kartenterminal)
                .Include(g => g.Gruppe)
                .Where(e => mids.Contains(e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
                .Select(g => g.Kartenterminal)
                .ToListAsync();

            if (identifizierte_kts.Count > 0)
            {
                try
                {
                    // History entries of this event action are loaded once and then filtered per
                    // terminal by GetFilteredHistories and GetLastHistory inside the loop.
                    List<Ereignishistorie> histories = await GetHistories(_dbcontext, ereignisaktion.EreignisaktionId);

                    List<IPAddress> theListofIPs = new List<IPAddress>();
                    foreach (Kartenterminal terminal in identifizierte_kts)
                    {
                        // IPAddress.Parse throws on a stored address that is not a valid IP
                        // literal; the catch below then ends the whole check with the error
                        // result, so no terminal gets a status entry.
                        IPAddress sendadress = IPAddress.Parse(terminal.IpAdresse);
                        theListofIPs.Add(sendadress);
                    }

                    // All addresses are pinged in one call; the loop below matches replies back to
                    // addresses by their string form.
                    List<PingReply> ReplyList = await PingAsync(theListofIPs);

                    // Each of the three settings below is read with the local default passed to
                    // GetParameter; a stored value that is not an integer makes Int32.Parse throw,
                    // which ends the check through the catch below.
                    int myPort = 4742;
                    string Uport = await Parameters.GetParameter(_dbcontext, "TMSDiscoveryPort", myPort.ToString(), myPort.ToString());
                    myPort = Uport != null ? Int32.Parse(Uport) : myPort;

                    int kttcpport = 4742;
                    string P1port = await Parameters.GetParameter(_dbcontext, "KTDiscoveryPort", kttcpport.ToString(), kttcpport.ToString());
                    kttcpport = P1port != null ? Int32.Parse(P1port) : kttcpport;

                    int timeout = 300;
                    string P1Timeout = await Parameters.GetParameter(_dbcontext, "KTDiscoveryTimeout", timeout.ToString(), timeout.ToString());
                    timeout = P1Timeout != null ? Int32.Parse(P1Timeout) : timeout;

                    List<string> errmessage = new List<string>();

                    var protokoll = new KartenterminalProtokoll(_dbcontext);

                    // The loop runs over the parsed addresses rather than the terminals, so each
                    // terminal is looked up again by its address text.
                    foreach (IPAddress sendadress in theListofIPs)
                    {
                        // A reply counts when its address text matches; a null result means the
                        // ping list holds no reply for this address, and the terminal is treated
                        // as unreachable.
                        PingReply reply = ReplyList.Where(r =>
                        {
                            return r.Address.ToString().Equals(sendadress.ToString());
                        }).FirstOrDefault();

                        // A terminal whose stored address text differs from the canonical text of
                        // IPAddress.ToString() is not found here and gets no entry; when several
                        // terminals share an address, the first one is used for each occurrence.
                        Kartenterminal theKT = identifizierte_kts.FirstOrDefault(c => c.IpAdresse == sendadress.ToString());

                        if (theKT != null)
                        {
                            string errormessage = null;
                            int? availability = null;

                            // Ereignishistoires holds this terminal's earlier results and History
                            // its most recent one; CalculateErrorCount gives the number of past
                            // failures used by both availability formulas.
                            List<JSONCardTerminal> Ereignishistoires = GetFilteredHistories(histories, theKT);
                            JSONCardTerminal History = GetLastHistory(histories, theKT);
                            int errorcount = CalculateErrorCount(Ereignishistoires);

                            // Any matching reply marks the terminal as connected here; the reply's
                            // status field is not examined.
                            if (reply != null)
                            {
                                if (Ereignishistoires.Count() > 0)
                                {
                                    // The current successful check counts in the denominator but
                                    // not as an error. With 4 past entries of which 1 failed, (1 -
                                    // 1/5) * 100 = 80. Without history the terminal is treated as
                                    // 100 percent available.
                                    availability = (int)Math.Round((1.0 - ((float)errorcount / ((float)Ereignishistoires.Count() + 1.0))) * 100.0, 0);
                                }
                                else
                                {
                                    availability = 100;
                                }

                                // A message, and with it an e-mail, is produced only on a state
                                // change. If the last entry already shows Connected, the
                                // successful ping stays silent; a missing last entry counts as not
                                // connected.
                                if (History != null && History.Verbindungsstatus != null && History.Verbindungsstatus.Connected == true)
                                {
                                    errormessage = null;
                                }
                                else
                                {
                                    errormessage = "Verbindung zum Kartenterminal aufgebaut.";
                                    sendEMail = true;
                                }

                                JSONCardTerminalConnectionStatus verwaltung = new JSONCardTerminalConnectionStatus()
                                {
                                    Connected = true,
                                    availability = availability
                                };

                                // The reachable case passes its message in the second-to-last
                                // argument, the slot the empty-group branch fills with the hint,
                                // so a reconnect is reported as a hint rather than an exception.
                                JsonKTs.Add(this.SetCardTerminalStatus(theKT, null, verwaltung, null, null, null, null, null, null, null, null, null, null, errormessage, null));
                            }
                            else // no response
                            {
                                if (Ereignishistoires.Count() > 0)
                                {
                                    // The availability for a failed ping counts the current
                                    // failure by adding one to the error count, and divides by the
                                    // history count plus one. For example, 4 past entries with 1
                                    // error give (1 - 2/5) * 100 = 60.
                                    availability = (int)Math.Round((1.0 - ((errorcount + 1.0) / (Ereignishistoires.Count() + 1.0))) * 100.0, 0);
                                }
                                else
                                {
                                    // With no history, a failed ping gives 0 percent.
                                    availability = 0;
                                }

                                // The message tells a connection that was just lost (last entry
                                // connected) apart from one that was already down; both cases set
                                // the e-mail flag below, so every failed ping is reported.
                                if (History != null && History.Verbindungsstatus != null && History.Verbindungsstatus.Connected == true)
                                {
                                    errormessage = "Verbindung zum Kartenterminal abgebaut.";
                                }
                                else
                                {
                                    errormessage = "Keine Verbindung zum Kartenterminal.";
                                }

                                errorcount++;

                                JSONCardTerminalConnectionStatus verwaltung = new JSONCardTerminalConnectionStatus()
                                {
                                    Connected = false,
                                    availability = availability
                                };

                                // The failure message goes into the last argument, the slot the
                                // empty-group branch fills with the error text.
                                JsonKTs.Add(this.SetCardTerminalStatus(theKT, null, verwaltung, null, null, null, null, null, null, null, null, null, null, null, errormessage));
                                sendEMail = true;
                            }

                            // Only messages are logged, so a reachable terminal whose last entry
                            // was already connected writes nothing to its protocol.
                            if (errormessage != null)
                            {
                                await protokoll.Schreibe(theKT.KartenterminalId, nameof(MonitoringServiceController), $"CardTerminalNotReachable => " + errormessage);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception from parsing, pinging, reading settings or writing the
                    // protocol discards the entries collected so far and returns the shared error
                    // result with the e-mail flag set.
                    return (this.GetErrorMessage(ereignisaktion, ex.Message), true);
                }
            }
            else
            {
                // The group name comes from the loaded navigation property if it is present,
                // otherwise from a database lookup by id, and becomes an empty string if neither
                // yields one.
                string gruppenname = ereignisaktion.Gruppe?.Gruppenname ?? (await _dbcontext.Gruppe
                    .Where(g => g.GruppeId == ereignisaktion.GruppeId)
                    .Select(g => g.Gruppenname)
                    .FirstOrDefaultAsync()) ?? string.Empty;

                string error = $"Derzeit sind keine Kartenterminals in dieser Gruppe {gruppenname} enthalten.";
                string hint = $"Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe {gruppenname} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";

                // A single entry without a terminal carries the hint and the error, and the e-mail
                // flag is set so that an empty group gets reported.
                JsonKTs.Add(this.SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, hint, error));

                // E-Mail-Nachricht versenden
                sendEMail = true;
            }

            // JsonKTs can be empty when the group has terminals but none matched its address text.
            JSONEventResult result = SetEventResult(ereignisaktion, ereignisparameter, JsonKTs, null, null);

            return (result, sendEMail);
        }

        /// <summary>
        /// Checks the gSMC-KT expiry of every Cherry and Worldline terminal in the group; terminals
        /// from any other manufacturer get no entry. The flag is set when a card has expired or
        /// expires within the configured span, when a device query fails, when the group is empty,
        /// or when an exception was caught.
        /// </summary>
        private async Task<(JSONEventResult, bool)> ExpiryDategSMCKT(TerminalManagementsystem.Data.TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            bool sendEMail = false;

            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();

            List<Int32> mids = new List<Int32>() { ereignisaktion.Mandant.MandantId };
            mids = await this.ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);

            List<Kartenterminal> identifizierte_kts = await _dbcontext.KartenterminalGruppe.Include(g => g.Kartenterminal)
                .Include(g => g.Gruppe)
                .Where(e => mids.Contains(e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
                .Select(g => g.Kartenterminal)
                .ToListAsync();

            // Standard: 180 Tage
            int   daysTillExpiration = 180;

            // Only the first parameter row for the event is used and passed to SetEventResult; it
            // may be null.
            Ereignisparameter parameter = await _dbcontext.Ereignisparameter
                                                          .Where(e => e.EreignisId == ereignisaktion.EreignisId)
                                                          .FirstOrDefaultAsync();

            // A value on the action itself takes precedence. If that value is set but is not an
            // integer, the 180-day default stays and the global setting is not read.
            if (ereignisaktion.Parameterwert != null)
            {
                if (Int32.TryParse(ereignisaktion.Parameterwert, out int days))
                {
                    daysTillExpiration = days;
                }
            }
            else
            {
                // Without an action value, the global setting is read with 180 as its default; a
                // non-numeric result also leaves 180 in place.
                string parameterwert = await Parameters.GetParameter(_dbcontext, "GsmcktSpanTimeTillExpiredInDays", "180", "180");

                if (parameterwert != null && Int32.TryParse(parameterwert, out int days))
                {
                    daysTillExpiration = days;
                }
            }

            if (identifizierte_kts.Count > 0)
            {
                try
                {
                    var protokoll = new KartenterminalProtokoll(_dbcontext);

                    // Define as array of strings
                    string[] formate = { "dd.MM.yyyy", "yyMMdd" };

                    foreach (Kartenterminal kartenterminal in identifizierte_kts)
                    {
                        string error;
                        string hint;

                        // The manufacturer decides which device API is queried, and each branch
                        // adds at most one entry per terminal.
                        if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                        {
                            // The device info supplies the card serial number, the AUT2 expiry
                            // date and the personalization. A non-null error field means the query
                            // failed, and the terminal gets an exception-only entry in the else
                            // branch below.
                            CTAPIDeviceInformationResponse ktInfo = await CherryKTAttributes.getDeviceInfo(kartenterminal.IpAdresse,
                                                                                                           kartenterminal.Benutzer,
                                                                                                           kartenterminal.Passwort,
                                                                                                           5000);
                            error = ktInfo.error;
                            hint  = null;

                            if (error == null)
                            {
                                string              iccsn       = ktInfo.smcktSerialNumber;
                                ApiCheckCard        getgSMCKt   = APICheckCard.getSmcKtstatus(iccsn);
                                DateTime            wert        = DateTime.MinValue;
                                // ParseExact throws if the device date is not in yyyyMMdd form;
                                // the outer catch then aborts the loop, and entries for earlier
                                // terminals are lost as well.
                                DateTime            ablauf      = DateTime.ParseExact(ktInfo.smcktExpirationDateAUT2, "yyyyMMdd", CultureInfo.InvariantCulture);

                                if (getgSMCKt != null)
                                {
                                    if (getgSMCKt.Zertifikate != null && getgSMCKt.Zertifikate.Count > 0)
                                    {
                                        // When APICheckCard returns certificates, the expiry date
                                        // of the last one replaces the device date if it parses as
                                        // dd.MM.yyyy or yyMMdd; otherwise the device date stays.
                                        string wert2 = getgSMCKt.Zertifikate.Last()
                                                                .Ablaufdatum?.Trim();

                                        // Does your string match any of them?
                                        if (!string.IsNullOrEmpty(wert2))
                                        {
                                            // TryParseExact sets wert to DateTime.MinValue on
                                            // failure, and the next check uses that value to
                                            // detect an unparsable date.
                                            DateTime.TryParseExact(wert2, formate, CultureInfo.InvariantCulture, DateTimeStyles.None, out wert);

                                            if (wert != DateTime.MinValue)
                                            {
                                                ablauf = wert;
                                            }
                                        }
                                    }

                                    // With the default of 180 days, a card expiring in 100 days
                                    // falls into this branch and one expiring in 200 days is
                                    // reported as valid. The parsed dates have no time of day, so
                                    // on the expiry date itself the card already counts as
                                    // expired, because midnight lies before now.
                                    if (System.DateTime.Compare(ablauf, DateTime.Now.AddDays(daysTillExpiration)) <= 0)
                                    {
                                        if (System.DateTime.Compare(ablauf, DateTime.Now) <= 0)
                                        {
                                            error = $"gSMC-KT (ICCSN={iccsn}) ist am {ablauf} abgelaufen.";
                                            hint  = null;

                                            await protokoll.Schreibe(kartenterminal.KartenterminalId, nameof(MonitoringServiceController), $"ExpiryDategSMCKT => " + error);
                                        }
                                        else
                                        {
                                            hint  = $"gSMC-KT (ICCSN={iccsn}) läuft am {ablauf} ab.";
                                            error = null;

                                            await protokoll.Schreibe(kartenterminal.KartenterminalId, nameof(MonitoringServiceController), $"ExpiryDategSMCKT => " + hint);
                                        }

                                        // E-Mail-Nachricht versenden
                                        sendEMail = true;
                                    }
                                    else
                                    {
                                        error = null;
                                        hint  = "gSMC-KT ist gültig.";

                                        await protokoll.Schreibe(kartenterminal.KartenterminalId, nameof(MonitoringServiceController), $"ExpiryDategSMCKT => " + hint);
                                    }
                                }
                                else
                                {
                                    // Without an APICheckCard result the device date is still
                                    // reported, but this terminal gets no expiry classification,
                                    // no log line and no e-mail.
                                    hint = "gSMC-KT wurde nicht über die APICheckCard-Funktion geprüft.";
                                }

                                // Konnte der Zugriff über die APICheckCard-Funktion fehlerfrei geprüft werden, wird das Ergebnis der Prüfung abgerufen
                                if (APICheckCard.getErrorMessage() == null && error == null)
                                {
                                    error = APICheckCard.getErrorMessage();
                                }

                                // The entry carries the resolved expiry date, so a date taken from
                                // the last certificate is the one that gets reported.
                                JSONCardTerminal ktParameter = new JSONCardTerminal()
                                {
                                    CardTerminalName = kartenterminal.SICCTName,
                                    IPAddress        = kartenterminal.IpAdresse,
                                    MACAddress       = kartenterminal.MacAdresse,
                                    gSMCKT           = new JSONgSMCKTParameter()
                                    {
                                        smcktExpirationDate    = ablauf,
                                        smcktSerialNumber      = iccsn,
                                        smcktPersonalization   = ktInfo.smcktPersonalization,
                                        smcktProductTypeVersion= ktInfo.productTypeVersion,
                                        Zertifikate            = getgSMCKt != null && getgSMCKt.Zertifikate != null ? getgSMCKt.Zertifikate : null
                                    },
                                    Hint        = hint,
                                    Exception   = error
                                };

                                JsonCardTerminals.Add(ktParameter);
                            }
                            else
                            {
                                // A failed device query produces an entry with only the terminal
                                // identity and the device error; the error is logged and the
                                // e-mail flag is set.
                                JSONCardTerminal ktResult = new JSONCardTerminal()
                                {
                                    CardTerminalName = kartenterminal.SICCTName,
                                    IPAddress        = kartenterminal.IpAdresse,
                                    MACAddress       = kartenterminal.MacAdresse,
                                    Exception        = error
                                };

                                JsonCardTerminals.Add(ktResult);

                                await protokoll.Schreibe(kartenterminal.KartenterminalId, nameof(MonitoringServiceController), $"Fehler bei der Ausführung des Monitoring-Dienstes ExpiryDategSMCKT: " + error);

                                // E-Mail-Nachricht versenden
                                sendEMail = true;
                            }

                            error = null;
                            hint  = null;
                        }
                        else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                        {
                            // For Worldline terminals the device error arrives in hint, and
                            // throughout this branch hint and error swap roles compared with the
                            // Cherry branch; the object initializer below swaps them back so the
                            // output fields match.
                            OrgaCTAPIDevicePropertyList ktproperties = await OrgaKTAttributes.getDeviceInfo(kartenterminal);

                            hint  = ktproperties.errormessage;
                            error = null;

                            if (hint == null)
                            {
                                string       iccsn       = ktproperties.card_smkt_iccsn;
                                ApiCheckCard getgSMCKt   = APICheckCard.getSmcKtstatus(iccsn);
                                DateTime     wert        = DateTime.MinValue;
                                // This device delivers its AUT2 date as dd.MM.yyyy; any other
                                // format makes ParseExact throw and aborts the loop through the
                                // outer catch.
                                DateTime     ablauf      = DateTime.ParseExact(ktproperties.card_smkt_aut2Cxd, "dd.MM.yyyy", CultureInfo.InvariantCulture);

                                if (getgSMCKt != null)
                                {
                                    if (getgSMCKt.Zertifikate != null && getgSMCKt.Zertifikate.Count > 0)
                                    {
                                        if (getgSMCKt != null && getgSMCKt.Zertifikate != null && getgSMCKt.Zertifikate.Count > 0)
                                        {
                                            string wert2 = getgSMCKt.Zertifikate.Last()
                                                                    .Ablaufdatum?.Trim();

                                            // Does your string match any of them?
                                            if (!string.IsNullOrEmpty(wert2))
                                            {
                                                DateTime.TryParseExact(wert2, formate, CultureInfo.InvariantCulture, DateTimeStyles.None, out wert);

                                                if (wert != DateTime.MinValue)
                                                {
                                                    ablauf = wert;
                                                }
                                            }
                                        }
                                    }

                                    // The classification matches the Cherry branch, but the
                                    // expired text lands in hint and the expiring-soon or valid
                                    // text in error, following the swapped roles.
                                    if (System.DateTime.Compare(ablauf, DateTime.Now.AddDays(daysTillExpiration)) <= 0)
                                    {
                                        if (System.DateTime.Compare(ablauf, DateTime.Now) <= 0)
                                        {
                                            hint  = $"gSMC-KT (ICCSN={iccsn}) ist am {ablauf} abgelaufen.";
                                            error = null;

                                            await protokoll.Schreibe(kartenterminal.KartenterminalId, nameof(MonitoringServiceController), $"ExpiryDategSMCKT => " + hint);
                                        }
                                        else
                                        {
                                            error = $"gSMC-KT (ICCSN={iccsn}) läuft am {ablauf} ab.";
                                            hint  = null;

                                            await protokoll.Schreibe(kartenterminal.KartenterminalId, nameof(MonitoringServiceController), $"ExpiryDategSMCKT => " + error);
                                        }

                                        // E-Mail-Nachricht versenden
                                        sendEMail = true;
                                    }
                                    else
                                    {
                                        error = "gSMC-KT ist gültig.";
                                        hint  = null;

                                        await protokoll.Schreibe(kartenterminal.KartenterminalId, nameof(MonitoringServiceController), $"ExpiryDategSMCKT => " + error);
                                    }
                                }
                                else
                                {
                                    // Without an APICheckCard result this text is stored in error
                                    // and therefore shows up as the entry's hint; it does not
                                    // trigger an e-mail.
                                    error = "Kein Internet-Zugang zur APICheckCard-Funktion.";
                                }

                                // Konnte der Zugriff über die APICheckCard-Funktion fehlerfrei geprüft werden, wird das Ergebnis der Prüfung abgerufen
                                if (APICheckCard.getErrorMessage() == null && hint == null)
                                {
                                    hint = APICheckCard.getErrorMessage();
                                }

                                // Hint receives error and Exception receives hint, so an expired
                                // card ends up as the exception and an expiring or valid card as
                                // the hint, as in the Cherry branch. The personalization joins the
                                // two authentication types with a comma, and the product version
                                // is set to a dash.
                                JSONCardTerminal jSONCardTerminal = new JSONCardTerminal()
                                {
                                    CardTerminalName = kartenterminal.SICCTName,
                                    IPAddress        = kartenterminal.IpAdresse,
                                    MACAddress       = kartenterminal.MacAdresse,
                                    gSMCKT           = new JSONgSMCKTParameter
                                    {
                                        smcktExpirationDate  = ablauf,
                                        smcktSerialNumber    = iccsn,
                                        smcktPersonalization = ktproperties.card_smkt_autType + ", " + ktproperties.card_smkt_aut2Type,
                                        smcktProductTypeVersion = "-",
                                        Zertifikate          = getgSMCKt != null && getgSMCKt.Zertifikate != null ? getgSMCKt.Zertifikate : null
                                    },
                                    Hint        = error,
                                    Exception   = hint
                                };

                                JsonCardTerminals.Add(jSONCardTerminal);
                            }
                            else
                            {
                                // A failed device query gives an exception-only entry, is logged
                                // and sets the e-mail flag, as in the Cherry branch.
                                JSONCardTerminal ktParameter = new JSONCardTerminal()
                                {
                                    CardTerminalName = kartenterminal.SICCTName,
                                    IPAddress        = kartenterminal.IpAdresse,
                                    MACAddress       = kartenterminal.MacAdresse,
                                    Exception        = hint
                                };

                                JsonCardTerminals.Add(ktParameter);

                                await protokoll.Schreibe(kartenterminal.KartenterminalId, nameof(MonitoringServiceController), $"Fehler bei der Ausführung des Monitoring-Dienstes ExpiryDategSMCKT: " + hint);

                                // E-Mail-Nachricht versenden
                                sendEMail = true;
                            }

                            error = null;
                            hint  = null;
                        }

                        // Runs once per terminal, including terminals from other manufacturers,
                        // and saves pending changes on the context the protocol writer was created
                        // with.
                        await _dbcontext.SaveChangesAsync();
                    }
                }
                catch (System.Exception ex)
                {
                    // As in the reachability check, any exception discards all collected entries
                    // and returns the shared error result with the e-mail flag set.
                    return (this.GetErrorMessage(ereignisaktion, ex.Message), true);
                }
            }
            else // identifizierte_kts.Count == 0
            {
                // Same empty-group handling as the reachability check, including the chain of
                // fallbacks for the group name.
                string gruppenname = ereignisaktion.Gruppe?.Gruppenname ?? (await _dbcontext.Gruppe
                    .Where(g => g.GruppeId == ereignisaktion.GruppeId)
                    .Select(g => g.Gruppenname)
                    .FirstOrDefaultAsync()) ?? string.Empty;

                string error = $"Derzeit sind keine Kartenterminals in dieser Gruppe {gruppenname} enthalten.";
                string hint = $"Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe {gruppenname} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";

                JsonCardTerminals.Add(this.SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, hint, error));

                // E-Mail-Nachricht versenden
                sendEMail = true;
            }

            // The entries follow the order of the loaded terminals; the list is empty when the
            // group holds only terminals from other manufacturers.
            JSONEventResult result = SetEventResult(ereignisaktion, parameter, JsonCardTerminals, null, null);

            return (result, sendEMail);
        }
    }
}
