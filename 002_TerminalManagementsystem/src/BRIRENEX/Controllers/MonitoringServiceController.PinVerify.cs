#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using System.Threading;
using Microsoft.EntityFrameworkCore;

using TerminalManagementsystem.Models;
using QRCoder;
using TerminalManagementsystem.Services;
using Microsoft.Extensions.Logging;
using TerminalManagementsystem.Data;
using Microsoft.AspNetCore.SignalR;
using System.Text.Json;
using System.Threading.Tasks;
using static System.Threading.CancellationTokenSource;
using Task = System.Threading.Tasks.Task;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : BackgroundService
    {
        private async System.Threading.Tasks.Task<(string, List<JSONCardTerminal>)> ExecutePinVerify(List<JSONCardTerminal> JsonCardTerminals, TMSContext _dbcontext,
          Kartenterminal kartenterminal, int waitingTimeInSecs)
        {
            string message = null;
            string hint = null;
            string authadmin;
            KartenterminalProtokoll ReportingObj = new KartenterminalProtokoll(_dbcontext);
            CherrySmcbRemotePin cherrySmcbRemotePin;
            OrgaSmcbRemotePin asyncOrgSmcbRemotePin;
            (string, List<JSONCardTerminal>) result;

            // A manufacturer matching neither provider adds no entry and returns a null message.
            if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
            {
                    cherrySmcbRemotePin = new ();
                    authadmin = await cherrySmcbRemotePin.SMCBAuthentifizierungRequest(kartenterminal, waitingTimeInSecs);
                    
                    if (authadmin != null)
                    {
                        // A null result marks failure; the reason is then read from the same
                        // object.
                        string pinVerifyResult = await cherrySmcbRemotePin.SetSMCBPin(kartenterminal.SmcbPin, false);
                        if (pinVerifyResult == null)
                        {
                            message = cherrySmcbRemotePin.getErrorMessage();
                            hint = null;
                        }
                        else
                        {
                            hint = pinVerifyResult;
                            message = null;
                        }

                        JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Hint = hint, Exception = message });
                    }
                    else
                    {
                        message =  cherrySmcbRemotePin.getErrorMessage();
                        // A timeout while waiting for the answer adds no report entry, but the
                        // message is still returned to the caller for logging.
                        if (message != "Timeout der Wartezeit auf die Antwort")
                        {
                            JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Exception = message });
                        }
                        
                    }
            }
            else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
            {
                    string errormessage;
                    if (kartenterminal.SmcbPin != null)
                    {
                        // The card list comes from the device info read before the session is
                        // opened. Without an error text, cardInfos is used as present.
                        OrgaCTAPIDevicePropertyList deviceInfo = await OrgaKTAttributes.getDeviceInfo(kartenterminal);
                        errormessage = deviceInfo.errormessage;
                        if (errormessage == null)
                        {
                            List<OrgaCTAPICardInfo> cardinfos = deviceInfo.cardInfos.cardInfos;
                            if (cardinfos.Count > 0)
                            {
                                asyncOrgSmcbRemotePin = new ();
                                bool authopen = await asyncOrgSmcbRemotePin.SMCBAuthentifizierungOpen(kartenterminal);
                                if (authopen)
                                {
                                    foreach (var cardinfo in cardinfos)
                                    {
                                        List<OrgaCTAPIPinInfo> pinInfos = cardinfo.pinInfos;
                                        string smbcSerialNumber = cardinfo.iccsn;
                                        // A card is unlocked only if at least one of its PINs is
                                        // not "verified". This comparison is case-sensitive.
                                        if (pinInfos.Any(l => l.pinStatus != "verified"))
                                        {
                                            // A card without a serial number is skipped without
                                            // any entry or message.
                                            if(smbcSerialNumber != null)
                                            {
                                                authadmin = await asyncOrgSmcbRemotePin.SMCBAuthentifizierungRequest(smbcSerialNumber, waitingTimeInSecs);
                                                
                                                if (authadmin != null)
                                                {
                                                    string pinVerifyResult = await asyncOrgSmcbRemotePin.SetSMCBPin(kartenterminal.SmcbPin, smbcSerialNumber, false);
                                                    if (pinVerifyResult == null)
                                                    {
                                                        string errorinfo = asyncOrgSmcbRemotePin.getErrorMessage();
                                                        message = "Fehler beim Setzen der SMCB-PIN: " + errorinfo; 
                                                        hint = null;
                                                    }
                                                    else
                                                    {
                                                        hint = "Erfolgreiche Ausführung der PIN-Verify-Funktion: " + pinVerifyResult;
                                                        message = null;
                                                    }
                                                    JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Hint = hint, Exception = message });
                                                }
                                                else
                                                {
                                                    message = asyncOrgSmcbRemotePin.getErrorMessage();
                                                    if (message != "Timeout der Wartezeit auf die Antwort")
                                                    {
                                                        JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Exception = message });
                                                    }
                                                }   
                                            }
                                        }
                                        else
                                        {
                                            // A card that is already verified adds no report
                                            // entry; only the returned message records it.
                                            message = "SMC-B PIN-Status der SMC-B " + smbcSerialNumber + " ist 'verified'.";
                                        }
                                    }
                                    // The session is closed once, after all cards have been
                                    // handled, and only when it was opened.
                                    await asyncOrgSmcbRemotePin.SMCBAuthentifizierungClose();
                                }
                                else
                                {
                                    message = asyncOrgSmcbRemotePin.getErrorMessage();
                                    // If opening fails without an error text, no entry is added
                                    // and message stays null.
                                    if (message != null)
                                    {
                                        JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Exception = message});
                                    }
                                }

                            }
                            else
                            {
                                hint = "Es wurde keine SMC-B in den vorhandenen Slots gefunden.";
                                JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Hint = hint });
                            }
                        }
                        else
                        {
                            JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Exception = errormessage });
                        }
                    }
                    else
                    {
                        message = "SMC-PIN wurde nicht gesetzt.";
                        JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Exception = message });
                    }
            }
            // message holds whatever the last step set. With several cards, that is the outcome of
            // the last card handled. A null message makes the caller skip logging.
            result = (message, JsonCardTerminals);
            return result;
        }
        private async System.Threading.Tasks.Task<(JSONEventResult, bool)> WaitForRemotePinVerify(TMSContext _dbcontext,
          Ereignisaktion ereignisaktion)
        {
            bool sendEMail = false;
            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            // The list starts with the action's own MandantId. It is then replaced by the result
            // of ErhalteSubMandantenListe, and terminals are matched against the whole list.
            List<int> mids = new List<int> { ereignisaktion.Mandant.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);
            List<Kartenterminal> terminallist = await _dbcontext.KartenterminalGruppe
              .Include(g => g.Kartenterminal)
              .Include(g => g.Gruppe)
              .Where(e => mids.Contains(e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
              .Select(g => g.Kartenterminal)
              .ToListAsync();
            // The wait time for the authentication request comes from the action's execution
            // period, e.g. an ExecutionPeriodInMin of 5 gives 300 seconds.
            int waitingTimeInSecs = (ereignisaktion.ExecutionPeriodInMin * 60);
            if (terminallist.Count > 0)
            {
                try
                {
                    List<Task> pinVerifyTasks = new List<Task>();
                    SemaphoreSlim dbLock = new SemaphoreSlim(1, 1);
                    foreach (Kartenterminal kartenterminal in terminallist)
                    {
                        KartenterminalProtokoll ReportingObj = new KartenterminalProtokoll(_dbcontext);
                        // Terminals without a PIN are reported right away and never reach
                        // ExecutePinVerify, so its Cherry branch always runs with a PIN set.
                        if (kartenterminal.SmcbPin != null)
                        {
                            // One task per terminal that has a PIN; the tasks run in parallel and
                            // all add their entries to the same JsonCardTerminals list.
                            var pinVerifyTask = Task.Run(async () =>
                            {
                                (string message, List<JSONCardTerminal> terminalList) pinverifyresult = await ExecutePinVerify(new List<JSONCardTerminal>(), _dbcontext, kartenterminal, waitingTimeInSecs);
                                string message = pinverifyresult.message;
                                // Each task collects its entries in its own list, which is then
                                // merged into the shared list under a lock.
                                lock (JsonCardTerminals) { JsonCardTerminals.AddRange(pinverifyresult.terminalList); }
                                // A null message means there is nothing to log. A timeout message
                                // is logged here even though ExecutePinVerify adds no report entry
                                // for it.
                                if (message != null)
                                {
                                    // Zusätzliche Logausgabe in tmsprotokoll
                                    await dbLock.WaitAsync();
                                    try { await ReportingObj.Schreibe(kartenterminal.KartenterminalId, "MonitoringServiceController", "Ergebnis bei der Ausführung des Monitoring-Dienstes WaitForRemotePinVerify: " + message); }
                                    finally { dbLock.Release(); }
                                }
                            });
                            pinVerifyTasks.Add(pinVerifyTask);

                        }
                        else
                        {
                            lock (JsonCardTerminals) { JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Exception = "SMC-B-PIN nicht gesetzt." }); }
                            await dbLock.WaitAsync();
                            try { await ReportingObj.Schreibe(kartenterminal.KartenterminalId, "MonitoringServiceController", "Fehler bei der Ausführung des Monitoring-Dienstes WaitForRemotePinVerify: SMC-B-PIN nicht gesetzt."); }
                            finally { dbLock.Release(); }
                            // Only a missing PIN requests an e-mail here; the results of the PIN
                            // tasks do not change sendEMail.
                            sendEMail = true;
                        }
                        await dbLock.WaitAsync();
                        try { await _dbcontext.SaveChangesAsync(); }
                        finally { dbLock.Release(); }
                    }
                    // Warte auf den Abschluss aller Tasks
                    await Task.WhenAll(pinVerifyTasks.ToArray());
                }
                catch (Exception ex)
                {
                    // On any exception the entries collected so far are dropped, and an error
                    // result is returned with e-mail always requested.
                    return (GetErrorMessage(ereignisaktion, ex.Message), true);
                }
            }
            else
            {
                // The group name comes from the loaded navigation if present, then from the
                // database, and is the empty string if neither has it.
                string groupname = ereignisaktion.Gruppe?.Gruppenname ??
                  await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                string info = "Derzeit sind keine Kartenterminals in dieser Gruppe " + groupname + " enthalten.";
                string hint = "Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe " + groupname + " hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                // The empty-group case still produces one report entry, carrying only hint and
                // info, and always requests an e-mail.
                JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, hint, info));
                sendEMail = true;
            }
            var result = SetEventResult(ereignisaktion, null, JsonCardTerminals, null, null);
            return (result, sendEMail);

        }

        private async System.Threading.Tasks.Task<(JSONEventResult, bool)> SMCBNotVerified(TMSContext _dbcontext,
          Ereignisaktion ereignisaktion)
        {
            bool sendEMail = false;
            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            List<int> mids = new List<int> { ereignisaktion.Mandant.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);
            List<Kartenterminal> terminallist = await _dbcontext.KartenterminalGruppe
              .Include(g => g.Kartenterminal)
              .Include(g => g.Gruppe)
              .Where(e => mids.Contains(e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
              .Select(g => g.Kartenterminal)
              .ToListAsync();
            // Holds the text written to the terminal protocol, not a bare serial number.
            string srmcbSerialNumber;
            if (terminallist.Count > 0)
            {
                try
                {
                    foreach (Kartenterminal kartenterminal in terminallist)
                    {
                        KartenterminalProtokoll ReportingObj = new KartenterminalProtokoll(_dbcontext);
                        // Reset for each terminal. For a manufacturer matching neither provider it
                        // stays null when passed to Schreibe.
                        srmcbSerialNumber = null;
                        if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                        {
                                // Cherry terminals get only a hint and never request an e-mail.
                                string message = "Diese Funktion wird aktuell nicht von Cherry ST-1506 Geräten unterstützt.";
                                srmcbSerialNumber = "SMCBNotVerified => " + message;
                                JsonCardTerminals.Add(new JSONCardTerminal() { CardTerminalName = kartenterminal.SICCTName, IPAddress = kartenterminal.IpAdresse, MACAddress = kartenterminal.MacAdresse, Hint = message });
                        }
                        else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                        {
                                string errormessage;
                                OrgaCTAPIDevicePropertyList deviceInfo = new OrgaCTAPIDevicePropertyList();
                                deviceInfo = await OrgaKTAttributes.getDeviceInfo(kartenterminal);
                                errormessage = deviceInfo.errormessage;
                                if (errormessage == null)
                                {
                                    string message = null;
                                    List<OrgaCTAPICardInfo> cardinfos = deviceInfo.cardInfos.cardInfos;
                                    List<JSONSMCBParameter> SMCBs = new List<JSONSMCBParameter>();
                                    if (cardinfos.Count > 0)
                                    {
                                    foreach (var cardinfo in cardinfos)
                                    {
                                        // Only the first PIN entry of each card is used. A card
                                        // without PIN entries gets status "-" and 0 remaining
                                        // attempts.
                                        string pinstatus = cardinfo.pinInfos.Count > 0 ? cardinfo.pinInfos[0].pinStatus : "-";
                                        int? retriesleft = cardinfo.pinInfos.Count > 0 ? cardinfo.pinInfos[0].attemptsRemaining : 0;

                                        SMCBs.Add(new JSONSMCBParameter()
                                        {
                                          smcbSerialNumber = cardinfo.iccsn,
                                          slotNr = cardinfo.slotNo,
                                          pinStatus = pinstatus,
                                          remainingAttempts = retriesleft
                                        });
                                    }
                                        // The check is case-insensitive. "-" counts as not
                                        // verified, so a card with a serial number but no PIN
                                        // entries is reported as not verified. Cards without a
                                        // serial number are never counted.
                                        List<string> smcbsNotVerifiedList = SMCBs.Where(p => p.smcbSerialNumber != null && p.pinStatus != null && p.pinStatus.ToLower() != "verified").Select(p => p.smcbSerialNumber).ToList();
                                        if (smcbsNotVerifiedList.Count > 0)
                                        {
                                            // Reusing errormessage puts this text into Exception,
                                            // while Hint stays null.
                                            errormessage = "Es wurde mindestens eine nicht verifizierte SMC-B gefunden.";
                                            srmcbSerialNumber = "SMCBNotVerified => " + errormessage;
                                            sendEMail = true;
                                        }
                                        else
                                        {
                                            // In the all-verified case the text goes to Hint and
                                            // Exception stays null, so no e-mail is requested.
                                            message = "Alle gefundenen SMC-Bs sind verifiziert.";
                                            srmcbSerialNumber = message;
                                            srmcbSerialNumber = "SMCBNotVerified => " + message;
                                        }
                                        // Every card read from the terminal is listed in SMCBs,
                                        // verified or not.
                                        JsonCardTerminals.Add(new JSONCardTerminal()
                                        {
                                            CardTerminalName = kartenterminal.SICCTName,
                                            IPAddress = kartenterminal.IpAdresse,
                                            MACAddress = kartenterminal.MacAdresse,
                                            SMCBs = SMCBs,
                                            Hint = message,
                                            Exception = errormessage
                                        });
                                    }
                                    else
                                    {
                                        message = "Es wurde keine SMC-B in den vorhandenen Slots gefunden.";
                                        srmcbSerialNumber = "SMCBNotVerified => " + message;
                                    JsonCardTerminals.Add(new JSONCardTerminal()
                                      {
                                          CardTerminalName = kartenterminal.SICCTName,
                                          IPAddress = kartenterminal.IpAdresse,
                                          MACAddress = kartenterminal.MacAdresse,
                                          Hint = message
                                      });
                                    }
                                }
                                else
                                {
                                    JsonCardTerminals.Add(new JSONCardTerminal()
                                    {
                                        CardTerminalName = kartenterminal.SICCTName,
                                        IPAddress = kartenterminal.IpAdresse,
                                        MACAddress = kartenterminal.MacAdresse,
                                        Exception = errormessage
                                    });
                                    // A failed device info read requests an e-mail, unlike the
                                    // empty-slot case above.
                                    sendEMail = true;
                                    srmcbSerialNumber = "SMCBNotVerified => " + errormessage;
                                }
                        }
                        // One protocol line per terminal, and the changes are saved before moving
                        // on to the next terminal.
                        await ReportingObj.Schreibe(kartenterminal.KartenterminalId, "MonitoringServiceController", srmcbSerialNumber);
                        await _dbcontext.SaveChangesAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Terminals already handled keep their protocol lines, but their report
                    // entries are replaced by the error result.
                    return (GetErrorMessage(ereignisaktion, ex.Message), true);
                }
            }
            else
            {
                string groupname = ereignisaktion.Gruppe?.Gruppenname ??
                  await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                string info = "Derzeit sind keine Kartenterminals in dieser Gruppe " + groupname + " enthalten.";
                string hint = "Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe " + groupname + " hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, hint, info));
                sendEMail = true;
            }
            
            var result = SetEventResult(ereignisaktion, null, JsonCardTerminals, null, null);
            return (result, sendEMail);

        }
        #region Konnektor-Verbindung
#if false // Doppelt: gebaut wird MonitoringKonnektorConnectivityStatus in MonitoringServiceController.KonnektorConnectivityStatus.cs
        private async System.Threading.Tasks.Task<(JSONEventResult, bool)> GetKonnektorConnectivityStatus(TMSContext _dbcontext,
          Ereignisaktion ereignisaktion)
        {
            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            bool sendEMail = false;
            List<int> mids = [(int)ereignisaktion.Mandant.MandantId];
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);
            List<Kartenterminal> terminallist = await _dbcontext.KartenterminalGruppe
              .Include(g => g.Kartenterminal)
              .Include(g => g.Gruppe)
              .Where(e => mids.Contains((int)e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
              .Select(g => g.Kartenterminal)
              .ToListAsync();
            if (terminallist.Count > 0)
            {
                try
                {
                    foreach (Kartenterminal kartenterminal in terminallist)
                    {
                        (_, string info) = await PingHostAsync(kartenterminal.Hostname);
                        // DownTime and Info always carry the same text.
                        string downtime = info as string;
                        JsonCardTerminals.Add(new JSONCardTerminal()
                        {
                            CardTerminalName = kartenterminal.SICCTName,
                            IPAddress = kartenterminal.IpAdresse,
                            MACAddress = kartenterminal.MacAdresse,
                            Info = info,
                            DownTime = downtime
                        });
                        // An e-mail is requested for every group with at least one terminal,
                        // whatever the ping returned.
                        sendEMail = true;
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the other actions, this returns the current sendEMail value. An
                    // exception during the first terminal therefore returns false.
                    return (GetErrorMessage(ereignisaktion, ex.Message), sendEMail);
                }
            }
            else
            {
                string groupname = ereignisaktion.Gruppe?.Gruppenname ??
                    await _dbcontext.Gruppe.Where(g => g.GruppeId == ereignisaktion.GruppeId).Select(g => g.Gruppenname).FirstOrDefaultAsync() ?? string.Empty;
                string info = "Derzeit sind keine Kartenterminals in der Gruppe '" + groupname + "' enthalten.";
                string hint = "Bitte fügen Sie mindestens einen Kartenterminals zu der Gruppe '" + groupname + "' hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, hint, info));
                sendEMail = true;
            }
            return (SetEventResult(ereignisaktion, null, JsonCardTerminals, null, null), sendEMail);

        }
#endif
        #endregion
    }
}
