/*
 * Drives remote pairing with a card terminal over a WebSocket connection through
 * CherryCTAPIBibliothek. The expected order is PairingOpen to connect and log in, then
 * PairingRequest to switch the session to pairing output and wait for the terminal's request.
 * WaitForPairing is polled alongside until that request is under way, ConfirmPairing accepts or
 * cancels, and PairingClose logs out. The methods share the client, session id, request id, an
 * error text and a flag.
 */
using System.Threading.Tasks;
using System.Text.Json;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.CTAPIBibliothek;

namespace TerminalManagementsystem.Services
{
    internal class CherryRemotePairing
    {
        private CherryCTAPIBibliothek _ctapi = default!;
        private string _sessionId = default!;
        private string _requestId = default!;
        private string _errormessage = default!;
        private bool _confirmsemaphore = false;

        /// <summary>
        /// Returns the last stored error and resets it to null, so a second call without a new
        /// error returns null and WaitForPairing no longer stops on that error.
        /// </summary>
        public string getErrorMessage()
        {
            string msg = _errormessage;
            _errormessage = null;
            return msg;
        }

        /// <summary>
        /// Builds a new client on each call, replacing any earlier one, then connects to wss on
        /// port 443 with a 5000 timeout and the cobra value and logs in. Only a login response
        /// without error yields true, and its session id is kept for the later calls. With no
        /// response at all the result is false and no error text is set.
        /// </summary>
        public async Task<bool> PairingOpen(Kartenterminal kartenterminal)
        {
            bool res = false;
            _ctapi = new CherryCTAPIBibliothek();
            await _ctapi.CreateClient($"wss://{kartenterminal.IpAdresse}:443", 5000, "cobra");
            await _ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);
            string? response = _ctapi.GetResponseMessage();
            if (response != null)
            {                
                CTAPIMessage cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                CTAPILoginResponse ctapiloginresponse = JsonSerializer.Deserialize<CTAPILoginResponse>(cmsg.payload.ToString()!)!;                
                if (ctapiloginresponse.error != null)
                {
                    _errormessage = ctapiloginresponse.error;
                }
                else
                {
                    _sessionId = ctapiloginresponse.sessionId;
                    res = true;
                }
            }
            return res;
        }
        /// <summary>
        /// Same steps as the other overload, with address and credentials passed directly instead
        /// of taken from a Kartenterminal.
        /// </summary>
        public async Task<bool> PairingOpen(string ipAddress, string benutzer, string passwort)
        {
            bool res = false;
            _ctapi = new CherryCTAPIBibliothek();
            await _ctapi.CreateClient($"wss://{ipAddress}:443", 5000, "cobra");
            await _ctapi.Login(benutzer, passwort);
            string? response = _ctapi.GetResponseMessage();
            if (response != null)
            {
                CTAPIMessage cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                CTAPILoginResponse ctapiloginresponse = JsonSerializer.Deserialize<CTAPILoginResponse>(cmsg.payload.ToString()!)!;
                if (ctapiloginresponse.error != null)
                {
                    _errormessage = ctapiloginresponse.error;
                }
                else
                {
                    _sessionId = ctapiloginresponse.sessionId;
                    res = true;
                }
            }
            return res;
        }
        /// <summary>
        /// Polls once per second until the confirm flag is set, an error is stored or maxWaitInSec
        /// polls have passed. The result is null unless the counter reached the limit, so a stop on
        /// error also yields null and callers must check getErrorMessage. With the default 30, a
        /// flag set during the fifth second gives i = 5 and null, while a flag first seen on the
        /// 30th poll still returns the timeout text.
        /// </summary>
        public async Task<string?> WaitForPairing(int maxWaitInSec = 30)
        {
            int i = 0;
            do
            {
                await Task.Delay(1000);
                i++;
            } while (_confirmsemaphore == false && i < maxWaitInSec && _errormessage == null);
            return i < maxWaitInSec ? null : "Wartezeit wurde überschritten!";
        }

        public async Task PairingClose()
        {
            // Logs out only when a login stored a session id.
            if (_sessionId != null) { await _ctapi.Logout(_sessionId); }
        }

        /// <summary>
        /// Returns the request's message text only when the next output message has type
        /// pairingRequest; on any error or exception the text is stored and null is returned. The
        /// default of 60 waits up to 60000 ms.
        /// </summary>
        public async Task<string?> PairingRequest(int waitingTimeInSec = 60)
        {
            string? eingabe = null;            
            try
            {
                await _ctapi.SetOutputSession(_sessionId, "pairingRequest");
                string? response = _ctapi.GetResponseMessage();
                if (response != null)
                {
                    CTAPIMessage cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                    CTAPISetPairingResponse res = JsonSerializer.Deserialize<CTAPISetPairingResponse>(cmsg.payload.ToString()!)!;
                    if (res.error != null)
                    {
                        _errormessage = res.error;
                    }
                    else
                    {
                        // The flag is raised as soon as pairing output mode is accepted, before
                        // the wait for the request, so a concurrent WaitForPairing can return
                        // while this call still waits.
                        _confirmsemaphore = true;
                        await _ctapi.GetOutputRequestMessage(waitingTimeInSec * 1000);
                        response = _ctapi.GetResponseMessage();
                        if (response != null)
                        {
                            cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                            CTAPIWsOutputRequest output = JsonSerializer.Deserialize<CTAPIWsOutputRequest>(cmsg.payload.ToString()!)!;
                            if (output.messageType == "pairingRequest")
                            {
                                _requestId = output.requestId!;
                                eingabe = output.message;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _errormessage = e.Message;
            }
            return eingabe;
        }

        /// <summary>
        /// Sends accept or cancel for the stored request id in the stored session. The local status
        /// text is replaced by the notification's reason whenever a response is read, and by the
        /// exception text if a call throws. An error in the notification is also stored for
        /// getErrorMessage.
        /// </summary>
        public async Task<string?> ConfirmPairing(bool cancel, int waitingTimeInSec = 30)
        {
            string? message = null;
            string? response = null;
            try
            {
                if (cancel)
                {
                    await _ctapi.WsOutputResponse(_sessionId, _requestId, "cancel");
                    message += "Pairing Bestätigung wurde unterbrochen.";
                }
                else
                {
                    await _ctapi.WsOutputResponse(_sessionId, _requestId, "accept");
                    message += "Pairing wurde bestätigt.";
                }
                response = _ctapi.GetResponseMessage();
                if (response != null)
                {
                    CTAPIMessage cmsg = JsonSerializer.Deserialize<CTAPIMessage>(response)!;
                    CTAPIWsNotify wsnotify = JsonSerializer.Deserialize<CTAPIWsNotify>(cmsg.payload.ToString()!)!;
                    if (wsnotify.error != null)
                    {
                        _errormessage = wsnotify.error;
                    }
                    message = wsnotify.reason;
                }
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            return message;
        }
    }
}
