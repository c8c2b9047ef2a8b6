/*
 * Carries out a remote SMC-B PIN entry on a card terminal through CherryCTAPIBibliothek.
 * SMCBAuthentifizierungRequest logs in on one connection and requests SMC-B authentication to get
 * a key, then logs out. On a second connection it answers a challenge with a MAC from that key
 * and, once accepted, waits for the terminal's PIN input request. WaitForPinVerify can poll
 * meanwhile, and SetSMCBPin then sends the PIN or a cancel and logs out. All shared state lives in
 * the instance, so one instance serves one flow at a time.
 */
using System.Threading.Tasks;
using System.Text.Json;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.CTAPIBibliothek;
using TerminalManagementsystem.Data;

namespace TerminalManagementsystem.Services
{
    internal class CherrySmcbRemotePin
    {
        private CherryCTAPIBibliothek _ctapi = default!;
        private string _msgid = default!;
        private string _sessionid = default!;
        private string _errormessage = default!;

        /// <summary>
        /// Returns the collected error text and resets it to null; because the request methods
        /// append with +=, several errors from one flow can arrive in one string.
        /// </summary>
        public string getErrorMessage()
        {
            string msg = _errormessage;
            _errormessage = null;
            return msg;
        }
        /// <summary>
        /// Calls the client's cancel for a pending output request; it relies on _ctapi having been
        /// created by a prior request call.
        /// </summary>
        public async void SMCBAuthentifizierungCancel()
        {
            _ctapi.CancelOutputRequestMessage();
        }
        /// <summary>
        /// This flag belongs to one instance. Each request clears it before the flow starts.
        /// </summary>
        private bool _pinsemaphore = false;        

        /// <summary>
        /// Polls every second for at most 10 rounds, whatever the parameter, until the flag shows
        /// the challenge was accepted, then always waits waitForPinVerifyDelay more milliseconds.
        /// The timeout text is returned only when the counter reached 10. For example, a flag seen
        /// on the third poll gives i = 3, about 3 s plus the extra delay, and null.
        /// </summary>
        public async Task<string?> WaitForPinVerify(int waitForPinVerifyDelay)
        {
            int i = 0;
            int maxWaitInSec = 10;
            do
            {
                await Task.Delay(1000);
                i++;
            } while (_pinsemaphore == false && i < maxWaitInSec);
            await Task.Delay(waitForPinVerifyDelay);
            return i < maxWaitInSec ? null : "Wartezeit wurde überschritten!";
        }
        /// <summary>
        /// Returns the message of the terminal's PIN input request, or null when any step fails,
        /// with the reason appended to the error text. waitinTimeInSec becomes milliseconds for the
        /// final wait, so the default 300 allows 300000 ms.
        /// </summary>
        public async Task<string?> SMCBAuthentifizierungRequest(Kartenterminal kartenterminal, int waitinTimeInSec = 300)
        {
            string? eingabe = null;
            _pinsemaphore = false;
            // Prepare CT-API Verbindung
            _ctapi = new CherryCTAPIBibliothek();

            try
            {                
                // The first connection uses a 5000 timeout and the cobra value, and serves only to
                // log in and request SMC-B authentication.
                await _ctapi.CreateClient($"wss://{kartenterminal.IpAdresse}:443", 5000, "cobra");
                await _ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
                string? response = _ctapi.GetResponseMessage();
                if (response != null)
                {
                    CTAPIMessage cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                    CTAPILoginResponse rsp = JsonSerializer.Deserialize<CTAPILoginResponse>(cmsg.payload.ToString()!)!;
                    if (rsp.error != null)
                    {
                        _errormessage += rsp.error;
                    }
                    else
                    {
                        _sessionid = rsp.sessionId;
                        // The authentication response supplies the key used for the challenge
                        // below; its response is deserialised without a null check, so a missing
                        // response throws and ends in the catch block.
                        await _ctapi.SmcbAuthenticationRequest(rsp.sessionId);
                        response = _ctapi.GetResponseMessage();
                        cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response!)!;
                        CTAPISmcbAuthenticationResponse rsp2 = JsonSerializer.Deserialize<CTAPISmcbAuthenticationResponse>(cmsg.payload.ToString()!)!;
                        if (rsp2.error != null)
                        {
                            _errormessage = rsp2.error;
                            await _ctapi.Logout(rsp.sessionId);
                        }
                        else
                        {
                            // The first session is logged out before the second connection is
                            // created with the cobra-smcb value and a 30000 timeout; the challenge
                            // exchange happens on that connection.
                            await _ctapi.Logout(rsp.sessionId);
                            await _ctapi.CreateClient($"wss://{kartenterminal.IpAdresse}:443", 30000, "cobra-smcb");
                            await _ctapi.GetSmcbAuthenticationRequestChallenge();
                            response = _ctapi.GetResponseMessage();
                            if (response != null)
                            {
                                cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                                if (cmsg.Payload != null)
                                {
                                    CTAPISmcbAuthenticationRequestChallenge res = JsonSerializer.Deserialize<CTAPISmcbAuthenticationRequestChallenge>(cmsg.Payload.ToString()!)!;
                                    if (res.Challenge != null)
                                    {
                                        // The answer to the challenge is the value APICMAC.AESCMAC
                                        // returns for the authentication response's key and the
                                        // challenge; it is sent back with the challenge message's
                                        // id.
                                        string? MACStr = APICMAC.AESCMAC(rsp2.key!, res.Challenge);
                                        await _ctapi.GetSmcbAuthenticationResponseChallenge(cmsg.Header.MsgId, MACStr);
                                        response = _ctapi.GetResponseMessage();
                                        cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response!)!;
                                        CTAPISmcbNotify rsp3 = JsonSerializer.Deserialize<CTAPISmcbNotify>(cmsg.Payload.ToString()!)!;
                                        // Only code 0 continues the flow; any other code is turned
                                        // into text by GetNotifyMessage and appended to the error.
                                        if (rsp3.Code == 0)
                                        {
                                            // From here the session id in the message header
                                            // replaces the one from the first login, since
                                            // SetSMCBPin and its logout use this second session.
                                            var sessionid = cmsg.Header.SessionId;
                                            _sessionid = sessionid;
                                            // The flag is raised before the long wait so that
                                            // WaitForPinVerify can return while this call still
                                            // waits for the terminal's PIN request.
                                            _pinsemaphore = true;
                                            await _ctapi.GetOutputRequestMessage(waitinTimeInSec * 1000);
                                            response = _ctapi.GetResponseMessage();
                                            if (response != null)
                                            {
                                                cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                                                CTAPIInputPinRequest res2 = JsonSerializer.Deserialize<CTAPIInputPinRequest>(cmsg.Payload.ToString()!)!;
                                                eingabe = res2.Message;
                                                // The message id of the PIN request is kept because
                                                // SetSMCBPin must answer with it.
                                                _msgid = cmsg.Header.MsgId;
                                            }
                                        }
                                        else
                                        {
                                            _errormessage += $"Code={_ctapi.GetNotifyMessage(rsp3.Code)}";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _errormessage += e.Message;
            }
            return eingabe;
        }
        /// <summary>
        /// Same flow as the other overload, taking address and credentials directly instead of from
        /// a Kartenterminal.
        /// </summary>
        public async Task<string?> SMCBAuthentifizierungRequest(string IpAdresse, string Benutzer, string Passwort, int waitinTimeInSec = 300)
        {
            string? eingabe = null;
            _pinsemaphore = false;
            // Prepare CT-API Verbindung
            _ctapi = new CherryCTAPIBibliothek();

            try
            {
                await _ctapi.CreateClient($"wss://{IpAdresse}:443", 5000, "cobra");
                await _ctapi.Login(Benutzer, Passwort);
                string? response = _ctapi.GetResponseMessage();
                if (response != null)
                {
                    CTAPIMessage cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                    CTAPILoginResponse rsp = JsonSerializer.Deserialize<CTAPILoginResponse>(cmsg.payload.ToString()!)!;
                    if (rsp.error != null)
                    {
                        _errormessage += rsp.error;
                    }
                    else
                    {
                        _sessionid = rsp.sessionId;
                        await _ctapi.SmcbAuthenticationRequest(rsp.sessionId);
                        response = _ctapi.GetResponseMessage();
                        cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response!)!;
                        CTAPISmcbAuthenticationResponse rsp2 = JsonSerializer.Deserialize<CTAPISmcbAuthenticationResponse>(cmsg.payload.ToString()!)!;
                        if (rsp2.error != null)
                        {
                            _errormessage = rsp2.error;
                            await _ctapi.Logout(rsp.sessionId);
                        }
                        else
                        {
                            await _ctapi.Logout(rsp.sessionId);
                            await _ctapi.CreateClient($"wss://{IpAdresse}:443", 30000, "cobra-smcb");
                            await _ctapi.GetSmcbAuthenticationRequestChallenge();
                            response = _ctapi.GetResponseMessage();
                            if (response != null)
                            {
                                cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                                if (cmsg.Payload != null)
                                {
                                    CTAPISmcbAuthenticationRequestChallenge res = JsonSerializer.Deserialize<CTAPISmcbAuthenticationRequestChallenge>(cmsg.Payload.ToString()!)!;
                                    if (res.Challenge != null)
                                    {
                                        string? MACStr = APICMAC.AESCMAC(rsp2.key!, res.Challenge);
                                        await _ctapi.GetSmcbAuthenticationResponseChallenge(cmsg.Header.MsgId, MACStr);
                                        response = _ctapi.GetResponseMessage();
                                        cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response!)!;
                                        CTAPISmcbNotify rsp3 = JsonSerializer.Deserialize<CTAPISmcbNotify>(cmsg.Payload.ToString()!)!;
                                        if (rsp3.Code == 0)
                                        {
                                            var sessionid = cmsg.Header.SessionId;
                                            _sessionid = sessionid;
                                            _pinsemaphore = true;
                                            await _ctapi.GetOutputRequestMessage(waitinTimeInSec * 1000);
                                            response = _ctapi.GetResponseMessage();
                                            if (response != null)
                                            {
                                                cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                                                CTAPIInputPinRequest res2 = JsonSerializer.Deserialize<CTAPIInputPinRequest>(cmsg.Payload.ToString()!)!;
                                                eingabe = res2.Message;
                                                _msgid = cmsg.Header.MsgId;
                                            }
                                        }
                                        else
                                        {
                                            _errormessage += $"Code={_ctapi.GetNotifyMessage(rsp3.Code)}";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _errormessage += e.Message;
            }
            return eingabe;
        }

        /// <summary>
        /// Answers the stored PIN request in the stored session: with cancel, the code is
        /// CancelButton and no PIN is sent; otherwise the code is Pin with the given value. A
        /// notification code of 0 yields a confirmation text, another code yields its
        /// GetNotifyMessage text, and exception text is appended. The logout runs only if nothing
        /// threw before it. A completed SMCBAuthentifizierungRequest must come first, since it sets
        /// the client, session id and message id.
        /// </summary>
        public async Task<string?> SetSMCBPin(string pin, bool cancel)
        {
            string? message = null;

            // Prepare CT-API Verbindung
            try
            {
                CTAPIInputPinResponse cp = new CTAPIInputPinResponse
                {
                    Code = cancel == true ? "CancelButton" : "Pin",
                    Pin = cancel == true ? null : pin
                };
                await _ctapi.InputPinResponse(_sessionid, _msgid, cp);
                string response = _ctapi.GetResponseMessage();
                CTAPIMessage cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                CTAPISmcbNotify res = JsonSerializer.Deserialize<CTAPISmcbNotify>(cmsg.Payload.ToString()!)!;
                if (res.Code == 0)
                {
                    if (cancel) { message += "PINVerify wurde unterbrochen."; }
                    else { message += "PIN wurde an das Kartenterminal übertragen."; }
                }
                else
                {
                    message += $"Code={_ctapi.GetNotifyMessage(res.Code)}";
                }
                await _ctapi.Logout(_sessionid);
            }
            catch (Exception e)
            {
                message += e.Message;
            }
            return message;
        }
    }
}
