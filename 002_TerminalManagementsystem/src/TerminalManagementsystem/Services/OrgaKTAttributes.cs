/*
 * Drives card terminals over a secure WebSocket on port 443, through OrgaCTAPIBibliothek, to read
 * device data and change terminal settings. Each terminal operation follows the same sequence:
 * connect, log in, take the session id from the login result, send one or more requests, check
 * each reply's failure field, then log out with that session id. getDeviceInfo and getDeviceStatus
 * put error text into the object they return. The other operations store it in the shared static
 * _errormessage, and getErrorMessage returns that text once and then clears it. A firmware update
 * spans several calls: ImportUpdateFile leaves its client in the static _ctapi and its session
 * open, and UpdateInstall or UpdateAbort must follow with that session id to finish the update and
 * log out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using TerminalManagementsystem.CTAPIBibliothek;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Services
{
    /// <summary>
    /// Has no instances; the two static fields below are its only state and are shared by every
    /// caller in the process, so a later call replaces whatever an earlier call stored there.
    /// </summary>
    internal static class OrgaKTAttributes
    {
        /// <summary>
        /// Holds the last error text stored by any operation except getDeviceInfo and
        /// getDeviceStatus. A successful call does not reset it, so the text stays until
        /// getErrorMessage reads it or a later error overwrites it.
        /// </summary>
        private static string _errormessage;
        /// <summary>
        /// The client created by ImportUpdateFile and reused by UpdateInstall and UpdateAbort. If
        /// neither of those follows an ImportUpdateFile call, it stays null, and the
        /// NullReferenceException they raise is caught and stored as the error text.
        /// </summary>
        private static OrgaCTAPIBibliothek _ctapi;

        /// <summary>
        /// Returns the pending error text once and then clears it, so a second call returns null
        /// until another error is stored. Text that parses as JSON is treated as a serialized
        /// OrgaCTAPIException and formatted by ExceptionMessage.GetExceptionString. Any other text,
        /// such as a caught exception message or one of the fixed German messages, is returned as
        /// it is.
        /// </summary>
        public static string getErrorMessage()
        {
            if (_errormessage != null)
            {
                if (ExceptionMessage.IsValidJson(_errormessage))
                {
                    OrgaCTAPIException ctapiException = JsonSerializer.Deserialize<OrgaCTAPIException>(_errormessage);
                    // The field is cleared only after deserialization has succeeded; if
                    // Deserialize throws, the exception reaches the caller and the text stays
                    // pending.
                    _errormessage = null;
                    return ExceptionMessage.GetExceptionString(ctapiException);
                }
                string tmp = _errormessage;
                _errormessage = null;
                return tmp;
            }
            return null;
        }
        /// <summary>
        /// Collects the most data for one terminal: device properties, then pairing blocks, then
        /// card and PIN information, all in one session. It never returns null and never touches
        /// _errormessage; every failure or exception ends up in the errormessage field of the
        /// returned object, and the steps already completed stay filled.
        /// </summary>
        public static async Task<OrgaCTAPIDevicePropertyList> getDeviceInfo(Kartenterminal kartenterminal)
        {
            // This object is returned on every path, including when the terminal has no IP
            // address.
            OrgaCTAPIDevicePropertyList ctapideviceinfos = new OrgaCTAPIDevicePropertyList();
            // Without an address no connection is attempted, and the caller gets an object with
            // all fields at their defaults.
            if (kartenterminal.IpAdresse != null)
            {
                OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
                try
                {
                    // These fields are set before connecting, so they are still present when the
                    // login fails or an exception is thrown.
                    ctapideviceinfos.net_lan_ipAddr = kartenterminal.IpAdresse;
                    ctapideviceinfos.smcbPin = kartenterminal.SmcbPin;
                    ctapideviceinfos.devicename = kartenterminal.SICCTName;
                    // This overload calls CreateClient without a timeout argument, unlike the
                    // address-based overloads that pass 5000 by default.
                    await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                    await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                    // When the login reply is null, no further request is sent, there is no
                    // session to log out, and only the fields preset above are returned.
                    var message = ctapi.GetResponseMessage();
                    if (message != null)
                    {
                        OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        // A non-null failure means the login was rejected. No session exists on
                        // this path, so no Logout is sent.
                        if (response.failure != null)
                        {
                            ctapideviceinfos.errormessage = response.failure.exception.ToString();
                        }
                        else
                        {
                            OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                            await ctapi.GetDeviceInformation(auth.session.id);
                            message = ctapi.GetResponseMessage();
                            response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                            if (response.failure != null)
                            {
                                ctapideviceinfos.errormessage = response.failure.exception.ToString();
                            }
                            else
                            {
                                OrgaCTAPIDeviceProperties responselist = JsonSerializer.Deserialize<OrgaCTAPIDeviceProperties>(response.response.result.ToString());
                                if (responselist != null)
                                {
                                    ctapideviceinfos = responselist.properties;
                                }
                                ctapideviceinfos.net_lan_ipAddr = kartenterminal.IpAdresse;
                                // Pairing information is requested only after the device
                                // information succeeded, and it reuses the same session.
                                await ctapi.GetPairingInformation(auth.session.id);
                                message = ctapi.GetResponseMessage();
                                response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                                if (response.failure != null)
                                {
                                    ctapideviceinfos.errormessage = response.failure.exception.ToString();
                                }
                                else if (response != null && response.response != null && response.response.result != null)
                                {

                                    var pairinginfos = JsonSerializer.Deserialize<OrgaCTAPIPairingBlocks>(response.response.result.ToString());
                                    // Stored on the result so a caller can show the pairing blocks
                                    // without a second connection.
                                    ctapideviceinfos.pairingblocks = pairinginfos;

                                    // Card information is requested only when the pairing reply
                                    // carried a result, so a pairing failure leaves cardInfos
                                    // unset.
                                    await ctapi.GetCardInfo(auth.session.id);
                                    message = ctapi.GetResponseMessage();
                                    response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                                    if (response.failure != null)
                                    {
                                        ctapideviceinfos.errormessage = response.failure.exception.ToString();
                                    }
                                    else if (response != null && response.response != null && response.response.result != null)
                                    {

                                        OrgaCTAPIPinInfos cardinfos = JsonSerializer.Deserialize<OrgaCTAPIPinInfos>(response.response.result.ToString());
                                        ctapideviceinfos.cardInfos = cardinfos;

                                    }
                                }
                                // This runs whether or not the pairing and card steps succeeded,
                                // restoring the values the terminal's property list overwrote.
                                ctapideviceinfos.smcbPin = kartenterminal.SmcbPin;
                                ctapideviceinfos.devicename = kartenterminal.SICCTName;
                            }
                            // Logout is sent for every path after a successful login, including
                            // when device information failed.
                            await ctapi.Logout(auth.session.id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Connection, timeout and JSON errors all become the errormessage. Logout is
                    // skipped on this path.
                    ctapideviceinfos.errormessage = ex.Message;
                }
            }
            return ctapideviceinfos;
        }
        /// <summary>
        /// A lighter read that returns only the terminal's device properties, using the given
        /// credentials and a timeout passed straight to CreateClient. As in the overload above,
        /// errors go into the returned object rather than _errormessage.
        /// </summary>
        public static async Task<OrgaCTAPIDevicePropertyList> getDeviceInfo(string ipAddress, string user, string password, int timeout = 5000)
        {
            OrgaCTAPIDevicePropertyList ctapideviceinfos = new OrgaCTAPIDevicePropertyList();
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                // Set before connecting so the address is still present on failure. When the
                // terminal returns properties, the whole object is replaced and this value is not
                // restored.
                ctapideviceinfos.net_lan_ipAddr = ipAddress;
                await ctapi.CreateClient("wss://" + ipAddress + ":443", timeout);
                await ctapi.Login(user, password);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    // A login failure is recorded and no session is opened, so there is no Logout.
                    if (response.failure != null)
                    {
                        ctapideviceinfos.errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        await ctapi.GetDeviceInformation(auth.session.id);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            ctapideviceinfos.errormessage = response.failure.exception.ToString();
                        }
                        else
                        {
                            OrgaCTAPIDeviceProperties responselist = JsonSerializer.Deserialize<OrgaCTAPIDeviceProperties>(response.response.result.ToString());
                            if (responselist != null)
                            {
                                // The returned object is then exactly what the terminal sent,
                                // including its own net_lan_ipAddr value.
                                ctapideviceinfos = responselist.properties;
                            }
                        }
                        // Logout uses the login session whether the device-information request
                        // succeeded or failed.
                        await ctapi.Logout(auth.session.id);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception, including a timeout in CreateClient, ends up in the returned
                // errormessage.
                ctapideviceinfos.errormessage = ex.Message;
            }
            return ctapideviceinfos;
        }

        /// <summary>
        /// Works like the address-based getDeviceInfo but sends GetDeviceStatus. The status reply
        /// is read into the same property-list type, so callers read status values from
        /// OrgaCTAPIDevicePropertyList fields.
        /// </summary>
        public static async Task<OrgaCTAPIDevicePropertyList> getDeviceStatus(string ipAddress, string user, string password, int timeout = 5000)
        {
            OrgaCTAPIDevicePropertyList ctapideviceinfos = new OrgaCTAPIDevicePropertyList();
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                ctapideviceinfos.net_lan_ipAddr = ipAddress;
                await ctapi.CreateClient("wss://" + ipAddress + ":443", timeout);
                await ctapi.Login(user, password);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        ctapideviceinfos.errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // The status request reuses the login session; its reply is checked for
                        // failure before the properties are read.
                        await ctapi.GetDeviceStatus(auth.session.id);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            ctapideviceinfos.errormessage = response.failure.exception.ToString();
                        }
                        else
                        {
                            OrgaCTAPIDeviceProperties responselist = JsonSerializer.Deserialize<OrgaCTAPIDeviceProperties>(response.response.result.ToString());
                            if (responselist != null)
                            {
                                // Replaces the preset object, so net_lan_ipAddr then holds what
                                // the terminal reported.
                                ctapideviceinfos = responselist.properties;
                            }
                        }
                        await ctapi.Logout(auth.session.id);
                    }

                }
            }
            catch (Exception ex)
            {
                ctapideviceinfos.errormessage = ex.Message;
            }
            return ctapideviceinfos;
        }

        /// <summary>
        /// Asks the terminal to reboot. Returns true only when the reboot reply has no failure and
        /// a null result; otherwise returns false, with any error text left in _errormessage.
        /// </summary>
        public static async Task<bool> SetRebootKT(Kartenterminal kartenterminal)
        {
            bool resp = false;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else if (response != null && response.response != null && response.response.result != null)
                    {
                        // Reached only when the login reply has a result. A reply with neither a
                        // failure nor a result skips the reboot and returns false without storing
                        // any error text.
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        await ctapi.Reboot(auth.session.id);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            resp = true;
                        }
                        // Logout follows the reboot request whatever its outcome. If the
                        // connection drops first, the exception is caught and stored as the error
                        // text.
                        await ctapi.Logout(auth.session.id);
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
        /// Builds HTML for showing an idle message: it inserts a break after the first 23
        /// characters and, when NTP is on, adds the current time and date on separate lines. For
        /// example, a 30-character message becomes its first 23 characters, a break, then the last
        /// 7. A 10-character message simply gets a trailing break. A null message throws a
        /// NullReferenceException on Length.
        /// </summary>
        public static string setIdleCr(string idle, bool ntpEnabled)
        {
            string CR = "<br />";
            string MeldungHelp = idle;
            // A message of exactly 23 characters takes the else branch and only gets a trailing
            // break, so there is never an empty second line.
            if (idle.Length > 23)
            {
                MeldungHelp = idle.Substring(0, 23) + CR + idle.Substring(23);
            }
            else { MeldungHelp = idle + CR; }

            if (ntpEnabled)
            {
                // Time and date come from the local clock of the machine running this code,
                // formatted as HH:mm and dd.MM.yyyy, and each is preceded by its own break.
                MeldungHelp = MeldungHelp + "<br/>" + DateTime.Now.ToString("HH:mm") + "<br/>" + DateTime.Now.ToString("dd.MM.yyyy");
            }
                return MeldungHelp;
        }
        /// <summary>
        /// Reads the terminal's idle-screen message. With purText true it returns the raw text;
        /// otherwise it returns the HTML from setIdleCr, using the terminal's NTP flag. It returns
        /// null when the login or request fails or an exception occurs, with the reason in
        /// _errormessage.
        /// </summary>
        public static async Task<string> GetIdleScreen(Kartenterminal kartenterminal, bool purText=false)
        {
            string idle = null;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);
                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else { 
                    OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                    // The idle-screen request reuses the login session; its reply carries a
                    // property list rather than a plain string.
                    await ctapi.GetIdleScreen(auth.session.id);
                    message = ctapi.GetResponseMessage();
                    response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIDeviceProperties propertylist = JsonSerializer.Deserialize<OrgaCTAPIDeviceProperties>(response.response.result.ToString());
                            // If the reply has no properties, the resulting NullReferenceException
                            // is caught below and the method returns null.
                            idle = propertylist.properties.gui_idleMessage;
                            if (!purText)
                            {
                                    // A missing NTP flag is treated as false, so no time or date
                                    // lines are added.
                                    idle = setIdleCr(idle, propertylist.properties.sys_ntp_enabled.GetValueOrDefault());
                                }
                        }
                    // Logout follows the request whether the idle-screen reply succeeded or
                    // failed.
                    await ctapi.Logout(auth.session.id);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;

            }

            return idle;
        }

        /// <summary>
        /// Sends device name, hostname, idle message, kiosk mode, expiration warning and CA list in
        /// one configuration request. It returns true only when the reply has no failure and a null
        /// result.
        /// </summary>
        public static async Task<bool> SetConfig(Kartenterminal kartenterminal, string newdeviceName, string newhostname, string idleScreenMessage, bool? kioskModeEnabled, bool? smkt_expirationWarningEnabled, string tls_caList)
        {
            bool success = false;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // GetValueOrDefault turns a null kiosk-mode or expiration-warning argument
                        // into false, so null is sent as false rather than omitted. The string
                        // arguments are passed on unchanged.
                        await ctapi.SetConfig(auth.session.id, newdeviceName, newhostname, idleScreenMessage, kioskModeEnabled.GetValueOrDefault(), smkt_expirationWarningEnabled.GetValueOrDefault(), tls_caList);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            success = true;
                        }
                        // Logout is sent after the configuration reply whatever its outcome.
                        await ctapi.Logout(auth.session.id);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            return success;
        }

        /// <summary>
        /// Uploads a firmware image in chunks. It begins a transmission, sends the stream in pieces
        /// no larger than the terminal's maxDataLength, each Base64-encoded, and then ends the
        /// transmission. It returns the last update result with the session id attached. It does
        /// not log out: the session and the client in _ctapi stay open so UpdateInstall or
        /// UpdateAbort can finish.
        /// </summary>
        public static async Task<OrgaCTAPIUpdateResult> ImportUpdateFile(Kartenterminal kartenterminal, MemoryStream fileBuffer)
        {
            OrgaCTAPIUpdateResult updateresponse = null;
            // Replaces any client kept from an earlier ImportUpdateFile call, so only the most
            // recent upload can be installed or aborted.
            _ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await _ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await _ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = _ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);
                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // The begin reply supplies the first update result, including the chunk
                        // size the terminal accepts.
                        await _ctapi.UploadFwUpdateBeginTransmission(auth.session.id);
                        message = _ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result != null)
                        {
                            updateresponse = JsonSerializer.Deserialize<OrgaCTAPIUpdateResult>(response.response.result.ToString());
                            if (updateresponse != null)
                            {
                                // If the terminal gives no maxDataLength, no data is sent and no
                                // EndTransmission follows; the begin result is returned with the
                                // session id.
                                if (updateresponse.maxDataLength != null)
                                {
                                    // Rewinds the stream so the whole image is sent, even if the
                                    // caller left the position at the end after writing it.
                                    fileBuffer.Position = 0;
                                    // The chunk size is set by the terminal. With maxDataLength
                                    // 4096 and a 10000-byte file, the reads return 4096, 4096 and
                                    // 1808 bytes, then 0, unless the terminal reports earlier that
                                    // it needs no more data.
                                    byte[] buffer = new byte[(int)updateresponse.maxDataLength];
                                    bool transmissionFailed = false;
                                    // The loop ends when the terminal reports moreDataNeeded
                                    // == false, returns a failure, or the stream has no more
                                    // bytes to send.
                                    while (true)
                                    {
                                        // The last read can return fewer bytes than the buffer
                                        // holds; Take(byteCount) below keeps bytes left over from
                                        // the previous chunk from being sent.
                                        int byteCount = fileBuffer.Read(buffer, 0, buffer.Length);
                                        if (byteCount == 0)
                                            break;
                                        // Base64 grows each chunk by a third, rounded up to whole
                                        // groups of four characters; a full 4096-byte chunk
                                        // becomes 5464 characters.
                                        string docu = Convert.ToBase64String(buffer.Take(byteCount).ToArray());
                                        await _ctapi.UploadFwUpdateTransmitData(auth.session.id, docu);
                                        message = _ctapi.GetResponseMessage();
                                        // A null reply to a chunk is not checked further, and the
                                        // loop goes on with the next chunk.
                                        if (message != null)
                                        {
                                            response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                                            if (response.failure != null)
                                            {
                                                _errormessage = response.failure.exception.ToString();
                                                transmissionFailed = true;
                                                break;
                                            }

                                            else if (response != null && response.response != null && response.response.result != null)
                                            {
                                                // Each chunk's reply replaces the stored result. The
                                                // loop stops only when moreDataNeeded is explicitly
                                                // false; a null value keeps it sending.
                                                updateresponse = JsonSerializer.Deserialize<OrgaCTAPIUpdateResult>(response.response.result.ToString());
                                                if (updateresponse.moreDataNeeded == false)
                                                    break;
                                            }
                                        }
                                    }
                                    // EndTransmission follows every loop exit except a failure
                                    // reply, including when the stream ran out while the terminal
                                    // still asked for data.
                                    if (!transmissionFailed)
                                    {
                                        await _ctapi.UploadFwUpdateEndTransmission(auth.session.id);
                                        message = _ctapi.GetResponseMessage();
                                        if (message != null)
                                        {
                                            response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                                            if (response.failure != null)
                                            {
                                                _errormessage = response.failure.exception.ToString();
                                            }
                                            else if (response != null && response.response != null && response.response.result != null)
                                            {
                                                var str = response.response.result.ToString();
                                                // The end reply's result becomes the returned update
                                                // result and is the one the caller inspects before
                                                // installing.
                                                updateresponse = JsonSerializer.Deserialize<OrgaCTAPIUpdateResult>(str);
                                            }
                                        }
                                        else
                                        {
                                            // With no end reply, this fixed German message is
                                            // stored, and the result from the last chunk is still
                                            // returned.
                                            _errormessage = "Nach EndTransmission hat das KT keine Reponse versendet!";
                                        }
                                    }
                                }
                            }
                        }
                        // The session id is attached whenever a result object exists, even if an
                        // error text was stored, so the caller can still pass it to UpdateAbort.
                        if (updateresponse != null)
                        {
                            updateresponse.sessionid = auth.session.id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the session open and any partial result unreturned, because
                // updateresponse is returned only as it stood before the exception.
                _errormessage = ex.Message;
            }

            return updateresponse;
        }

        /// <summary>
        /// Second stage of a firmware update: sends the install request on the client and session
        /// left open by ImportUpdateFile, returns the terminal's update result, and logs that
        /// session out. Calling it without a preceding ImportUpdateFile fails through the null
        /// _ctapi, and the error text is stored.
        /// </summary>
        public static async Task<OrgaCTAPIUpdateResult> UpdateInstall(string sessionid)
        {
            OrgaCTAPIUpdateResult updateresponse = null;
            try
            {
                await _ctapi.UploadFwUpdateInstall(sessionid);
                string message = _ctapi.GetResponseMessage();
                // A null reply makes JsonSerializer.Deserialize throw ArgumentNullException; it is
                // caught below, and the Logout is then skipped.
                OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                if (response.failure != null)
                {
                    _errormessage = response.failure.exception.ToString();
                }
                else if (response != null && response.response != null && response.response.result != null)
                {
                    updateresponse = JsonSerializer.Deserialize<OrgaCTAPIUpdateResult>(response.response.result.ToString());
                }
                // This Logout closes the session that ImportUpdateFile opened and kept open.
                await _ctapi.Logout(sessionid);
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            return updateresponse;
        }

        /// <summary>
        /// Alternative second stage: cancels the pending firmware update on the kept client and
        /// session, then logs out. It returns true only when the abort reply has no failure and a
        /// null result.
        /// </summary>
        public static async Task<bool> UpdateAbort(string sessionid)
        {
            bool resp = false;
            try
            {
                await _ctapi.UploadFwUpdateAbort(sessionid);
                string message = _ctapi.GetResponseMessage();
                OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                if (response.failure != null)
                {
                    _errormessage = response.failure.exception.ToString();
                }
                else if (response != null && response.response != null && response.response.result == null)
                {
                    resp = true;
                }
                // Logout ends the upload session after the abort whatever the reply said, unless
                // an exception was thrown before reaching it.
                await _ctapi.Logout(sessionid);
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            return resp;
        }

        /// <summary>
        /// Sends the network settings, including address, DHCP flag, netmask, DNS, gateway and the
        /// UDP and TCP ports, in one request on a connection opened to the terminal's current
        /// address. Returns true on a reply without failure and with a null result.
        /// </summary>
        public static async Task<bool> SetNetworkConfig(Kartenterminal kartenterminal, string newipAddress, bool dhcp, string ipNetmask, string dns, string gateway, int udpPort, int tcpPort)
        {
            bool resp = false;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // All values are passed through unchanged; with dhcp true the static
                        // address fields are still sent.
                        await ctapi.SetNetworkConfiguration(auth.session.id, newipAddress, dhcp, ipNetmask, dns, gateway, udpPort, tcpPort);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            resp = true;
                        }
                        // Logout goes out on the connection opened to the old address, after the
                        // configuration reply was read.
                        await ctapi.Logout(auth.session.id);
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
        /// Sends the SICCT session settings in one request: admin session, set-status and download
        /// access flags, block and message read timeouts, error limit and TLS accept timeout.
        /// Success means a reply without failure and with a null result.
        /// </summary>
        public static async Task<bool> SetSicctParameter(Kartenterminal kartenterminal, bool adminSessionEnabled, bool access_setStatusEnabled, bool access_downloadEnabled, int blockReadTimeoutSec, int messageReadTimeoutSec, int maxErrors, int tls_acceptTimeoutSec)
        {
            bool resp = false;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // The timeout and error-limit integers are passed as given; no range check
                        // happens here.
                        await ctapi.SetSicctParameter(auth.session.id, adminSessionEnabled, access_setStatusEnabled, access_downloadEnabled, blockReadTimeoutSec, messageReadTimeoutSec, maxErrors, tls_acceptTimeoutSec);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            resp = true;
                        }
                        await ctapi.Logout(auth.session.id);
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
        /// Sends the connector-interface settings in one request: announcement interval, unicast
        /// address, and keep-alive interval and timeout. Returns true on a reply without failure
        /// and with a null result.
        /// </summary>
        public static async Task<bool> SetKonnektorInterface(Kartenterminal kartenterminal, int announcementIntervalSec, string ipAddrUnicast, int keepAliveIntervalSec, int keepAliveTimeoutSec)
        {
            bool resp = false;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // Values go out exactly as given; ipAddrUnicast may be null or empty and
                        // is not checked here.
                        await ctapi.SetKonnektorInterface(auth.session.id, announcementIntervalSec, ipAddrUnicast, keepAliveIntervalSec, keepAliveTimeoutSec);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            resp = true;
                        }
                        await ctapi.Logout(auth.session.id);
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
        /// Sends key-click, acoustic-signal and jingle switches plus the two volume levels in one
        /// SetSoundSettings request. Returns true on a reply without failure and with a null
        /// result.
        /// </summary>
        public static async Task<bool> SetSoundParameter(Kartenterminal kartenterminal, bool sound_keyClickEnabled, bool sound_acousticSignalingEnabled, bool sound_jingleEnabled, int sound_volume, int sound_pinNoiseVolume)
        {
            bool resp = false;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // Volumes are passed through as integers; any range limits are left to the
                        // terminal, which reports violations as a failure.
                        await ctapi.SetSoundSettings(auth.session.id, sound_keyClickEnabled, sound_acousticSignalingEnabled, sound_jingleEnabled, sound_volume, sound_pinNoiseVolume);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            resp = true;
                        }
                        await ctapi.Logout(auth.session.id);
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
        /// Sends the NTP switch, NTP server address and time-zone setting in one request. Success
        /// means a reply without failure and with a null result.
        /// </summary>
        public static async Task<bool> SetNTPParameter(Kartenterminal kartenterminal, bool sys_ntp_enabled, string sys_ntp_serverIpAddr, string sys_locale_timeZone)
        {
            bool resp = false;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // The server address and time zone are sent even when NTP is being
                        // disabled.
                        await ctapi.SetNTPSettings(auth.session.id, sys_ntp_enabled, sys_ntp_serverIpAddr, sys_locale_timeZone);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            resp = true;
                        }
                        await ctapi.Logout(auth.session.id);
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
        /// Returns the ICCSN of each card the terminal reports. The list is never null: any
        /// failure, or an exception, yields an empty list with the reason in _errormessage.
        /// </summary>
        public static async Task<List<string>> GetPutIccsns(Kartenterminal kartenterminal)
        {
            List<string> iccsns = new List<string>();
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // Uses the same card-info request as getDeviceInfo, but keeps only the
                        // ICCSN values, in the order the terminal lists the cards.
                        await ctapi.GetCardInfo(auth.session.id);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result != null)
                        {

                            OrgaCTAPIPinInfos cardinfos = JsonSerializer.Deserialize<OrgaCTAPIPinInfos>(response.response.result.ToString());
                            // A reply whose cardInfos list is null throws here; the exception is
                            // caught and the empty list is returned.
                            if(cardinfos.cardInfos.Count > 0)
                            {
                                foreach(var item in cardinfos.cardInfos)
                                {
                                    iccsns.Add(item.iccsn);
                                }
                            }
                        }
                        // Logout follows whether or not the card-info reply held any cards.
                        await ctapi.Logout(auth.session.id);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            return iccsns;
        }

        /// <summary>
        /// Switches remote PIN entry and remote pairing independently. Only the settings whose
        /// argument is non-null are sent, so a caller can change one without touching the other.
        /// </summary>
        public static async Task<bool> SetRemote(Kartenterminal kartenterminal, bool? pinEnabled = null, bool? pairingEnabled = null)
        {
            bool resp = false;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        if(pinEnabled != null)
                        {
                            // Remote PIN entry is set first when both arguments are given.
                            await ctapi.SetRemotePinEnabled(auth.session.id, pinEnabled.GetValueOrDefault());
                        }
                        if (pairingEnabled != null)
                        {
                            await ctapi.SetRemotePairingEnabled(auth.session.id, pairingEnabled.GetValueOrDefault());
                        }
                        // A single reply is read after the requests, and it alone decides the
                        // result.
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            resp = true;
                        }
                        await ctapi.Logout(auth.session.id);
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
        /// Deletes pairing keys from one block. It then reads the pairing information again and
        /// returns the updated blocks; it returns null when the deletion or the re-read fails.
        /// </summary>
        public static async Task<OrgaCTAPIPairingBlocks> DeletePairingKey(Kartenterminal kartenterminal, int blockId, int keyId)
        {
            OrgaCTAPIPairingBlocks blocks = null;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        List<int> keys = new List<int>();
                        // Key id 0 selects both keys of the block, so DeletePairingKey(kt, 3, 0)
                        // sends keys 1 and 2 for block 3, while keyId 2 sends only key 2.
                        if (keyId == 0)
                        {
                            keys = new List<int> { 1, 2 };
                        }
                        else
                        {
                            keys.Add(keyId);
                        }
                        await ctapi.DeletePairingKey(auth.session.id, blockId, keys);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            // The pairing list is read again only after a successful deletion, so
                            // the caller sees the state after the change.
                            await ctapi.GetPairingInformation(auth.session.id);
                            message = ctapi.GetResponseMessage();
                            response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                            if (response.failure != null)
                            {
                                _errormessage = response.failure.exception.ToString();
                            }
                            else if (response != null && response.response != null && response.response.result != null)
                            {

                                // This refreshed list is the method's only non-null return value.
                                blocks = JsonSerializer.Deserialize<OrgaCTAPIPairingBlocks>(response.response.result.ToString());                               
                            }
                        }
                        // Logout follows on every path after a successful login.
                        await ctapi.Logout(auth.session.id);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            return blocks;
        }

        /// <summary>
        /// Deletes one pairing block, or all of them when blockId is 0, and returns the pairing
        /// blocks read afterwards.
        /// </summary>
        public static async Task<OrgaCTAPIPairingBlocks> DeletePairingBlock(Kartenterminal kartenterminal, int blockId)
        {
            OrgaCTAPIPairingBlocks blocks = null;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        List<int> blockids = new List<int>();
                        // For blockId 0, the ids are collected from the terminal's current pairing
                        // list. For example, blocks 1 and 4 give the list {1, 4}, and both are
                        // deleted in one request.
                        if (blockId == 0)
                        {
                            await ctapi.GetPairingInformation(auth.session.id);
                            message = ctapi.GetResponseMessage();
                            response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                            if (response.failure != null)
                            {
                                _errormessage = response.failure.exception.ToString();
                            }
                            else if (response != null && response.response != null && response.response.result != null)
                            {

                                // The pre-deletion list is kept in blocks. If the deletion later
                                // fails, this list is what the method returns, not a refreshed
                                // one.
                                blocks = JsonSerializer.Deserialize<OrgaCTAPIPairingBlocks>(response.response.result.ToString());
                                // A result without a blocks list throws here; the exception is
                                // caught, and the method returns the deserialized object.
                                foreach (var item in blocks.blocks)
                                {
                                    blockids.Add(item.id);
                                }
                            }
                        }
                        else
                        {
                            blockids.Add(blockId);
                        }

                        // With no ids, for example a terminal without pairings, no delete request
                        // is sent and the method returns the list read above, or null.
                        if (blockids.Count > 0)
                        {
                            await ctapi.DeletePairingBlock(auth.session.id, blockids);
                            message = ctapi.GetResponseMessage();
                            response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                            if (response.failure != null)
                            {
                                _errormessage = response.failure.exception.ToString();
                            }
                            else if (response != null && response.response != null && response.response.result == null)
                            {
                                // After a successful deletion, the list is read again so the
                                // return value reflects the terminal's new state.
                                await ctapi.GetPairingInformation(auth.session.id);
                                message = ctapi.GetResponseMessage();
                                response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                                if (response.failure != null)
                                {
                                    _errormessage = response.failure.exception.ToString();
                                }
                                else if (response != null && response.response != null && response.response.result != null)
                                {

                                    blocks = JsonSerializer.Deserialize<OrgaCTAPIPairingBlocks>(response.response.result.ToString());
                                }
                            }
                        }
                        // Logout is sent after the deletion, the re-read or their failures.
                        await ctapi.Logout(auth.session.id);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            return blocks;
        }

        /// <summary>
        /// Removes every pairing block from a terminal addressed by raw address and credentials. It
        /// returns nothing; the only outcome a caller can inspect is the text in _errormessage.
        /// </summary>
        public static async Task DeletePairing(string ipAdresse, string benutzer, string passwort)
        {
            // Used only to collect the block ids; the list is not returned.
            OrgaCTAPIPairingBlocks blocks = null;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + ipAdresse + ":443");
                await ctapi.Login(benutzer, passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        List<int> blockids = new List<int>();

                        // The current pairing list is read first because DeletePairingBlock needs
                        // explicit ids.
                        await ctapi.GetPairingInformation(auth.session.id);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result != null)
                        {

                            blocks = JsonSerializer.Deserialize<OrgaCTAPIPairingBlocks>(response.response.result.ToString());
                            foreach (var item in blocks.blocks)
                            {
                                blockids.Add(item.id);
                            }
                        }

                        // A terminal with no pairing blocks, or a failed read, sends no delete
                        // request.
                        if (blockids.Count > 0)
                        {
                            await ctapi.DeletePairingBlock(auth.session.id, blockids);
                            message = ctapi.GetResponseMessage();
                            response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                            if (response.failure != null)
                            {
                                _errormessage = response.failure.exception.ToString();
                            }
                        }
                        // Logout ends the session whether or not any deletion was requested.
                        await ctapi.Logout(auth.session.id);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            
        }
        /// <summary>
        /// Changes the terminal's admin password. It logs in with the stored credentials and sends
        /// the stored password as the old one. A null or empty new password is rejected without
        /// connecting. The Kartenterminal object is not updated, so the caller must store the new
        /// password, because every other operation logs in with kartenterminal.Passwort.
        /// </summary>
        public static async Task<bool> SetPassword(Kartenterminal kartenterminal, string newpassword)
        {
            bool resp = false;
            // This guard runs before any connection, so an empty input never reaches the terminal.
            if (newpassword != null && newpassword.Length > 0) {
                OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
                try
                {
                    await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                    await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                    var message = ctapi.GetResponseMessage();
                    if (message != null)
                    {
                        OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result != null)
                        {
                            OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                            // The user name is fixed as "admin" here, whatever Benutzer was used
                            // to log in.
                            await ctapi.SetLoginCredentials(auth.session.id, "admin", kartenterminal.Passwort, newpassword);
                            message = ctapi.GetResponseMessage();
                            response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                            if (response.failure != null)
                            {
                                _errormessage = response.failure.exception.ToString();
                            }
                            else if (response != null && response.response != null && response.response.result == null)
                            {
                                resp = true;
                            }
                            // Logout uses the session opened with the old password.
                            await ctapi.Logout(auth.session.id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _errormessage = ex.Message;
                }
            }
            else
            {
                // This fixed German message is what getErrorMessage returns for a missing new
                // password.
                _errormessage = "Bitte geben Sie das Admin-Passwort ein.";
            }

            return resp;
        }

        /// <summary>
        /// Turns the WireGuard VPN client on or off and supplies its configuration file in one
        /// request. Returns true on a reply without failure and with a null result.
        /// </summary>
        public static async Task<bool> SetWireguard(Kartenterminal kartenterminal, bool wgStatus, string wgConfigurationFile)
        {
            bool resp = false;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else if(response != null && response.response != null && response.response.result != null)
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // The library method takes the configuration before the status flag, the
                        // reverse of this method's parameter order.
                        await ctapi.SetWireguardInformation(auth.session.id, wgConfigurationFile, wgStatus);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else if (response != null && response.response != null && response.response.result == null)
                        {
                            resp = true;
                        }
                        await ctapi.Logout(auth.session.id);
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
        /// Reads the terminal's WireGuard state and returns (shortInfo, configuration, enabled).
        /// That order differs from the order of the local declarations. All three are null when the
        /// login or request fails; a null enabled value can also mean the terminal did not report
        /// it.
        /// </summary>
        public static async Task<(string, string, bool?)> GetWireguard(Kartenterminal kartenterminal)
        {
            string wgConfiguration = null;
            string wgShortinfo = null;
            bool? wgStatus = null;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443");
                await ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else if (response != null && response.response != null && response.response.result != null)
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        // The VPN request reuses the login session; its reply is read as a device
                        // property list.
                        await ctapi.GetWireguardInformation(auth.session.id);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else
                        {
                            // Only the three VPN fields of the property list are used; everything
                            // else in the reply is ignored.
                            var test = JsonSerializer.Deserialize<OrgaCTAPIDeviceProperties>(response.response.result.ToString());
                            if (test != null && test.properties != null)
                            {
                                wgConfiguration = test.properties.net_vpn_client_configuration;
                                wgShortinfo = test.properties.net_vpn_shortInfo;
                                wgStatus = test.properties.net_vpn_client_enabled;
                            }
                        }
                        // Logout follows the VPN request whatever its outcome.
                        await ctapi.Logout(auth.session.id);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            // Tuple order is short info, configuration, status. Swapping the first two would pass
            // the configuration where callers expect the short summary.
            return (wgShortinfo, wgConfiguration, wgStatus);
        }

        /// <summary>
        /// The same WireGuard read as above, for callers that hold only the address and credentials
        /// rather than a Kartenterminal. It uses the same tuple order and null results on failure.
        /// </summary>
        public static async Task<(string, string, bool?)> GetWireguard(string IpAdresse, string Benutzer, string Passwort)
        {
            string wgConfiguration = null;
            string wgShortinfo = null;
            bool? wgStatus = null;
            OrgaCTAPIBibliothek ctapi = new OrgaCTAPIBibliothek();
            try
            {
                await ctapi.CreateClient("wss://" + IpAdresse + ":443");
                await ctapi.Login(Benutzer, Passwort);
                var message = ctapi.GetResponseMessage();
                if (message != null)
                {
                    OrgaCTAPIResponseModel response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                    if (response.failure != null)
                    {
                        _errormessage = response.failure.exception.ToString();
                    }
                    else if (response != null && response.response != null && response.response.result != null)
                    {
                        OrgaCTAPIResultBasicAuth auth = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(response.response.result.ToString());
                        await ctapi.GetWireguardInformation(auth.session.id);
                        message = ctapi.GetResponseMessage();
                        response = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);

                        if (response.failure != null)
                        {
                            _errormessage = response.failure.exception.ToString();
                        }
                        else
                        {
                            // As in the overload above, only the three VPN fields are taken from
                            // the reply's property list.
                            var test = JsonSerializer.Deserialize<OrgaCTAPIDeviceProperties>(response.response.result.ToString());
                            if (test != null && test.properties != null)
                            {
                                wgConfiguration = test.properties.net_vpn_client_configuration;
                                wgShortinfo = test.properties.net_vpn_shortInfo;
                                wgStatus = test.properties.net_vpn_client_enabled;
                            }
                        }
                        await ctapi.Logout(auth.session.id);
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }

            // Same order as the Kartenterminal overload: short info, configuration, status.
            return (wgShortinfo, wgConfiguration, wgStatus);
        }
    }


}
