/*
 * Runs three monitoring checks for an event action (Ereignisaktion) over the card terminals of one
 * group: the remote-PIN and slot state, the operating statistics, and the battery state. Each
 * check uses the same steps. It widens the action's Mandant to the list returned by
 * ErhalteSubMandantenListe, loads the group's terminals for those Mandant ids, queries each
 * terminal through CherryKTAttributes or OrgaKTAttributes according to its Hersteller, adds one
 * JSONCardTerminal per terminal, and writes a KartenterminalProtokoll entry. The list is wrapped
 * by SetEventResult and returned together with a flag telling whether an e-mail should be sent.
 * Any exception during the terminal loop replaces the whole result with GetErrorMessage and sets
 * that flag.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Services;

namespace BRIRENEX.Controllers
{    
    public partial class MonitoringServiceController : BackgroundService
    {
        /// <summary>
        /// Reports each terminal's remote-PIN mode per slot, or for the getProviderWorldline
        /// manufacturer its plug counters and inserted cards, and returns the result with sendEMail
        /// set to true on every path.
        /// </summary>
        private async Task<(JSONEventResult, bool)> GetSlotsInfo(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            bool sendEMail = true;
            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            // The list starts with the action's own Mandant id, and the result of
            // ErhalteSubMandantenListe replaces it before the query uses it.
            var mids = new List<int> { ereignisaktion.Mandant.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);

            // Selects the terminals linked through KartenterminalGruppe to the action's GruppeId
            // whose MandantId is in mids; a terminal linked twice to the group would be returned
            // twice.
            var Kartenterminals = await _dbcontext.KartenterminalGruppe
                    .Include(g => g.Kartenterminal)
                    .Include(g => g.Gruppe)
                    .Where(e => mids.Contains(e.Kartenterminal.MandantId)
                                     && (e.GruppeId == ereignisaktion.GruppeId))
                    .Select(g => g.Kartenterminal)
                    .ToListAsync();
            if (Kartenterminals.Count > 0)
            {
                // The try wraps the whole loop, so one failing terminal discards the entries
                // already built for the others and returns only the error result.
                try
                {
                    foreach (var kartenterminal in Kartenterminals)
                    {
                        var protokoll = new KartenterminalProtokoll(_dbcontext);
                        string protokollMessage = null;                        
                        string hint = null;
                        string error = null;
                        // Only the two manufacturers returned by getProviderCherry and
                        // getProviderWorldline are handled; a terminal of any other manufacturer
                        // gets no entry, and because protokollMessage stays null it is not logged
                        // either.
                        if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                        {
                            // 5000 is passed as the second argument here, while the
                            // OrgaKTAttributes call below takes only the terminal.
                            var deviceInfo = await CherryKTAttributes.getDeviceInfo(kartenterminal, 5000);
                            error = deviceInfo.errormessage;
                            if (error == null)
                            {
                                var slotInfos = new JSONCardTerminalSlotInfos();
                                var remotePin = new JSONCardTerminalRemotePIN();

                                // The first four characters of deviceInfo.remotePin are read, one
                                // per slot, so the string is indexed from 0 to 3.
                                var numberOfSMCBSlots = 4;
                                var remotePINStatusSlots = new string[numberOfSMCBSlots];
                                //remotePin (Bit Mask) Slot 1-4: 0 => Off, 1 => PIN-Pad (default) 2 => WebService
                                for (var slot = 0; slot < numberOfSMCBSlots; slot++)
                                {
                                    // A character other than '0', '1' or '2' leaves that slot's
                                    // entry null.
                                    if (deviceInfo.remotePin[slot] == '0')
                                    {
                                        remotePINStatusSlots[slot] = "Deaktiviert";
                                    }
                                    else if (deviceInfo.remotePin[slot] == '1')
                                    {
                                        remotePINStatusSlots[slot] = "PIN-Pad";
                                    }
                                    else if (deviceInfo.remotePin[slot] == '2')
                                    {
                                        remotePINStatusSlots[slot] = "WEB-Service";
                                    }
                                }
                                // True only when every slot is set to "Deaktiviert". For "1100"
                                // this is false while countOfPINPad is 2, so RemotePinEnabled is
                                // true and the second hint text is chosen.
                                bool isDeactivated = remotePINStatusSlots.All(status => status == "Deaktiviert");
                                // Counts every slot whose entry is not "Deaktiviert", including
                                // "PIN-Pad", "WEB-Service" and null entries; for "0200" the count
                                // is 1, so RemotePinEnabled becomes true.
                                var countOfPINPad = remotePINStatusSlots.Where(status => status != "Deaktiviert").Count();
                                
                                if (countOfPINPad > 0)
                                    slotInfos.RemotePinEnabled = true;
                                else
                                    slotInfos.RemotePinEnabled = false;

                                if (isDeactivated)
                                {
                                    hint = "Alle Kartenslots sind für das Remote-PIN-Verfahren ausgeschaltet.";
                                }
                                else
                                {
                                    hint = "Mindestens ein Slot ist für das Remote-PIN-Verfahren eingeschaltet.";
                                }
                                // Copies the four slot texts into remotePin1 to remotePin4 in slot
                                // order and appends one "Slot n: ..." line per slot to
                                // protokollMessage.
                                for (var slot = 0; slot < numberOfSMCBSlots; slot++)
                                {
                                    protokollMessage += $"Slot {slot + 1}: {remotePINStatusSlots[slot]}\n";

                                    switch (slot)
                                    {
                                        case 0:
                                            remotePin.remotePin1 = remotePINStatusSlots[slot];
                                            break;
                                        case 1:
                                            remotePin.remotePin2 = remotePINStatusSlots[slot];
                                            break;
                                        case 2:
                                            remotePin.remotePin3 = remotePINStatusSlots[slot];
                                            break;
                                        case 3:
                                            remotePin.remotePin4 = remotePINStatusSlots[slot];
                                            break;
                                    }
                                }
                                JsonCardTerminals.Add(new JSONCardTerminal()
                                {
                                    CardTerminalName = kartenterminal.SICCTName,
                                    IPAddress = kartenterminal.IpAdresse,
                                    MACAddress = kartenterminal.MacAdresse,                                    
                                    SlotInfos = slotInfos,
                                    RemotePin = remotePin,
                                    Hint = hint
                                });
                                // The log text is replaced here, so the entry written at the end
                                // of the loop holds only the hint, not the per-slot lines built
                                // above.
                                protokollMessage = "GetSlotsInfo => " + hint;
                            }
                            else
                            {
                                // When the device query returns an errormessage, the entry carries
                                // it as Exception and has no SlotInfos or RemotePin.
                                protokollMessage = "GetSlotsInfo => " + error;
                                JsonCardTerminals.Add(new JSONCardTerminal()
                                {
                                    CardTerminalName = kartenterminal.SICCTName,
                                    IPAddress = kartenterminal.IpAdresse,
                                    MACAddress = kartenterminal.MacAdresse,
                                    Exception = error
                                });
                            }
                        }
                        else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                        {
                            var deviceInfo = await OrgaKTAttributes.getDeviceInfo(kartenterminal);
                            error = deviceInfo.errormessage;
                            if (error == null)
                            {
                                var slotInfos = new JSONCardTerminalSlotInfos();

                                // The plug counters of all four slots are copied unchanged from
                                // the device info.
                                slotInfos.card_slot1_plugCycles = deviceInfo.card_slot1_plugCycles;
                                slotInfos.card_slot2_plugCycles = deviceInfo.card_slot2_plugCycles;
                                slotInfos.card_slot3_plugCycles = deviceInfo.card_slot3_plugCycles;
                                slotInfos.card_slot4_plugCycles = deviceInfo.card_slot4_plugCycles;

                                var pinEnabled = deviceInfo.rmi_smcb_pinEnabled;
                                slotInfos.RemotePinEnabled = pinEnabled;

                                hint = $"Steckungen in Slot 1=>{slotInfos.card_slot1_plugCycles}, 2=>{slotInfos.card_slot2_plugCycles}, 3=>{slotInfos.card_slot3_plugCycles}, 4=>{slotInfos.card_slot4_plugCycles}";
                                // From here the variable error holds the remote-PIN status text
                                // rather than a failure; it becomes the entry's Hint, while the
                                // plug-counter text in hint goes only into the log.
                                if (pinEnabled == true)
                                {
                                    error = "Remote-PIN-Verfahren eingeschaltet.";
                                }
                                else
                                {
                                    error = "Remote-PIN-Verfahren ausgeschaltet.";
                                }

                                var cardInfos = deviceInfo.cardInfos.cardInfos;
                                // SMCBs stays null rather than an empty list when the device
                                // reports no cards.
                                List<JSONSMCBParameter> smcbs = null;
                                if (cardInfos.Count > 0)
                                {
                                    smcbs = new List<JSONSMCBParameter>();
                                    foreach (var card in cardInfos)
                                    {
                                        // A card without pinInfos gets pinStatus "-" and
                                        // remainingAttempts 0; otherwise only the first pinInfos
                                        // element is used.
                                        var pinStatus = card.pinInfos.Count > 0 ? card.pinInfos[0].pinStatus : "-";
                                        var remainingAttempts = (int?)(card.pinInfos.Count > 0 ? card.pinInfos[0].attemptsRemaining : 0);
                                        smcbs.Add(new JSONSMCBParameter()
                                        {
                                            smcbSerialNumber = card.iccsn,
                                            slotNr = card.slotNo,
                                            pinStatus = pinStatus,
                                            remainingAttempts = remainingAttempts
                                        });
                                    }
                                }
                                
                                JsonCardTerminals.Add(new JSONCardTerminal()
                                {
                                    CardTerminalName = kartenterminal.SICCTName,
                                    IPAddress = kartenterminal.IpAdresse,
                                    MACAddress = kartenterminal.MacAdresse,                                    
                                    SlotInfos = slotInfos,
                                    SMCBs = smcbs,
                                    Hint = error
                                });
                                // For example, the log text becomes "GetSlotsInfo =>
                                // Remote-PIN-Verfahren eingeschaltet. Steckungen in Slot 1=>..."
                                // with the four counters filled in.
                                protokollMessage = "GetSlotsInfo => " + error + " " + hint;
                            }
                            else
                            {
                                protokollMessage = "GetSlotsInfo => " + error;
                                JsonCardTerminals.Add(new JSONCardTerminal()
                                {
                                    CardTerminalName = kartenterminal.SICCTName,
                                    IPAddress = kartenterminal.IpAdresse,
                                    MACAddress = kartenterminal.MacAdresse,
                                    Exception = error
                                });
                            }
                        }
                        // Only terminals that went through one of the two manufacturer branches
                        // set a message, so only those are logged.
                        if (protokollMessage != null)
                        {
                            await protokoll.Schreibe(kartenterminal.KartenterminalId, "MonitoringServiceController", protokollMessage);
                        }
                        protokollMessage = null;
                    }
                }
                catch (Exception ex)
                {
                    // The error result returned here takes the place of the terminal list, and the
                    // flag is true.
                    return (GetErrorMessage(ereignisaktion, ex.Message), true);
                }
            }
            else
            {
                // The group name comes from the loaded navigation property, falls back to a
                // database lookup by GruppeId, and falls back to an empty string when neither is
                // found.
                var gruppenName = ereignisaktion.Gruppe?.Gruppenname;
                if (gruppenName == null)
                    gruppenName = await _dbcontext.Gruppe
                        .Where(g => g.GruppeId == ereignisaktion.GruppeId)
                        .Select(g => g.Gruppenname)
                        .FirstOrDefaultAsync() ?? string.Empty;

                string exceptionMessage = "Derzeit sind keine Kartenterminals in dieser Gruppe " + gruppenName + " enthalten.";
                string hintMEssage = $"Bitte fügen Sie mindestens einen Kartenterminals zu dieser Gruppe {gruppenName} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
                // A single placeholder entry is added; only the last two arguments are filled,
                // with the hint text before the exception text.
                JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, hintMEssage, exceptionMessage));
                sendEMail = true;
            }

            // Both paths without an exception end here, so the result always holds either one
            // entry per handled terminal or the single placeholder.
            JSONEventResult eventResult = SetEventResult(ereignisaktion, null, JsonCardTerminals, null, null);
            return (eventResult, sendEMail);
        }

        /// <summary>
        /// Pings each terminal and, when it answers, reads plug counters, card status, remote-PIN
        /// state and, for the getProviderCherry manufacturer, connection-break counters. It returns
        /// one entry per terminal, and sendEMail is true on every path.
        /// </summary>
        private async Task<(JSONEventResult, bool)> GetOperatingStatistics(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            bool sendEMail = true;
            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            var mids = new List<int> { ereignisaktion.Mandant.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);




            // Same terminal selection as in GetSlotsInfo.
            var Kartenterminals = await _dbcontext.KartenterminalGruppe
                    .Include(g => g.Kartenterminal)
                    .Where(e => mids.Contains(e.Kartenterminal.MandantId)
                                     && (e.GruppeId == ereignisaktion.GruppeId))
                    .Select(g => g.Kartenterminal)
                    .ToListAsync();

            if (Kartenterminals.Count > 0)
            {
                try
                {
                    foreach (var kartenterminal in Kartenterminals)
                    {
                        var protokoll = new KartenterminalProtokoll(_dbcontext);
                        string error = null;
                        string hint = null;
                        JSONCardTerminalSlotInfos slotInfos = null;
                        JSONCardTerminalConnectionBreaks connectionBreaks = null;

                        //Ping-Test zuerst
                        bool reachable = false;
                        // The ping uses a 2000 ms timeout and runs before any device query, so an
                        // unreachable terminal never gets that query.
                        try
                        {
                            var ping = new System.Net.NetworkInformation.Ping();
                            var reply = await ping.SendPingAsync(kartenterminal.IpAdresse, 2000);
                            reachable = reply.Status == System.Net.NetworkInformation.IPStatus.Success;
                        }
                        catch { }

                        // An unreachable terminal gets only the Exception text; its SlotInfos and
                        // ConnectionBreaks stay null.
                        if (!reachable)
                        {
                            error = "Kartenterminal nicht erreichbar";
                        }
                        else if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                        {
                            var deviceInfo = await CherryKTAttributes.getDeviceInfo(kartenterminal, 5000);
                            // A device errormessage is prefixed with "Slotinformation nicht
                            // lesbar: ", and all slot data is skipped.
                            if (deviceInfo.errormessage != null)
                            {
                                error = "Slotinformation nicht lesbar: " + deviceInfo.errormessage;
                            }
                            else if (deviceInfo.statistics != null)
                            {
                                // The plug counters come from deviceInfo.statistics, which the
                                // branch condition has already checked for null.
                                slotInfos = new JSONCardTerminalSlotInfos
                                {
                                    card_slot1_plugCycles = deviceInfo.statistics.cardInsertionCounterSlot1,
                                    card_slot2_plugCycles = deviceInfo.statistics.cardInsertionCounterSlot2,
                                    card_slot3_plugCycles = deviceInfo.statistics.cardInsertionCounterSlot3,
                                    card_slot4_plugCycles = deviceInfo.statistics.cardInsertionCounterSlot4
                                };

                                // Card status texts are filled only when a selftest status exists,
                                // and each slot's text is null when that slot's entry is missing.
                                if (deviceInfo.selfteststatus != null)
                                {
                                    slotInfos.card_slot1_cardStatus = deviceInfo.selfteststatus.slot1?.message;
                                    slotInfos.card_slot2_cardStatus = deviceInfo.selfteststatus.slot2?.message;
                                    slotInfos.card_slot3_cardStatus = deviceInfo.selfteststatus.slot3?.message;
                                    slotInfos.card_slot4_cardStatus = deviceInfo.selfteststatus.slot4?.message;
                                }

                                // RemotePinEnabled is set only when remotePin has at least four
                                // characters; any character other than '0' counts as active, so
                                // "0010" gives true and "0000" gives false.
                                if (deviceInfo.remotePin != null && deviceInfo.remotePin.Length >= 4)
                                {
                                    int activeCount = deviceInfo.remotePin.Count(c => c != '0');
                                    slotInfos.RemotePinEnabled = activeCount > 0;
                                }

                                // Four counters are copied: the breaks of the connection to the
                                // Konnektor and of the device connection, each since restart and
                                // in total.
                                connectionBreaks = new JSONCardTerminalConnectionBreaks
                                {
                                    ConnectorSinceRestart = deviceInfo.statistics.sicctConnBreaksKonnektor,
                                    ConnectorTotal = deviceInfo.statistics.sicctConnBreaksKonnektorTotal,
                                    DeviceSinceRestart = deviceInfo.statistics.sicctConnBreaksDevice,
                                    DeviceTotal = deviceInfo.statistics.sicctConnBreaksDeviceTotal
                                };
                            }
                            else
                            {
                                // This branch is reached when the device answered without an error
                                // but returned no statistics.
                                error = "Slotinformation nicht lesbar: Statistikdaten nicht verfügbar";
                            }
                        }
                        else if (kartenterminal.Hersteller == MACAddress.getProviderWorldline())
                        {
                            var deviceInfo = await OrgaKTAttributes.getDeviceInfo(kartenterminal);
                            if (deviceInfo.errormessage != null)
                            {
                                error = "Slotinformation nicht lesbar: " + deviceInfo.errormessage;
                            }
                            else
                            {
                                // A slot status of 1 is shown as "Karte gesteckt" and any other
                                // value as "leer"; no connection-break counters are read for this
                                // manufacturer.
                                slotInfos = new JSONCardTerminalSlotInfos
                                {
                                    card_slot1_plugCycles = deviceInfo.card_slot1_plugCycles,
                                    card_slot2_plugCycles = deviceInfo.card_slot2_plugCycles,
                                    card_slot3_plugCycles = deviceInfo.card_slot3_plugCycles,
                                    card_slot4_plugCycles = deviceInfo.card_slot4_plugCycles,
                                    card_slot1_cardStatus = deviceInfo.card_slot1_status == 1 ? "Karte gesteckt" : "leer",
                                    card_slot2_cardStatus = deviceInfo.card_slot2_status == 1 ? "Karte gesteckt" : "leer",
                                    card_slot3_cardStatus = deviceInfo.card_slot3_status == 1 ? "Karte gesteckt" : "leer",
                                    card_slot4_cardStatus = deviceInfo.card_slot4_status == 1 ? "Karte gesteckt" : "leer",
                                    RemotePinEnabled = deviceInfo.rmi_smcb_pinEnabled
                                };
                            }
                        }

                        // An entry is added for every terminal, including unreachable ones and
                        // those of other manufacturers, which get neither SlotInfos nor an
                        // Exception.
                        JsonCardTerminals.Add(new JSONCardTerminal
                        {
                            CardTerminalName = kartenterminal.SICCTName,
                            IPAddress = kartenterminal.IpAdresse,
                            MACAddress = kartenterminal.MacAdresse,
                            SlotInfos = slotInfos,
                            ConnectionBreaks = connectionBreaks,
                            Hint = hint,
                            Exception = error
                        });
                        // The log text prefers the error over the hint; when both are null, null
                        // concatenates as an empty string and only the prefix is written.
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, "MonitoringServiceController", "GetOperatingStatistics => " + (error ?? hint));
                        error = null;
                        hint = null;
                        slotInfos = null;
                        connectionBreaks = null;
                    }
                }
                catch (Exception ex)
                {
                    // As in GetSlotsInfo, the error result replaces all collected entries.
                    return (GetErrorMessage(ereignisaktion, ex.Message), true);
                }
            }
            else
            {
                // The same name fallback is written with chained ?? operators.
                var gruppenName = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext.Gruppe
                    .Where(g => g.GruppeId == ereignisaktion.GruppeId)
                    .Select(g => g.Gruppenname)
                    .FirstOrDefaultAsync() ?? string.Empty;
                JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, $"Bitte fügen Sie mindestens ein Kartenterminal zu dieser Gruppe {gruppenName} hinzu.", $"Keine Kartenterminals in Gruppe {gruppenName}."));
            }
            var eventResult = SetEventResult(ereignisaktion, null, JsonCardTerminals, null, null);
            return (eventResult, sendEMail);
        }

        /// <summary>
        /// Reads the battery selftest of each terminal of the getProviderCherry manufacturer and
        /// returns the results. Unlike the other two checks, sendEMail starts as false and becomes
        /// true only for a battery that is not OK, an empty group or an exception.
        /// </summary>
        private async Task<(JSONEventResult, bool)> BatteryStatus(TMSContext _dbcontext, Ereignisaktion ereignisaktion)
        {
            // A device errormessage, a missing selftest or a terminal of another manufacturer
            // leaves the flag unchanged.
            bool sendEMail = false;
            List<JSONCardTerminal> JsonCardTerminals = new List<JSONCardTerminal>();
            var mids = new List<int> { ereignisaktion.Mandant.MandantId };
            mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);

            var Kartenterminals = await _dbcontext.KartenterminalGruppe
                    .Include(g => g.Kartenterminal)
                    .Where(e => mids.Contains(e.Kartenterminal.MandantId)
                                     && (e.GruppeId == ereignisaktion.GruppeId))
                    .Select(g => g.Kartenterminal)
                    .ToListAsync();

            if (Kartenterminals.Count > 0)
            {
                try
                {
                    foreach (var kartenterminal in Kartenterminals)
                    {
                        var protokoll = new KartenterminalProtokoll(_dbcontext);
                        string exception = null;
                        string hint = null;
                        if (kartenterminal.Hersteller == MACAddress.getProviderCherry())
                        {
                            var deviceInfo = await CherryKTAttributes.getDeviceInfo(kartenterminal, 5000);
                            exception = deviceInfo.errormessage;
                            // The battery is judged only when there is no device error and both
                            // selftestatus and its battery part are present.
                            if (exception == null && deviceInfo.selfteststatus != null && deviceInfo.selfteststatus.battery != null)
                            {
                                // Null status or message texts become empty strings, so the
                                // Contains checks below cannot throw and simply fail.
                                string battStatus = deviceInfo.selfteststatus.battery.status ?? "";
                                string battMsg = deviceInfo.selfteststatus.battery.message ?? "";
                                // The status match for "success" is case-sensitive and the "OK"
                                // match in the message is not; status "success" with message
                                // "Battery ok" is OK, while status "warning" is not, whatever the
                                // message says.
                                bool isOk = battStatus.Contains("success") && battMsg.Contains("OK", System.StringComparison.OrdinalIgnoreCase);
                                if (isOk)
                                {
                                    hint = $"Batteriestatus OK: {battMsg}";
                                }
                                else
                                {
                                    // One not-OK battery is enough to set the flag for the whole
                                    // result.
                                    exception = $"Batteriestatus nicht OK ({battStatus}): {battMsg}";
                                    sendEMail = true;
                                }
                            }
                            else if (exception == null)
                            {
                                // With no device error but no battery selftest, the terminal gets
                                // only this hint.
                                hint = "Batteriestatus konnte nicht ermittelt werden (kein Selbsttest verfügbar).";
                            }
                        }
                        else
                        {
                            // Terminals of every other manufacturer, including the
                            // getProviderWorldline one, are listed with this hint and are not
                            // queried.
                            hint = "Batteriestatus-Überwachung wird nur für Cherry-Kartenterminals unterstützt.";
                        }

                        JsonCardTerminals.Add(new JSONCardTerminal()
                        {
                            CardTerminalName = kartenterminal.SICCTName,
                            IPAddress = kartenterminal.IpAdresse,
                            MACAddress = kartenterminal.MacAdresse,
                            Hint = hint,
                            Exception = exception
                        });
                        // The device errormessage, if any, stays in exception and takes precedence
                        // in the log over the hint.
                        await protokoll.Schreibe(kartenterminal.KartenterminalId, "MonitoringServiceController", "BatteryStatus => " + (exception ?? hint));
                        hint = null;
                    }
                }
                catch (Exception ex)
                {
                    // The exception path sets the flag to true even though the normal path starts
                    // with false.
                    return (GetErrorMessage(ereignisaktion, ex.Message), true);
                }
            }
            else
            {
                var gruppenName = ereignisaktion.Gruppe?.Gruppenname ?? await _dbcontext.Gruppe
                    .Where(g => g.GruppeId == ereignisaktion.GruppeId)
                    .Select(g => g.Gruppenname)
                    .FirstOrDefaultAsync() ?? string.Empty;
                JsonCardTerminals.Add(SetCardTerminalStatus(null, null, null, null, null, null, null, null, null, null, null, null, null, $"Bitte fügen Sie mindestens ein Kartenterminal zu dieser Gruppe {gruppenName} hinzu.", $"Keine Kartenterminals in Gruppe {gruppenName}."));
                // An empty group always requests an e-mail.
                sendEMail = true;
            }

            var eventResult = SetEventResult(ereignisaktion, null, JsonCardTerminals, null, null);
            return (eventResult, sendEMail);
        }
    }
}
