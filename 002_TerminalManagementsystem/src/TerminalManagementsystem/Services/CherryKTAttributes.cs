/*
 * Reads and changes card terminal settings over a secure WebSocket to port 443 of the terminal's
 * IP address, through CherryCTAPIBibliothek. Most public methods open a fresh client, log in, send
 * requests and read each reply with GetResponseMessage. Each reply is unwrapped from its
 * CTAPIMessage envelope into a typed response, the method stops at the first reply whose error is
 * set, and then logs out. Failures go to the static _errormessage, which getErrorMessage hands out
 * once and clears. getDeviceInfo(Kartenterminal) chains a long series of reads, some gated by the
 * reported API version, into one KartenterminalAttributes.
 */
using Microsoft.IdentityModel.Tokens;
using System.Text.Json;
using TerminalManagementsystem.CTAPIBibliothek;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Services
{
    /// <summary>
    /// Holds no per-call state of its own apart from _errormessage. Every method builds its own
    /// CherryCTAPIBibliothek and logs in anew, so no client instance or session id is shared
    /// between calls.
    /// </summary>
    internal static class CherryKTAttributes
    {
        /// <summary>
        /// A single error slot shared by every method in this class and by all their callers.
        /// Failure paths overwrite it, while SetPassword and SetNTPConfiguration append device
        /// errors with +=. getDeviceInfo(Kartenterminal) also resets it to null after a clean run.
        /// getErrorMessage returns whatever was written last, so a caller should read it right
        /// after the call it cares about.
        /// </summary>
        private static string? _errormessage = null;
        /// <summary>
        /// Read-and-clear: returns the stored message and sets the field to null, so each message
        /// is handed out once. Example: after a failed SetConfig the first call returns the
        /// device's error text, and a second call returns null unless another method has failed in
        /// between.
        /// </summary>
        public static string? getErrorMessage()
        {
            var ret = _errormessage;
            _errormessage = null;
            return ret;
        }
        /// <summary>
        /// Reduces each slot's self-test message to its last line and replaces the text
        /// "Kartentyp:" with "Karte". It edits the given object in place and returns that same
        /// instance. Example: a message "line one\nKartentyp: X" becomes "Karte X". Only slot1 to
        /// slot4 are touched; the battery entry and all status fields are left as they are.
        /// </summary>
        private static CTAPIGetSelftestStatusResponse PrepareSelftestResponse(CTAPIGetSelftestStatusResponse ctapislefteststatus)
        {

            // A slot or message that is null is skipped, so partial self-test replies pass through
            // without change.
            if (ctapislefteststatus.slot1 != null && ctapislefteststatus.slot1.message != null)
            {
                //Remove multiline
                var lines = ctapislefteststatus.slot1.message.Split("\n");
                // String.Split always yields at least one element for a non-null string, so this
                // branch runs for every message that reaches it. A message ending in "\n" has an
                // empty last element, and the message then becomes empty.
                if (lines.Length > 0)
                {
                    // Replace is case-sensitive and changes every occurrence of "Kartentyp:" in
                    // the kept line; lines without it are kept as they are.
                    ctapislefteststatus.slot1.message = lines[lines.Length - 1].Replace("Kartentyp:", "Karte");
                }
            }
            // Same reduction as for slot1, applied independently, so a null slot2 does not affect
            // slots 3 and 4.
            if (ctapislefteststatus.slot2 != null && ctapislefteststatus.slot2.message != null)
            {
                //Remove multiline
                var lines = ctapislefteststatus.slot2.message.Split("\n");
                if (lines.Length > 0)
                {
                    ctapislefteststatus.slot2.message = lines[lines.Length - 1].Replace("Kartentyp:", "Karte");
                }
            }
            if (ctapislefteststatus.slot3 != null && ctapislefteststatus.slot3.message != null)
            {
                //Remove multiline
                var lines = ctapislefteststatus.slot3.message.Split("\n");
                if (lines.Length > 0)
                {
                    ctapislefteststatus.slot3.message = lines[lines.Length - 1].Replace("Kartentyp:", "Karte");
                }
            }
            if (ctapislefteststatus.slot4 != null && ctapislefteststatus.slot4.message != null)
            {
                //Remove multiline
                var lines = ctapislefteststatus.slot4.message.Split("\n");
                if (lines.Length > 0)
                {
                    ctapislefteststatus.slot4.message = lines[lines.Length - 1].Replace("Kartentyp:", "Karte");
                }
            }
            // The caller's object has already been changed, so the returned reference and the
            // argument are the same instance.
            return ctapislefteststatus;
        }
        /// <summary>
        /// Collects a full snapshot of one terminal into KartenterminalAttributes. The order is
        /// login, device info, service announcement, display settings, PIN entry and pairing, then
        /// VPN data by API version. NTP follows, and on version 4 or higher statistics, self-test,
        /// GetSmcbStatus and ping. Each read that returns an error stores it in errormessage and
        /// skips everything after it, but the object is returned either way. timeout is passed only
        /// to CreateClient.
        /// </summary>
        public static async Task<KartenterminalAttributes> getDeviceInfo(Kartenterminal kartenterminal, int timeout = 5000)
        {
            // Always returned, never null. On failure its data fields stay at their defaults and
            // errormessage holds the reason from the first failing step.
            KartenterminalAttributes kartenterminal_att = new KartenterminalAttributes();
            // Without an IP address no connection is attempted. The empty object comes back, and
            // the static error is reset to null at the end of the method.
            if (kartenterminal.IpAdresse != null)
            {
                // Seeded from the stored record so these fields are filled even if the terminal
                // cannot be reached. deviceName is overwritten later by the name the terminal
                // reports when device info succeeds.
                kartenterminal_att.deviceName = kartenterminal.SICCTName;
                kartenterminal_att.ipAddress = kartenterminal.IpAdresse;
                kartenterminal_att.smcbPin = kartenterminal.SmcbPin;
                // This client is local to the call; every request below uses this instance and the
                // session id from its login.
                CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
                try
                {
                    await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443", timeout, "cobra");

                    // The code reads GetResponseMessage right after each awaited request and
                    // treats the result as that request's reply. Reordering these request/read
                    // pairs would hand one step the reply of another.
                    await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                    var bres = cTAPIBibliothek.GetResponseMessage();
                    // A null reply skips everything, including logout, and leaves errormessage
                    // null. The caller then gets only the seeded fields and no error.
                    if (bres != null)
                    {
                        // The reply is decoded in two stages: first the envelope, then its payload
                        // turned back into text and deserialized into the typed response. Every
                        // request in this class follows this pattern.
                        var msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                        // A login error ends the chain; control then falls through to the logout
                        // after this if/else.
                        if (responselogin.error != null)
                        {
                            kartenterminal_att.errormessage = responselogin.error;
                        }
                        else
                        {

                            // Exceptions from any request or decode in the chain land in the catch
                            // below, which records the message. The logout after this block still
                            // runs.
                            try
                            {

                                // Every later request reuses this session id; nothing here renews
                                // it during the long chain.
                                await cTAPIBibliothek.GetDeviceInformation(responselogin.sessionId);
                                bres = cTAPIBibliothek.GetResponseMessage();
                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                CTAPIDeviceInformationResponse? ctapideviceinfos = JsonSerializer.Deserialize<CTAPIDeviceInformationResponse>(msg.payload.ToString());
                                if (ctapideviceinfos.error != null)
                                {
                                    kartenterminal_att.errormessage = ctapideviceinfos.error;
                                }
                                else
                                {
                                    // These are plain copies of the values the device reports,
                                    // null included. Only the serial number, the MAC addresses and
                                    // the expiration date below get special handling.
                                    kartenterminal_att.activeInterface = ctapideviceinfos.activeInterface;
                                    kartenterminal_att.deviceName = ctapideviceinfos.deviceName;
                                    // Prefers the serial number the device reports and falls back
                                    // to the stored SerialNumber when the device sends none.
                                    kartenterminal_att.deviceSerialNumber = ctapideviceinfos.deviceSerialNumber != null ? ctapideviceinfos.deviceSerialNumber : kartenterminal.SerialNumber;
                                    kartenterminal_att.buildVersion = ctapideviceinfos.buildVersion;
                                    kartenterminal_att.dns1 = ctapideviceinfos.dns1;
                                    kartenterminal_att.dns2 = ctapideviceinfos.dns2;
                                    kartenterminal_att.environment = ctapideviceinfos.environment;
                                    kartenterminal_att.fwVersion = ctapideviceinfos.fwVersion;
                                    kartenterminal_att.fwGroupVersion = ctapideviceinfos.fwGroupVersion;
                                    kartenterminal_att.gateway = ctapideviceinfos.gateway;
                                    kartenterminal_att.hwVersion = ctapideviceinfos.hwVersion;
                                    kartenterminal_att.ipNetmask = ctapideviceinfos.ipNetmask;
                                    kartenterminal_att.productShortName = ctapideviceinfos.productShortName;
                                    kartenterminal_att.productType = ctapideviceinfos.productType;
                                    kartenterminal_att.productTypeVersion = ctapideviceinfos.productTypeVersion;
                                    kartenterminal_att.providerId = ctapideviceinfos.providerId;
                                    kartenterminal_att.idleScreenMessage = ctapideviceinfos.idleScreenMessage;
                                    kartenterminal_att.remotePin = ctapideviceinfos.remotepin1 + ctapideviceinfos.remotepin2 + ctapideviceinfos.remotepin3 + ctapideviceinfos.remotepin4;
                                    kartenterminal_att.bootloaderVersion = ctapideviceinfos.bootloaderVersion;
                                    kartenterminal_att.ntpSyncServer = ctapideviceinfos.ntpSyncServer;
                                    kartenterminal_att.ntpSyncStatus = ctapideviceinfos.ntpSyncStatus;
                                    kartenterminal_att.ntpSyncTimestamp = ctapideviceinfos.ntpSyncTimestamp;
                                    kartenterminal_att.terminalSignOffTimeout = ctapideviceinfos.terminalSignOffTimeout;
                                    kartenterminal_att.sicctPeerIp = ctapideviceinfos.sicctPeerIp;
                                    kartenterminal_att.lastSicctPeerIp = ctapideviceinfos.lastSicctPeerIp;
                                    kartenterminal_att.sicctPeerConnected = ctapideviceinfos.sicctPeerConnected;
                                    kartenterminal_att.sicctConnectionStatus = ctapideviceinfos.sicctConnectionStatus;
                                    kartenterminal_att.kioskMode = ctapideviceinfos.kioskMode;
                                    kartenterminal_att.remotePairing = ctapideviceinfos.remotePairing;
                                    // MAC addresses are stored in upper case, so "a0:b1:c2"
                                    // becomes "A0:B1:C2". An address the device omits stays unset
                                    // instead of causing an exception.
                                    if (ctapideviceinfos.ethernetMacAddress != null)
                                    {
                                        kartenterminal_att.ethernetMacAddress = ctapideviceinfos.ethernetMacAddress.ToUpper();
                                    }
                                    if (ctapideviceinfos.usbMacAddress != null)
                                    {
                                        kartenterminal_att.usbMacAddress = ctapideviceinfos.usbMacAddress.ToUpper();
                                    }
                                    if (ctapideviceinfos.usbHostMacAddress != null)
                                    {
                                        kartenterminal_att.usbHostMacAddress = ctapideviceinfos.usbHostMacAddress.ToUpper();
                                    }
                                    kartenterminal_att.smcktProductTypeVersion = ctapideviceinfos.smcktProductTypeVersion;
                                    kartenterminal_att.smcktSerialNumber = ctapideviceinfos.smcktSerialNumber;
                                    kartenterminal_att.smcktPersonalization = ctapideviceinfos.smcktPersonalization;
                                    // Parsed only when present and non-empty, as exactly eight
                                    // digits in year, month, day order. Any other format throws
                                    // FormatException. The inner catch records it as errormessage,
                                    // and all later reads are skipped.
                                    if (ctapideviceinfos.smcktExpirationDateAUT2 != null && ctapideviceinfos.smcktExpirationDateAUT2.Length > 0)
                                        kartenterminal_att.smcktExpirationDate = DateTime.ParseExact(ctapideviceinfos.smcktExpirationDateAUT2, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                                    kartenterminal_att.useDhcp = ctapideviceinfos.useDhcp;
                                    kartenterminal_att.networkMode = ctapideviceinfos.networkMode;

                                    // Runs only after device info succeeded. From here on each
                                    // step is nested inside the previous step's success branch.
                                    await cTAPIBibliothek.GetServiceAnnouncement(responselogin.sessionId);
                                    bres = cTAPIBibliothek.GetResponseMessage();
                                    msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                    CTAPIServiceAnnouncementResponse serviceAnnouncementResponse = JsonSerializer.Deserialize<CTAPIServiceAnnouncementResponse>(msg.payload.ToString());
                                    if (serviceAnnouncementResponse.error != null)
                                    {
                                        kartenterminal_att.errormessage = serviceAnnouncementResponse.error;
                                    }
                                    else
                                    {
                                        // The device reports these switches as strings. Only the
                                        // exact value "on" maps to true, so "ON", "off" or null
                                        // all become false.
                                        kartenterminal_att.serviceAnnouncementActive = serviceAnnouncementResponse.active == "on" ? true : false;
                                        kartenterminal_att.serviceAnnouncementIntervall = serviceAnnouncementResponse.interval;
                                        kartenterminal_att.serviceAnnouncementIpAddress = serviceAnnouncementResponse.unicastIp;
                                        kartenterminal_att.serviceAnnouncementPort = serviceAnnouncementResponse.unicastPort;
                                        kartenterminal_att.serviceAnnouncementUnicast = serviceAnnouncementResponse.unicast == "on" ? true : false;

                                        // The display read's own timeout value from the device
                                        // lands in screentimeout; it is unrelated to this method's
                                        // timeout parameter.
                                        await cTAPIBibliothek.GetDisplaySettings(responselogin.sessionId);
                                        bres = cTAPIBibliothek.GetResponseMessage();
                                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                        CTAPIGetDisplaySettingsResponse ctapiGetDisplaySettingsResponse = JsonSerializer.Deserialize<CTAPIGetDisplaySettingsResponse>(msg.payload.ToString());
                                        if (ctapiGetDisplaySettingsResponse.error != null)
                                        {
                                            kartenterminal_att.errormessage = ctapiGetDisplaySettingsResponse.error;
                                        }
                                        else
                                        {
                                            kartenterminal_att.brightness = ctapiGetDisplaySettingsResponse.brightness;
                                            kartenterminal_att.screentimeout = ctapiGetDisplaySettingsResponse.timeout;
                                            kartenterminal_att.touchSound = ctapiGetDisplaySettingsResponse.touchSound;

                                            // The PIN entry mode is copied into Pineingabe as the
                                            // device reports it; SetScreenParameter writes the
                                            // same setting back through SetPinEntry.
                                            await cTAPIBibliothek.GetPinEntry(responselogin.sessionId);
                                            bres = cTAPIBibliothek.GetResponseMessage();
                                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                            CTAPIGetPinEntryResponse? ctapiscrumble = JsonSerializer.Deserialize<CTAPIGetPinEntryResponse>(msg.payload.ToString());
                                            if (ctapiscrumble.error != null)
                                            {
                                                kartenterminal_att.errormessage = ctapiscrumble.error;
                                            }
                                            else
                                            {
                                                kartenterminal_att.Pineingabe = ctapiscrumble.mode;

                                                // The whole pairing reply object is kept rather than
                                                // single fields, so callers see exactly the
                                                // structure the device sent.
                                                await cTAPIBibliothek.GetPairingInformation(responselogin.sessionId);
                                                bres = cTAPIBibliothek.GetResponseMessage();
                                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                CTAPIPairingInformationResponse ctapipairinginforesp = JsonSerializer.Deserialize<CTAPIPairingInformationResponse>(msg.payload.ToString());
                                                if (ctapipairinginforesp.error != null)
                                                {
                                                    kartenterminal_att.errormessage = ctapipairinginforesp.error;
                                                }
                                                else
                                                {
                                                    kartenterminal_att.pairinginfos = ctapipairinginforesp;
                                                    //Wireguard Konfiguration
                                                    float? apiversion = await cTAPIBibliothek.CurrentApiVersion();
                                                    // VPN data is read only for API version 3.2 or
                                                    // higher. A null version makes every lifted
                                                    // comparison false, which skips this block and later
                                                    // the statistics part. The float is widened to
                                                    // double here: a reported 3.2f becomes
                                                    // 3.2000000476837158, which is above the double 3.2,
                                                    // so it passes.
                                                    if (apiversion >= 3.2)
                                                    {
                                                        // Version 4 or higher uses the list-based
                                                        // configuration read. Versions from 3.2 up to below
                                                        // 4 use the single-configuration read in the else
                                                        // branch.
                                                        if (apiversion >= 4)
                                                        {
                                                            // An error from this read stops the chain: it blocks
                                                            // NTP and everything after it through the
                                                            // errormessage check further down.
                                                            await cTAPIBibliothek.GetMultiWireguardConfiguration(responselogin.sessionId);
                                                            bres = cTAPIBibliothek.GetResponseMessage();
                                                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                            CTAPIMultiWireguardConfigurationResponse? ctapimultiwireguardinfos = JsonSerializer.Deserialize<CTAPIMultiWireguardConfigurationResponse>(msg.payload.ToString());
                                                            if (ctapimultiwireguardinfos.error != null)
                                                            {
                                                                // Whatever is written to the static field here is
                                                                // replaced at the end of the method by the copy from
                                                                // errormessage, which holds the same text.
                                                                _errormessage=ctapimultiwireguardinfos.error;
                                                                kartenterminal_att.errormessage = ctapimultiwireguardinfos.error;
                                                            }
                                                            else
                                                            {
                                                                // A fresh holder for the VPN flags and the overall
                                                                // status in this branch. Its other fields stay
                                                                // unset, because the single-configuration read is
                                                                // not made for version 4 or higher.
                                                                kartenterminal_att.wireguardInfos = new CTAPIGetWireguardInformationResponse();

                                                                // VPN settings read. An error here is not recorded
                                                                // and does not stop the chain. It only skips the
                                                                // MSCHAP and status reads, while the configuration
                                                                // list is still stored.
                                                                await cTAPIBibliothek.GetVpnConfiguration(responselogin.sessionId);
                                                                bres = cTAPIBibliothek.GetResponseMessage();
                                                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                CTAPIGetVpnConfigurationResponse vpninfo = JsonSerializer.Deserialize<CTAPIGetVpnConfigurationResponse>(msg.payload.ToString());
                                                                if (vpninfo.error == null)
                                                                {
                                                                    kartenterminal_att.wireguardInfos.webinterfaceAlwaysOn = vpninfo.webinterfaceAlwaysOn;
                                                                    kartenterminal_att.wireguardInfos.sicctinterfaceLocal = vpninfo.sicctinterfaceLocal;
                                                                    // The full VPN reply is kept in vpnInfos, and the
                                                                    // two interface flags are also copied into
                                                                    // wireguardInfos.
                                                                    kartenterminal_att.vpnInfos = vpninfo;
                                                                    await cTAPIBibliothek.GetVpnMschapConfiguration(responselogin.sessionId);
                                                                    bres = cTAPIBibliothek.GetResponseMessage();
                                                                    msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                    CTAPIGetVpnMschapConfigurationResponse ctapimschap = JsonSerializer.Deserialize<CTAPIGetVpnMschapConfigurationResponse>(msg.payload.ToString());
                                                                    // An MSCHAP error is ignored: mschapInfos simply
                                                                    // stays unset, and the status read still happens.
                                                                    if (ctapimschap.error == null)
                                                                    {
                                                                        kartenterminal_att.mschapInfos = ctapimschap;
                                                                    }
                                                                    // The status request carries no session id, unlike
                                                                    // the other reads in this chain.
                                                                    await cTAPIBibliothek.GetDeviceStatus();
                                                                    bres = cTAPIBibliothek.GetResponseMessage();
                                                                    msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                    CTAPIGetDeviceStatusResponse getstate = JsonSerializer.Deserialize<CTAPIGetDeviceStatusResponse>(msg.payload.ToString());
                                                                    // Statuses are paired with configurations by list
                                                                    // position. The loop stops at the shorter list, so
                                                                    // with 3 statuses and 2 configurations only indexes
                                                                    // 0 and 1 get a status.
                                                                    if (getstate.error == null && getstate.multiWireguardStatus != null)
                                                                    {
                                                                        for (int i = 0; i < getstate.multiWireguardStatus.Count && i < ctapimultiwireguardinfos.configuration.Count; i++)
                                                                        {
                                                                            // Any entry containing "error" is rewritten:
                                                                            // "error:" is removed, the rest is trimmed and
                                                                            // passed to getWiregardError, and "Fehler: " is put
                                                                            // in front. Example: "error: 12" becomes "Fehler: "
                                                                            // followed by what getWiregardError returns for
                                                                            // "12". Other entries are copied as they are.
                                                                            if (getstate.multiWireguardStatus[i].Contains("error"))
                                                                            {
                                                                                ctapimultiwireguardinfos.configuration[i].status = "Fehler: " + cTAPIBibliothek.getWiregardError(getstate.multiWireguardStatus[i].Replace("error:", "").Trim());
                                                                            }
                                                                            else
                                                                            {
                                                                                ctapimultiwireguardinfos.configuration[i].status = getstate.multiWireguardStatus[i];
                                                                            }
                                                                        }
                                                                        // The overall status and vpnstatus are set only when
                                                                        // the status read succeeded and returned a list.
                                                                        kartenterminal_att.wireguardInfos.status = getstate.wireguardStatus;
                                                                        kartenterminal_att.vpnstatus = getstate.vpnStatus;
                                                                    }
                                                                    // Stored whether or not the status read worked.
                                                                    // Without that read the entries keep whatever status
                                                                    // the configuration read returned.
                                                                    kartenterminal_att.multiWireguardConfigs = ctapimultiwireguardinfos.configuration;
                                                                }
                                                            }
                                                        } else {
                                                            // Path for versions below 4: one configuration
                                                            // object, read in full. An error here stops the
                                                            // chain and blocks NTP and all later reads.
                                                            await cTAPIBibliothek.GetWireguardInformation(responselogin.sessionId);
                                                            bres = cTAPIBibliothek.GetResponseMessage();
                                                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                            CTAPIGetWireguardInformationResponse ctapideviceinfoswg = JsonSerializer.Deserialize<CTAPIGetWireguardInformationResponse>(msg.payload.ToString());
                                                            if (ctapideviceinfoswg.error != null)
                                                            {
                                                                kartenterminal_att.errormessage = ctapideviceinfoswg.error;
                                                            }
                                                            else
                                                            {
                                                                // The device's reply object itself is stored, so the
                                                                // information rewrite and the VPN flags below change
                                                                // that same object.
                                                                kartenterminal_att.wireguardInfos = ctapideviceinfoswg;
                                                                // The raw information field is replaced by the text
                                                                // getWiregardError returns for it, the same
                                                                // translation GetWireguardInfo applies.
                                                                kartenterminal_att.wireguardInfos.information = cTAPIBibliothek.getWiregardError(kartenterminal_att.wireguardInfos.information);
                                                                //VPN Konfiguration
                                                                await cTAPIBibliothek.GetVpnConfiguration(responselogin.sessionId);
                                                                bres = cTAPIBibliothek.GetResponseMessage();
                                                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                // VPN settings read. An error leaves vpnInfos and
                                                                // the two flags unset without stopping the chain.
                                                                CTAPIGetVpnConfigurationResponse vpninfo = JsonSerializer.Deserialize<CTAPIGetVpnConfigurationResponse>(msg.payload.ToString());
                                                                if (vpninfo.error == null)
                                                                {
                                                                    kartenterminal_att.wireguardInfos.webinterfaceAlwaysOn = vpninfo.webinterfaceAlwaysOn;
                                                                    kartenterminal_att.wireguardInfos.sicctinterfaceLocal = vpninfo.sicctinterfaceLocal;
                                                                    kartenterminal_att.vpnInfos = vpninfo;
                                                                }
                                                                // Unlike the version 4 branch, the MSCHAP read
                                                                // happens here even when the VPN read failed.
                                                                await cTAPIBibliothek.GetVpnMschapConfiguration(responselogin.sessionId);
                                                                bres = cTAPIBibliothek.GetResponseMessage();
                                                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                CTAPIGetVpnMschapConfigurationResponse ctapimschap = JsonSerializer.Deserialize<CTAPIGetVpnMschapConfigurationResponse>(msg.payload.ToString());
                                                                if (ctapimschap.error == null)
                                                                {
                                                                    kartenterminal_att.mschapInfos = ctapimschap;
                                                                }
                                                            }
                                                            }
                                                        }
                                                        // The chain continues only if nothing above failed.
                                                        // This check sits outside the version gate, so
                                                        // terminals below 3.2 or with no readable version
                                                        // still get their NTP data.
                                                        if (kartenterminal_att.errormessage == null)
                                                        {
                                                        //NTP
                                                        await cTAPIBibliothek.GetNTPConfiguration(responselogin.sessionId);
                                                        bres = cTAPIBibliothek.GetResponseMessage();
                                                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                        // An NTP error stops the chain before statistics.
                                                        CTAPIGetNtpConfigurationResponse ntpInfos = JsonSerializer.Deserialize<CTAPIGetNtpConfigurationResponse>(msg.payload.ToString());
                                                        if (ntpInfos.error != null)
                                                        {
                                                            kartenterminal_att.errormessage = ntpInfos.error;
                                                        }
                                                        else
                                                        {

                                                            kartenterminal_att.ntpActive = ntpInfos.active;
                                                            kartenterminal_att.ntpServerList = ntpInfos.serverList;
                                                            kartenterminal_att.ntpMinPollInterval = ntpInfos.minPollInterval;
                                                            kartenterminal_att.ntpMaxPollInterval = ntpInfos.maxPollInterval;

                                                            //Statistik
                                                            if (apiversion >= 4)
                                                            {
                                                                // Statistics and everything after them (self-test,
                                                                // GetSmcbStatus, ping) run only on API version 4 or
                                                                // higher. On older terminals the chain ends after
                                                                // NTP.
                                                                await cTAPIBibliothek.GetStatistics(responselogin.sessionId);
                                                                bres = cTAPIBibliothek.GetResponseMessage();
                                                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                CTAPIGetStatisticsResponse ctapiGetStatisticsResponse = JsonSerializer.Deserialize<CTAPIGetStatisticsResponse>(msg.payload.ToString());
                                                                if (ctapiGetStatisticsResponse.error != null)
                                                                {
                                                                    kartenterminal_att.errormessage = ctapiGetStatisticsResponse.error;
                                                                }
                                                                else
                                                                {
                                                                    kartenterminal_att.statistics = ctapiGetStatisticsResponse;
                                                                    // One request object drives both the trigger and
                                                                    // every status poll, asking for all four slots and
                                                                    // the battery.
                                                                    CTAPIGetSelftestStatusRequest ctapiGetSelfTestStatus = new CTAPIGetSelftestStatusRequest()
                                                                    {
                                                                        slot1 = true,
                                                                        slot2 = true,
                                                                        slot3 = true,
                                                                        slot4 = true,
                                                                        battery = true

                                                                    };
                                                                    // The trigger only starts the self-test; its results
                                                                    // are fetched by the polling below.
                                                                    await cTAPIBibliothek.TriggerSelftest(responselogin.sessionId, ctapiGetSelfTestStatus);
                                                                    bres = cTAPIBibliothek.GetResponseMessage();
                                                                    msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                    CTAPITriggerSelftestResponse ctapiScrumble = JsonSerializer.Deserialize<CTAPITriggerSelftestResponse>(msg.payload.ToString());
                                                                    if (ctapiScrumble.error != null)
                                                                    {
                                                                        kartenterminal_att.errormessage = ctapiScrumble.error;
                                                                    }
                                                                    else
                                                                    {

                                                                        // Starts non-null, but the loop always runs at least
                                                                        // once and replaces it with the first poll's reply.
                                                                        CTAPIGetSelftestStatusResponse? ctapiandlefteststatus = new CTAPIGetSelftestStatusResponse();
                                                                        bool selftestsuccess = false;
                                                                        // Polls at most 10 times and waits 100 ms after each
                                                                        // attempt that is not fully successful, the tenth
                                                                        // included. Worst case: 10 requests plus 10 × 100 ms
                                                                        // = 1000 ms of waiting. After that the last reply is
                                                                        // used even if it is not a success.
                                                                        for (int i = 0; !selftestsuccess && i < 10; i++)
                                                                        {
                                                                            await cTAPIBibliothek.GetSelftestStatus(responselogin.sessionId, ctapiGetSelfTestStatus);
                                                                            bres = cTAPIBibliothek.GetResponseMessage();
                                                                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                            ctapiandlefteststatus = JsonSerializer.Deserialize<CTAPIGetSelftestStatusResponse>(msg.payload.ToString());
                                                                            // A poll reply with an error ends polling. That
                                                                            // reply, error included, is still stored as
                                                                            // selfteststatus, while errormessage stays null and
                                                                            // the chain continues.
                                                                            if (ctapiandlefteststatus != null && ctapiandlefteststatus.error != null)
                                                                                break;
                                                                            // Success needs the exact string "success" for the
                                                                            // battery and all four slots; any other value leads
                                                                            // to another poll.
                                                                            if (ctapiandlefteststatus != null)
                                                                                selftestsuccess = ctapiandlefteststatus.battery.status == "success" &&
                                                                                    ctapiandlefteststatus.slot1.status == "success" &&
                                                                                    ctapiandlefteststatus.slot2.status == "success" &&
                                                                                    ctapiandlefteststatus.slot3.status == "success" &&
                                                                                    ctapiandlefteststatus.slot4.status == "success";
                                                                            if (!selftestsuccess)
                                                                            {
                                                                                await Task.Delay(100);
                                                                            }
                                                                        }
                                                                        // The last poll's reply is reduced by
                                                                        // PrepareSelftestResponse and stored, whether it was
                                                                        // a success or not. A null reply skips the stored
                                                                        // self-test and all reads after it.
                                                                        if (ctapiandlefteststatus != null)
                                                                        {
                                                                            kartenterminal_att.selfteststatus = PrepareSelftestResponse(ctapiandlefteststatus);

                                                                            // The GetSmcbStatus reply is not checked for an
                                                                            // error; smccarddata takes whatever the reply holds.
                                                                            await cTAPIBibliothek.GetSmcbStatus(responselogin.sessionId);
                                                                            bres = cTAPIBibliothek.GetResponseMessage();
                                                                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                            CTAPIGetSmcbStatusResponse ctapismcbresponse = JsonSerializer.Deserialize<CTAPIGetSmcbStatusResponse>(msg.payload.ToString());
                                                                            kartenterminal_att.smccarddata = ctapismcbresponse.smcbCardData;

                                                                            // Reads the ping status without a sequence number,
                                                                            // unlike GetPinStatus, which first triggers a ping
                                                                            // and then asks for that sequence.
                                                                            await cTAPIBibliothek.GetPingStatus(responselogin.sessionId);
                                                                            bres = cTAPIBibliothek.GetResponseMessage();
                                                                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                                                            CTAPIGetPingStatusResponse pingstatus = JsonSerializer.Deserialize<CTAPIGetPingStatusResponse>(msg.payload.ToString());
                                                                            if (pingstatus.error != null)
                                                                            {
                                                                                kartenterminal_att.errormessage = pingstatus.error;
                                                                            }
                                                                            else
                                                                            {
                                                                                kartenterminal_att.pingstatus = pingstatus;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                                // Reached only when the chain ran without an exception.
                                await cTAPIBibliothek.Logout(responselogin.sessionId);
                            }
                            catch (Exception ex)
                            {
                                // An exception anywhere in the chain stops it here. Fields already
                                // copied stay in the result next to the error.
                                kartenterminal_att.errormessage = ex.Message;
                            }

                        }
                        // Runs after both a login error and a finished chain. An exception from it
                        // lands in the outer catch and replaces errormessage.
                        await cTAPIBibliothek.Logout(responselogin.sessionId);
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from connecting, logging in and decoding the login reply;
                    // the partly filled object is still returned.
                    kartenterminal_att.errormessage = ex.Message;
                }
            }
            // Copies the result's error into the static field and overwrites any older message. A
            // clean run or a null IpAdresse therefore clears it.
            _errormessage=kartenterminal_att.errormessage;
            return kartenterminal_att;
        }
        /// <summary>
        /// Reads the live device status without logging in, and only for API version 4 or higher.
        /// For older or unknown versions it returns an empty response with error null. Error
        /// entries in multiWireguardStatus are rewritten into readable text. Failures go into the
        /// response's error field, never into _errormessage.
        /// </summary>
        public static async Task<CTAPIGetDeviceStatusResponse> getDeviceStatus(string ipAddress, int timeout = 5000)
        {
            // Created up front so the catch blocks always have an object to put the error into.
            CTAPIGetDeviceStatusResponse? ctapistatusresponse=new CTAPIGetDeviceStatusResponse();
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {
                await cTAPIBibliothek.CreateClient("wss://" + ipAddress + ":443", timeout, "cobra");
                //Wireguard Konfiguration
                float? apiversion = await cTAPIBibliothek.CurrentApiVersion();
                if (apiversion >= 3.2)
                {
                    if (apiversion >= 4)
                    {
                        try
                        {
                            await cTAPIBibliothek.GetDeviceStatus();
                            string bres = cTAPIBibliothek.GetResponseMessage();
                            CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            ctapistatusresponse=JsonSerializer.Deserialize<CTAPIGetDeviceStatusResponse>(msg.payload.ToString());
                            // Rewrites the status list itself, unlike getDeviceInfo, which writes
                            // into configuration entries. Example: "error: 7" becomes "Fehler: "
                            // plus what getWiregardError returns for "7". Entries without "error"
                            // stay unchanged.
                            for (int i = 0; i < ctapistatusresponse.multiWireguardStatus.Count; i++)
                            {
                                if (ctapistatusresponse.multiWireguardStatus[i].Contains("error"))
                                {
                                    ctapistatusresponse.multiWireguardStatus[i] = "Fehler: " + cTAPIBibliothek.getWiregardError(ctapistatusresponse.multiWireguardStatus[i].Replace("error:", "").Trim());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ctapistatusresponse.error = ex.Message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ctapistatusresponse.error = ex.Message;
            }
            return ctapistatusresponse;
        }
        /// <summary>
        /// Reads only device information, using explicit credentials instead of a Kartenterminal.
        /// All failures are reported in the returned object's error field, and _errormessage is
        /// never touched. A null login reply returns an empty response with error null.
        /// </summary>
        public static async Task<CTAPIDeviceInformationResponse> getDeviceInfo(string ipAddress, string user, string password, int timeout = 5000)
        {
            CTAPIDeviceInformationResponse? ctapideviceinfos = new CTAPIDeviceInformationResponse();
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + ipAddress + ":443", timeout, "cobra");

                await cTAPIBibliothek.Login(user, password);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        ctapideviceinfos.error = responselogin.error;
                    }
                    else
                    {
                        try
                        {

                            await cTAPIBibliothek.GetDeviceInformation(responselogin.sessionId);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            // Replaces the placeholder, so from here on the returned object is the
                            // device's own reply.
                            ctapideviceinfos = JsonSerializer.Deserialize<CTAPIDeviceInformationResponse>(msg.payload.ToString());
                            if (ctapideviceinfos.error == null)
                            {
                                // When no serial number is reported, it is derived from deviceName
                                // by removing "ST-1506-". Example: a name "ST-1506-ABC123" gives
                                // "ABC123". Replace removes every occurrence, and a name without
                                // that text is used unchanged as the serial number.
                                if (ctapideviceinfos.deviceSerialNumber == null)
                                {
                                    ctapideviceinfos.deviceSerialNumber = ctapideviceinfos.deviceName.Replace("ST-1506-", "");
                                }
                            }
                            await cTAPIBibliothek.Logout(responselogin.sessionId);
                        }
                        catch (Exception ex)
                        {
                            // Stores the exception text in whichever object is current, the
                            // placeholder or the device's reply.
                            ctapideviceinfos.error = ex.Message;
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                ctapideviceinfos.error = ex.Message;
            }
            return ctapideviceinfos;
        }

        /// <summary>
        /// Sends a reboot request after login. Returns true once the request call returned without
        /// an exception; the device's reply is not read and no logout follows. On a login error or
        /// an exception it returns false and sets _errormessage. CreateClient is called here
        /// without a timeout argument.
        /// </summary>
        public static async Task<bool> SetRebootKT(Kartenterminal kartenterminal)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {

                        // No reply is read after this request, so true only means the call
                        // returned without an exception.
                        await cTAPIBibliothek.Reboot(responselogin.sessionId);
                        resp = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            return resp;
        }
        /// <summary>
        /// Same flow as SetRebootKT, but for a factory reset, and the current password is passed to
        /// FactoryReset as well. Success means the call returned without an exception; the reply is
        /// not read and no logout follows.
        /// </summary>
        public static async Task<bool> SetFactoryResetKT(Kartenterminal kartenterminal)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {

                        await cTAPIBibliothek.FactoryReset(responselogin.sessionId, kartenterminal.Passwort);
                        resp = true;
                    }

                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            return resp;
        }

        /// <summary>
        /// Breaks an idle-screen text into lines with "&lt;br /&gt;" once it is longer than 21
        /// characters. tstr counts the letters of the current line without spaces, so a line can
        /// show more than 21 characters. Example: "Bitte Karte stecken und warten bis fertig" gives
        /// "Bitte Karte stecken und&lt;br /&gt;warten bis fertig". The first line is 23 characters
        /// long because its letters only add up to 20.
        /// </summary>
        private static string setIdleCr(string idle)
        {
            string br = "<br />";
            string tmpidle = idle;
            int maxlen = 21;
            // Text of 21 characters or less, the empty string included, is returned unchanged.
            if (idle.Length > maxlen)
            {

                // Splits on single spaces, so two spaces in a row yield an empty word.
                string[] wordlst = idle.Split(" ");
                if (wordlst.Length > 1)
                {
                    tmpidle = "";
                    string tstr = "";
                    foreach (string wrd in wordlst)
                    {
                        // An empty word from a double space counts as one character toward the
                        // line length.
                        tstr += wrd == "" ? " " : wrd;
                        // A word that pushes the count over 21 starts a new line. tstr is then
                        // reset to empty rather than to that word, so the word's own letters do
                        // not count toward its new line. In the example, counting restarts at
                        // "bis".
                        if (tstr.Length > maxlen)
                        {
                            tmpidle += br + wrd;
                            tstr = "";
                        }
                        else
                        {
                            // A word that stays on the current line gets a space before it, except
                            // for the very first word. A word that starts a new line follows the
                            // break directly.
                            if (tmpidle.Length > 0)
                            {
                                tmpidle += " ";
                            }
                            tmpidle += wrd;
                        }
                    }
                }
                else
                {
                    // A single word longer than 21 characters is cut once after 21 characters, and
                    // the rest is not wrapped further. Example: a 30-character word gives 21
                    // characters, "<br />", then the remaining 9.
                    tmpidle = wordlst[0].Substring(0, maxlen) + br + wordlst[0].Substring(maxlen);
                }
            }
            return tmpidle;
        }
        /// <summary>
        /// Returns the idle-screen text and the peer IP from device information. With purText the
        /// text is returned exactly as the device sent it; otherwise setIdleCr wraps it. Both
        /// values stay null after any failure, and the reason is in _errormessage.
        /// </summary>
        public static async Task<(string?, string?)> GetIdleScreen(Kartenterminal kartenterminal, bool purText = false)
        {
            string? idle = null;
            string? peerIp = null;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");


                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {

                        await cTAPIBibliothek.GetDeviceInformation(responselogin.sessionId);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        var usab = JsonSerializer.Deserialize<CTAPIDeviceInformationResponse>(msg.payload.ToString());
                        if (usab.error != null)
                        {
                            _errormessage = usab.error;
                        }
                        else
                        {
                            if (purText)
                            {
                                idle = usab.idleScreenMessage;
                            }
                            else
                            {
                                idle = setIdleCr(usab.idleScreenMessage);
                            }
                            peerIp = usab.sicctPeerIp;
                        }
                    }
                    // Logs out after a login error, a device-info error and success alike.
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return (idle,peerIp);
        }

        /// <summary>
        /// Writes the device name together with the idle text, then kiosk mode, then environment,
        /// each only if the previous write succeeded. Returns true only when all three succeed.
        /// Writes already accepted stay on the device when a later one fails; nothing is undone.
        /// </summary>
        public static async Task<bool> SetConfig(Kartenterminal kartenterminal, string newdeviceName, string idleScreenMessage, bool kioskMode, string environment)
        {
            bool success = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");


                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {

                        // HtmlDecode turns entities in the idle text back into characters, so
                        // "&amp;" becomes "&". Text without entities is sent unchanged.
                        await cTAPIBibliothek.SetDeviceName(responselogin.sessionId, newdeviceName, System.Web.HttpUtility.HtmlDecode(idleScreenMessage));
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPIDeviceNameResponse? deviceNameResponse = JsonSerializer.Deserialize<CTAPIDeviceNameResponse>(msg.payload.ToString());
                        if (deviceNameResponse.error != null)
                        {
                            _errormessage = deviceNameResponse.error;
                        }
                        else
                        {
                            await cTAPIBibliothek.SetKioskMode(responselogin.sessionId, kioskMode);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            CTAPISetKioskModeResponse? kioksmodeResponse = JsonSerializer.Deserialize<CTAPISetKioskModeResponse>(msg.payload.ToString());
                            if (kioksmodeResponse.error != null)
                            {
                                _errormessage = kioksmodeResponse.error;
                            }
                            else
                            {
                                // The environment reply is read as
                                // CTAPIGetSicctEnvironmentResponse, and only its error field is
                                // checked.
                                await cTAPIBibliothek.SetEnvironment(responselogin.sessionId, environment);
                                bres = cTAPIBibliothek.GetResponseMessage();
                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                CTAPIGetSicctEnvironmentResponse? environmentResponse = JsonSerializer.Deserialize<CTAPIGetSicctEnvironmentResponse>(msg.payload.ToString());
                                if (environmentResponse.error != null)
                                {
                                    _errormessage = environmentResponse.error;
                                }
                                else
                                {
                                    success = true;
                                }
                            }
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return success;
        }

        /// <summary>
        /// Passes url to InitiateFwUpdate after login. A null or empty url returns false at once,
        /// without connecting and without setting _errormessage.
        /// </summary>
        public static async Task<bool> InitiateUpdate(Kartenterminal kartenterminal, string url)
        {
            bool resp = false;
            if (url != null && url.Length > 0)
            {
                CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
                try
                {

                    await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");


                    await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                    var bres = cTAPIBibliothek.GetResponseMessage();
                    if (bres != null)
                    {
                        CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                        if (responselogin.error != null)
                        {
                            _errormessage = responselogin.error;
                        }
                        else
                        {
                            // True means the reply carried no error; GetUpdateStatus reads the
                            // state afterwards on a separate connection.
                            await cTAPIBibliothek.InitiateFwUpdate(responselogin.sessionId, url);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            CTAPIInitiateFwUpdateResponse fwwdidateresponse = JsonSerializer.Deserialize<CTAPIInitiateFwUpdateResponse>(msg.payload.ToString());
                            if (fwwdidateresponse.error != null)
                            {
                                _errormessage = fwwdidateresponse.error;
                            }
                            else
                            {
                                resp = true;
                            }
                        }
                        await cTAPIBibliothek.Logout(responselogin.sessionId);
                    }
                }
                catch (Exception ex)
                {
                    _errormessage = ex.Message;
                }
            }
            return resp;
        }

        /// <summary>
        /// Uploads a firmware file held in memory. MemoryStream.ToArray copies the whole buffer
        /// regardless of the stream's Position, so the caller need not rewind it. The reply is read
        /// with the same response type as in InitiateUpdate.
        /// </summary>
        public static async Task<bool> ImportUpdateFile(Kartenterminal kartenterminal, MemoryStream updateFile)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");


                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        await cTAPIBibliothek.uploadFwUpdate(responselogin.sessionId, updateFile.ToArray());
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPIInitiateFwUpdateResponse fwwdidateresponse = JsonSerializer.Deserialize<CTAPIInitiateFwUpdateResponse>(msg.payload.ToString());
                        if (fwwdidateresponse.error != null)
                        {
                            _errormessage = fwwdidateresponse.error;
                        }
                        else
                        {
                            resp = true;
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return resp;
        }
        /// <summary>
        /// Returns the firmware update state string as the device reports it. After any failure it
        /// returns null, with the reason in _errormessage.
        /// </summary>
        public static async Task<string?> GetUpdateStatus(Kartenterminal kartenterminal)
        {
            string? status = null;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {

                        await cTAPIBibliothek.GetFwUpdateState(responselogin.sessionId);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPIGetFwUpdateStateResponse fwwdateresponse = JsonSerializer.Deserialize<CTAPIGetFwUpdateStateResponse>(msg.payload.ToString());
                        if (fwwdateresponse.error != null)
                        {
                            _errormessage = fwwdateresponse.error;
                        }
                        else
                        {
                            status = fwwdateresponse.state;
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return status;
        }

        /// <summary>
        /// Writes the network settings, then sets the active interface, and returns true only if
        /// neither reply carries an error. The arguments reach SetNetworkConfiguration in a
        /// different order than this method's parameters: activeInterface, null, networkMode,
        /// newipAddress, ipNetmask, dns1, dns2, gateway. Connection and login use the current
        /// IpAdresse, so the new address appears only inside the request.
        /// </summary>
        public static async Task<bool> SetNetworkConfig(Kartenterminal kartenterminal, string? activeInterface, string? newipAddress, string? networkMode, string? ipNetmask, string? dns1, string? dns2, string? gateway)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        await cTAPIBibliothek.SetNetworkConfiguration(responselogin.sessionId, activeInterface, null, networkMode, newipAddress, ipNetmask, dns1, dns2, gateway);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPINetworkConfigurationResponse? networkinfo = JsonSerializer.Deserialize<CTAPINetworkConfigurationResponse>(msg.payload.ToString());
                        if (networkinfo.error != null)
                        {
                            _errormessage = networkinfo.error;
                        }
                        else
                        {
                            // Runs only after the network write succeeded, on the session opened
                            // to the current address.
                            await cTAPIBibliothek.SetActiveInterface(responselogin.sessionId, activeInterface);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            CTAPIActiveInterfaceResponse? netzinfo = JsonSerializer.Deserialize<CTAPIActiveInterfaceResponse>(msg.payload.ToString());
                            // A null reply, or one without an error, counts as success here.
                            if (netzinfo != null && netzinfo.error != null)
                            {
                                _errormessage = netzinfo.error;
                            }
                            else
                            {
                                resp = true;
                            }
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return resp;
        }

        /// <summary>
        /// Writes the service announcement settings and, when a value is given, the terminal
        /// sign-off timeout. Returns true when the announcement write succeeded and the sign-off
        /// step either succeeded or was skipped.
        /// </summary>
        public static async Task<bool> SetAnnouncementAndSignoff(Kartenterminal kartenterminal, bool aktiv, int interval, bool unicast, int unicastport, string unicastip, int? terminalSignOffTimeout)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        // Both switches are sent as the strings "on" or "off"; interval, port and
                        // IP go through unchanged.
                        await cTAPIBibliothek.SetServiceAnnouncement(responselogin.sessionId, aktiv ? "on" : "off", interval, unicast ? "on" : "off", unicastport, unicastip);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPIServiceAnnouncementResponse serviceannouncementresp = JsonSerializer.Deserialize<CTAPIServiceAnnouncementResponse>(msg.payload.ToString());
                        if (serviceannouncementresp.error != null)
                        {
                            _errormessage = serviceannouncementresp.error;
                        }
                        else
                        {
                            // The sign-off timeout is sent only for values of 120 or more. Null or
                            // smaller values skip it and still count as success. Example: 60 is
                            // skipped, while 300 is sent as 300.
                            if (terminalSignOffTimeout>=120)
                            {
                                await cTAPIBibliothek.SetTerminalSignOff(responselogin.sessionId, (int)terminalSignOffTimeout);
                                bres = cTAPIBibliothek.GetResponseMessage();
                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                CTAPISetTerminSignOffResponse setterminsignoffresponse = JsonSerializer.Deserialize<CTAPISetTerminSignOffResponse>(msg.payload.ToString());
                                if (setterminsignoffresponse.error != null)
                                {
                                    _errormessage = setterminsignoffresponse.error;
                                }
                                else
                                {
                                    resp = true;
                                }
                            }
                            else
                            {
                                resp = true;
                            }
                        }
                        // This logout sits inside the branch for a successful login, so a login
                        // error ends without a logout call.
                        await cTAPIBibliothek.Logout(responselogin.sessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return resp;
        }

        /// <summary>
        /// Sets the remote PIN and, on API version 4 or higher, the remote pairing mode. The
        /// version is read on the fresh connection before login. On older or unknown versions the
        /// pairing flag is not sent, and success depends on the PIN write alone.
        /// </summary>
        public static async Task<bool> SetRemote(Kartenterminal kartenterminal, string remotepin, bool remotaPairing)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {
                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                float? apiversion = await cTAPIBibliothek.CurrentApiVersion();
                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        // A PIN error ends the method before the pairing mode is touched.
                        await cTAPIBibliothek.SetRemotePIN(responselogin.sessionId, remotepin);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPISetRemotePinResponse setremotepinresp = JsonSerializer.Deserialize<CTAPISetRemotePinResponse>(msg.payload.ToString());
                        if (setremotepinresp.error != null)
                        {
                            _errormessage = setremotepinresp.error;
                        }
                        else
                        {
                            if (apiversion >= 4)
                            {
                                await cTAPIBibliothek.SetRemotePairingMode(responselogin.sessionId, remotaPairing);
                                bres = cTAPIBibliothek.GetResponseMessage();
                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                // The pairing-mode reply is read with the PIN response type, and
                                // only its error field is checked.
                                setremotepinresp = JsonSerializer.Deserialize<CTAPISetRemotePinResponse>(msg.payload.ToString());
                                if (setremotepinresp.error != null)
                                {
                                    _errormessage = setremotepinresp.error;
                                }
                                else
                                {
                                    resp = true;
                                }
                            }
                            else
                            {
                                resp = true;
                            }
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return resp;
        }

        /// <summary>
        /// Writes the display settings, then the PIN entry mode, and returns true only if neither
        /// reply carries an error. Both replies are read as CTAPIDisplaySettingsResponse.
        /// Helligkeit, Timeout and Sound reach SetDisplaySettings unchanged, apart from the Timeout
        /// adjustment below.
        /// </summary>
        public static async Task<bool> SetScreenParameter(Kartenterminal kartenterminal, int Helligkeit, int Timeout, string Sound, string Pineingabe)
        {
            bool resp = false;
            // A Timeout of exactly 3600 is sent as 3599; every other value, larger ones included,
            // passes unchanged.
            if (Timeout == 3600) Timeout = 3599;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        await cTAPIBibliothek.SetDisplaySettings(responselogin.sessionId, Helligkeit, Timeout, Sound);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPIDisplaySettingsResponse displaysetingsresp = JsonSerializer.Deserialize<CTAPIDisplaySettingsResponse>(msg.payload.ToString());
                        if (displaysetingsresp.error != null)
                        {
                            _errormessage = displaysetingsresp.error;
                        }
                        else
                        {
                            // Runs only after the display write succeeded. A failure here leaves
                            // the new display settings in place.
                            await cTAPIBibliothek.SetPinEntry(responselogin.sessionId, Pineingabe);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            displaysetingsresp = JsonSerializer.Deserialize<CTAPIDisplaySettingsResponse>(msg.payload.ToString());
                            if (displaysetingsresp.error != null)
                            {
                                _errormessage = displaysetingsresp.error;
                            }
                            else
                            {
                                resp = true;
                            }
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return resp;
        }

        /// <summary>
        /// Deletes one pairing key and returns the pairing information read afterwards. If the
        /// delete fails, the delete reply with its error is returned. Null means connecting or
        /// login failed. The follow-up read is not checked for an error.
        /// </summary>
        public static async Task<CTAPIPairingInformationResponse?> DeletePairingKey(Kartenterminal kartenterminal, int blockId, int keyId)
        {
            CTAPIPairingInformationResponse? ctapideviceinfos = null;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {

                        await cTAPIBibliothek.DeletePairingKey(responselogin.sessionId,blockId,keyId);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        // On success this is overwritten by the refresh below, so the caller gets
                        // the pairing list after deletion rather than the delete reply.
                        ctapideviceinfos = JsonSerializer.Deserialize<CTAPIPairingInformationResponse>(msg.payload.ToString());
                        if (ctapideviceinfos.error != null)
                        {
                            _errormessage = ctapideviceinfos.error;
                        } else
                        {
                            await cTAPIBibliothek.GetPairingInformation(responselogin.sessionId);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            ctapideviceinfos = JsonSerializer.Deserialize<CTAPIPairingInformationResponse>(msg.payload.ToString());
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return ctapideviceinfos;
        }

        /// <summary>
        /// Deletes one pairing block, or all three when blockId is 0, and returns the refreshed
        /// pairing information. On a delete error the failing reply is returned and _errormessage
        /// is set. Null means connecting or login failed.
        /// </summary>
        public static async Task<CTAPIPairingInformationResponse?> DeletePairingBlock(Kartenterminal kartenterminal, int blockId)
        {
            CTAPIPairingInformationResponse? ctapideviceinfos = null;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {

                        if (blockId == 0)
                        {
                            //Alle löschen
                            ctapideviceinfos = new CTAPIPairingInformationResponse();
                            // Blocks 1, 2 and 3 are deleted in turn. The first error stops the
                            // loop, so later blocks stay untouched, and blocks deleted before the
                            // error are not restored.
                            for (var block=1; block <= 3; block++)
                            {
                                await cTAPIBibliothek.DeletePairingBlock(responselogin.sessionId, block);
                                bres = cTAPIBibliothek.GetResponseMessage();
                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                // Each iteration overwrites the result, so after the loop it holds
                                // the reply for the last block deleted or for the one that failed.
                                ctapideviceinfos = JsonSerializer.Deserialize<CTAPIPairingInformationResponse>(msg.payload.ToString());
                                if (ctapideviceinfos.error != null)
                                {
                                    _errormessage = ctapideviceinfos.error;
                                    break;
                                }
                            }
                            // The refresh happens only when the last delete reply carried no
                            // error.
                            if (ctapideviceinfos.error == null)
                            {
                                await cTAPIBibliothek.GetPairingInformation(responselogin.sessionId);
                                bres = cTAPIBibliothek.GetResponseMessage();
                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                ctapideviceinfos = JsonSerializer.Deserialize<CTAPIPairingInformationResponse>(msg.payload.ToString());
                            }
                        } else
                        {
                            // Any blockId other than 0 is passed on unchecked, including negative
                            // values or values above 3.
                            await cTAPIBibliothek.DeletePairingBlock(responselogin.sessionId, blockId);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            ctapideviceinfos = JsonSerializer.Deserialize<CTAPIPairingInformationResponse>(msg.payload.ToString());
                            if (ctapideviceinfos.error != null)
                            {
                                _errormessage = ctapideviceinfos.error;
                            } else
                            {
                                await cTAPIBibliothek.GetPairingInformation(responselogin.sessionId);
                                bres = cTAPIBibliothek.GetResponseMessage();
                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                ctapideviceinfos = JsonSerializer.Deserialize<CTAPIPairingInformationResponse>(msg.payload.ToString());
                            }
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return ctapideviceinfos;
        }
        /// <summary>
        /// Deletes pairing blocks 1 to 3 using explicit credentials, like DeletePairingBlock with
        /// blockId 0 but without the refresh read. Nothing is returned, so failures are visible
        /// only through _errormessage.
        /// </summary>
        public static async Task DeletePairing(string ipAdresse, string benutzer, string passwort)
        {
            CTAPIPairingInformationResponse? ctapideviceinfos = null;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + ipAdresse + ":443");

                await cTAPIBibliothek.Login(benutzer, passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {

                        //Alle löschen
                        ctapideviceinfos = new CTAPIPairingInformationResponse();
                        for (var block = 1; block <= 3; block++)
                        {
                            await cTAPIBibliothek.DeletePairingBlock(responselogin.sessionId, block);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            ctapideviceinfos = JsonSerializer.Deserialize<CTAPIPairingInformationResponse>(msg.payload.ToString());
                            if (ctapideviceinfos.error != null)
                            {
                                _errormessage = ctapideviceinfos.error;
                                break;
                            }
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
        }


        /// <summary>
        /// Changes the login password of the stored user. An empty or null new password sets a
        /// German prompt in _errormessage and returns false without connecting. The Kartenterminal
        /// record is not updated, so after success it still holds the old password.
        /// </summary>
        public static async Task<bool> SetPassword(Kartenterminal kartenterminal, string newpassword)
        {
            bool resp = false;
            if (newpassword != null && newpassword.Length > 0)
            {
                CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
                try
                {

                    await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                    // The current password is used twice: for the login and as the old credential
                    // in SetLoginCredentials.
                    string oldpassword = kartenterminal.Passwort;
                    await cTAPIBibliothek.Login(kartenterminal.Benutzer, oldpassword);
                    var bres = cTAPIBibliothek.GetResponseMessage();
                    if (bres != null)
                    {
                        CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                        if (responselogin.error != null)
                        {
                            _errormessage = responselogin.error;
                        }
                        else
                        {

                            // The arguments are the current user and old password, the fixed value
                            // "remotemgmt", and then the same user with the new password.
                            await cTAPIBibliothek.SetLoginCredentials(responselogin.sessionId, kartenterminal.Benutzer, oldpassword, "remotemgmt", kartenterminal.Benutzer, newpassword);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            CTAPISetLoginCredentialsResponse setlogincredentialsresp = JsonSerializer.Deserialize<CTAPISetLoginCredentialsResponse>(msg.payload.ToString());
                            if (setlogincredentialsresp.error != null)
                            {
                                // += appends the device error to any message not yet read. C#
                                // treats a null left side as empty, so after getErrorMessage has
                                // cleared the field the result is just this error.
                                _errormessage += setlogincredentialsresp.error;
                            }
                            else
                            {
                                resp = true;
                            }
                        }
                        await cTAPIBibliothek.Logout(responselogin.sessionId);
                    }
                }
                catch (Exception ex)
                {
                    _errormessage = ex.Message;
                }
            }
            else
            {
                _errormessage = "Bitte geben Sie das Admin-Passwort ein.";
            }
            return resp;
        }
        /// <summary>
        /// Writes the NTP settings. A null serverList is sent as an empty string, while ntpActive
        /// and both poll intervals go through unchanged. Device errors are appended to
        /// _errormessage rather than replacing it.
        /// </summary>
        public static async Task<bool> SetNTPConfiguration(Kartenterminal kartenterminal, string ntpActive, string serverList, int minPollInterval, int maxPollInterval)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {

                        await cTAPIBibliothek.SetNTPConfiguration(responselogin.sessionId, ntpActive, serverList == null ? "" : serverList, minPollInterval, maxPollInterval);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPISetNtpConfigurationResponse ntpInfos = JsonSerializer.Deserialize<CTAPISetNtpConfigurationResponse>(msg.payload.ToString());
                        if (ntpInfos.error != null)
                        {
                            _errormessage += ntpInfos.error;
                        }
                        else
                        {
                            resp = true;
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return resp;
        }

        /// <summary>
        /// Reads the NTP settings for API version 3.2 or higher. Below that, or with no readable
        /// version, it returns null without logging in and without setting _errormessage. A reply
        /// with an error is returned as well, and its error is also copied to _errormessage.
        /// </summary>
        public static async Task<CTAPIGetNtpConfigurationResponse?> GetNTPConfiguration(Kartenterminal kartenterminal)
        {
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            CTAPIGetNtpConfigurationResponse? ctapideviceinfos = null;
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                float? apiversion = await cTAPIBibliothek.CurrentApiVersion();
                if (apiversion >= 3.2)
                {
                    await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                    var bres = cTAPIBibliothek.GetResponseMessage();
                    if (bres != null)
                    {
                        CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                        if (responselogin.error != null)
                        {
                            _errormessage = responselogin.error;
                        }
                        else
                        {

                            await cTAPIBibliothek.GetNTPConfiguration(responselogin.sessionId);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            ctapideviceinfos = JsonSerializer.Deserialize<CTAPIGetNtpConfigurationResponse>(msg.payload.ToString());
                            if (ctapideviceinfos.error != null)
                            {
                                _errormessage = ctapideviceinfos.error;
                            }
                        }
                        await cTAPIBibliothek.Logout(responselogin.sessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return ctapideviceinfos;
        }

        /// <summary>
        /// Reads the single configuration for API version 3.2 or higher and replaces its
        /// information field with getWiregardError's text. Older or unknown versions return null
        /// without an error. This method makes the single-configuration read on version 4 devices
        /// too, unlike getDeviceInfo.
        /// </summary>
        public static async Task<CTAPIGetWireguardInformationResponse?> GetWireguardInfo(Kartenterminal kartenterminal)
        {
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            CTAPIGetWireguardInformationResponse? ctapideviceinfos = null;
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");

                //Wireguard Konfiguration
                float? apiversion = await cTAPIBibliothek.CurrentApiVersion();
                if (apiversion >= 3.2)
                {
                    await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                    var bres = cTAPIBibliothek.GetResponseMessage();
                    if (bres != null)
                    {
                        CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                        if (responselogin.error != null)
                        {
                            _errormessage = responselogin.error;
                        }
                        else
                        {

                            await cTAPIBibliothek.GetWireguardInformation(responselogin.sessionId);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            ctapideviceinfos = JsonSerializer.Deserialize<CTAPIGetWireguardInformationResponse>(msg.payload.ToString());
                            if (ctapideviceinfos.error != null)
                            {
                                _errormessage = ctapideviceinfos.error;
                            }
                            else
                            {
                                ctapideviceinfos.information = cTAPIBibliothek.getWiregardError(ctapideviceinfos.information);
                            }
                        }
                        await cTAPIBibliothek.Logout(responselogin.sessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return ctapideviceinfos;
        }

        /// <summary>
        /// Same read as the overload above, but with an explicit address and credentials instead of
        /// a Kartenterminal.
        /// </summary>
        public static async Task<CTAPIGetWireguardInformationResponse?> GetWireguardInfo(string IpAdresse, string Benutzer, string Passwort)
        {
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            CTAPIGetWireguardInformationResponse? ctapideviceinfos = null;
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + IpAdresse + ":443");

                //Wireguard Konfiguration
                float? apiversion = await cTAPIBibliothek.CurrentApiVersion();
                if (apiversion >= 3.2)
                {
                    await cTAPIBibliothek.Login(Benutzer, Passwort);
                    var bres = cTAPIBibliothek.GetResponseMessage();
                    if (bres != null)
                    {
                        CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                        if (responselogin.error != null)
                        {
                            _errormessage = responselogin.error;
                        }
                        else
                        {

                            await cTAPIBibliothek.GetWireguardInformation(responselogin.sessionId);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            ctapideviceinfos = JsonSerializer.Deserialize<CTAPIGetWireguardInformationResponse>(msg.payload.ToString());
                            if (ctapideviceinfos.error != null)
                            {
                                _errormessage = ctapideviceinfos.error;
                            }
                            else
                            {
                                ctapideviceinfos.information = cTAPIBibliothek.getWiregardError(ctapideviceinfos.information);
                            }

                        }
                        await cTAPIBibliothek.Logout(responselogin.sessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return ctapideviceinfos;
        }
        /// <summary>
        /// Writes the keys first, then the VPN switch and peer settings. The key step runs only if
        /// at least one key is given; with both null it is skipped and counted as success. The VPN
        /// step runs only after the key step succeeded. CreateClient gets 10000 here, as in the
        /// other VPN methods below.
        /// </summary>
        public static async Task<bool> SetWireGuardConfiguration(Kartenterminal kartenterminal, bool wireguardStatus,
          string? wireguardPeerAddress, string? wireguardPeerPublicKey, string? wireguardAllowedIps,
          string? wireguardClientIp, string? wireguardDnsIps, int wireguardPersistentKeepaliveInterval,
          int wireguardMtuSize, string? wireguardPresharedKey, string? wireguardClientPrivateKey)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {
                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443",10000);
                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        if (wireguardPresharedKey != null || wireguardClientPrivateKey != null)
                        {
                            await cTAPIBibliothek.SetWireguardConfiguration(responselogin.sessionId, wireguardPresharedKey, wireguardClientPrivateKey);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            CTAPISetWireguardConfiguratioResponse setwggesresp = JsonSerializer.Deserialize<CTAPISetWireguardConfiguratioResponse>(msg.payload.ToString());
                            // A null reply counts as success here.
                            if (setwggesresp != null && setwggesresp.error != null)
                            {
                                _errormessage = setwggesresp.error;
                            }
                            else
                            {
                                resp = true;
                            }
                        }
                        else
                        {
                            resp = true;
                        }
                        if (resp)
                        {


                            // Fields not set below keep the request object's defaults.
                            CTAPISetVpnConfigurationRequest vpnconfig = new CTAPISetVpnConfigurationRequest();

                            // With a peer address the full peer settings are sent and
                            // webinterfaceAlwaysOn is forced to true. The keepalive interval and
                            // MTU size are sent even when they are zero.
                            if (wireguardPeerAddress != null)
                            {
                                vpnconfig.useVpn = wireguardStatus ? "wireguard" : "off";
                                vpnconfig.wireguardPeerAddress = wireguardPeerAddress;
                                vpnconfig.wireguardPeerPublicKey = wireguardPeerPublicKey;
                                vpnconfig.wireguardPersistentKeepaliveInterval = wireguardPersistentKeepaliveInterval;
                                vpnconfig.wireguardAllowedIps = wireguardAllowedIps;
                                vpnconfig.wireguardClientIp = wireguardClientIp;
                                vpnconfig.wireguardDnsIps = wireguardDnsIps;
                                vpnconfig.wireguardMtuSize = wireguardMtuSize;

                                vpnconfig.webinterfaceAlwaysOn = true;
                            }
                            else
                            {
                                // Without a peer address only the switch is sent: wireguardStatus
                                // false sends useVpn "off", and true sends "wireguard".
                                vpnconfig.useVpn = wireguardStatus ? "wireguard" : "off";
                            }
                            await cTAPIBibliothek.SetVpnConfiguration(responselogin.sessionId, vpnconfig);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            CTAPISetWireguardConfiguratioResponse setwggesresp = JsonSerializer.Deserialize<CTAPISetWireguardConfiguratioResponse>(msg.payload.ToString());
                            // An error here turns an earlier success back into false. Keys written
                            // in the first step stay on the device.
                            if (setwggesresp.error != null)
                            {
                                _errormessage = setwggesresp.error;
                                resp = false;
                            }
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
                resp = false;
            }
            return resp;
        }
        /// <summary>
        /// Sends a request the caller built, unchanged, and returns true if the reply carries no
        /// error. The reply is decoded as CTAPISetWireguardConfiguratioResponse, the same type
        /// SetWireGuardConfiguration uses.
        /// </summary>
        public static async Task<bool> SetVpnConfiguration(Kartenterminal kartenterminal, CTAPISetVpnConfigurationRequest setVpnConfiguration)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {
                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443",10000);
                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        await cTAPIBibliothek.SetVpnConfiguration(responselogin.sessionId, setVpnConfiguration);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPISetWireguardConfiguratioResponse setwggesresp = JsonSerializer.Deserialize<CTAPISetWireguardConfiguratioResponse>(msg.payload.ToString());
                        if (setwggesresp.error != null)
                        {
                            _errormessage = setwggesresp.error;
                        }
                        else
                        {
                            resp = true;
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
                resp = false;
            }
            return resp;
        }

        /// <summary>
        /// Reads the VPN settings. The reply is returned even when it carries an error, which is
        /// also copied to _errormessage. Null means connecting, login or decoding failed.
        /// </summary>
        public static async Task<CTAPIGetVpnConfigurationResponse?> GetVpnConfiguration(Kartenterminal kartenterminal)
        {
            CTAPIGetVpnConfigurationResponse? ctapiresp = null;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {
                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443",10000);
                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        await cTAPIBibliothek.GetVpnConfiguration(responselogin.sessionId);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        ctapiresp = JsonSerializer.Deserialize<CTAPIGetVpnConfigurationResponse>(msg.payload.ToString());
                        if (ctapiresp.error != null)
                        {
                            _errormessage = ctapiresp.error;
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return ctapiresp;
        }

        /// <summary>
        /// Sends the whole configuration list in one request, as given. A null reply counts as
        /// success.
        /// </summary>
        public static async Task<bool> SetMultiWireguardConfiguration(Kartenterminal kartenterminal, List<CTAPIMultiWireguardConfiguration> configuration)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {
                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443",10000);
                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        await cTAPIBibliothek.SetMultiWireguardConfiguration(responselogin.sessionId, configuration);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPISetWireguardConfiguratioResponse setwggesresp = JsonSerializer.Deserialize<CTAPISetWireguardConfiguratioResponse>(msg.payload.ToString());
                        if (setwggesresp != null && setwggesresp.error != null)
                        {
                            _errormessage = setwggesresp.error;
                        }
                        else
                        {
                            resp = true;
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
                resp = false;
            }
            return resp;
        }
        /// <summary>
        /// Writes MSCHAP settings from a request the caller built and returns true if the reply
        /// carries no error.
        /// </summary>
        public static async Task<bool> SetMschapConfiguration(Kartenterminal kartenterminal, CTAPISetVpnMschapConfigurationRequest setMschapConfiguration)
        {
            bool resp = false;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {
                await cTAPIBibliothek.CreateClient("wss://" + kartenterminal.IpAdresse + ":443",10000);
                await cTAPIBibliothek.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var bres = cTAPIBibliothek.GetResponseMessage();
                if (bres != null)
                {
                    CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                    CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                    if (responselogin.error != null)
                    {
                        _errormessage = responselogin.error;
                    }
                    else
                    {
                        await cTAPIBibliothek.SetVpnMschapConfiguration(responselogin.sessionId,setMschapConfiguration);
                        bres = cTAPIBibliothek.GetResponseMessage();
                        msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPISetVpnMschapConfigurationResponse resmscapinf = JsonSerializer.Deserialize<CTAPISetVpnMschapConfigurationResponse>(msg.payload.ToString());
                        if (resmscapinf.error != null)
                        {
                            _errormessage = resmscapinf.error;
                        }
                        else
                        {
                            resp = true;
                        }
                    }
                    await cTAPIBibliothek.Logout(responselogin.sessionId);
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
                resp = false;
            }
            return resp;
        }
        /// <summary>
        /// Triggers a ping from the terminal and reads its result, on API version 4 or higher only;
        /// otherwise it returns null without logging in. lastip goes to TriggerPing as given, even
        /// when null. The result is the pingResult of a single status read made after a fixed wait.
        /// </summary>
        public static async Task<string?> GetPinStatus(string IpAdresse, string Benutzer, string Passwort, string? lastip)
        {
            string pingResult = null;
            CherryCTAPIBibliothek cTAPIBibliothek = new CherryCTAPIBibliothek();
            try
            {

                await cTAPIBibliothek.CreateClient("wss://" + IpAdresse + ":443");
                float? apiversion = await cTAPIBibliothek.CurrentApiVersion();
                if (apiversion >= 4)
                {
                    await cTAPIBibliothek.Login(Benutzer, Passwort);
                    var bres = cTAPIBibliothek.GetResponseMessage();
                    if (bres != null)
                    {
                        CTAPIMessage msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                        CTAPILoginResponse? responselogin = JsonSerializer.Deserialize<CTAPILoginResponse>(msg.payload.ToString());
                        if (responselogin.error != null)
                        {
                            _errormessage = responselogin.error;
                        }
                        else
                        {
                            await cTAPIBibliothek.TriggerPing(responselogin.sessionId, lastip);
                            bres = cTAPIBibliothek.GetResponseMessage();
                            msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                            CTAPITriggerPingResponse? triggerPing = JsonSerializer.Deserialize<CTAPITriggerPingResponse>(msg.payload.ToString());
                            // A null trigger reply skips the status read and leaves both the
                            // result and _errormessage untouched.
                            if (triggerPing != null && triggerPing.error != null)
                            {
                                _errormessage = triggerPing.error;
                            }
                            else if (triggerPing != null)
                            {
                                // A fixed wait of 1000 ms with no retry: a ping that takes longer
                                // reports whatever state the device holds at that moment.
                                await Task.Delay(1000);
                                // The sequence number from the trigger reply ties this status
                                // request to the ping just started.
                                await cTAPIBibliothek.GetPingStatus(responselogin.sessionId, triggerPing.sequenceNumber);
                                bres = cTAPIBibliothek.GetResponseMessage();
                                msg = JsonSerializer.Deserialize<CTAPIMessage>(bres);
                                CTAPIGetPingStatusResponse? sperrliste = JsonSerializer.Deserialize<CTAPIGetPingStatusResponse>(msg.payload.ToString());
                                if (sperrliste != null && sperrliste.error != null)
                                {
                                    _errormessage = sperrliste.error;
                                }
                                else if (sperrliste != null)
                                {
                                    pingResult = sperrliste.pingResult;
                                }
                            }
                        }
                        await cTAPIBibliothek.Logout(responselogin.sessionId);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return pingResult;
        }

    }
}
