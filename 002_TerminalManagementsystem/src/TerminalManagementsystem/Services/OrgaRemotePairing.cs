/*
 * Runs a remote pairing dialog with a card terminal over a secure WebSocket through
 * OrgaCTAPIBibliothek. The expected order is PairingOpen to log in and keep a session id, then
 * PairingRequest to subscribe to dialog notifications and wait for the pairing prompt, then
 * ConfirmPairing to answer it and drop the subscription, and finally PairingClose to log out.
 * WaitForPairing can run alongside PairingRequest, because it only polls the flag that
 * PairingRequest raises. Failures are kept as text in one field, and getErrorMessage hands that
 * text out once, formatting structured errors through ExceptionMessage.
 */
using System;
using System.Threading.Tasks;
using System.Text.Json;
using TerminalManagementsystem.CTAPIBibliothek;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Services
{
    internal class OrgaRemotePairing
    {
        /// <summary>
        /// Replaced by a new client on each PairingOpen call; every other method uses it, so they
        /// need PairingOpen to have run first.
        /// </summary>
        private OrgaCTAPIBibliothek _ctapi;
        /// <summary>
        /// Set from the subscription result in PairingRequest; incoming notifications are matched
        /// against it, and ConfirmPairing cancels it.
        /// </summary>
        private string _subscriptionId;
        /// <summary>
        /// Set only by a successful login; PairingClose logs out only when it is non-null.
        /// </summary>
        private string _sessionId;
        /// <summary>
        /// Taken from the pairing prompt event in PairingRequest and sent back with the answer in
        /// ConfirmPairing.
        /// </summary>
        private string _dialogId;
        /// <summary>
        /// Holds either the raw text of a failure's exception, which may be JSON, or a plain
        /// message; a later failure overwrites an earlier one that has not been read.
        /// </summary>
        private string _errormessage;

        /// <summary>
        /// This flag belongs to one instance. PairingRequest sets it once it has subscribed.
        /// </summary>
        bool _confirmsemaphore;

        /// <summary>
        /// Returns the pending error once and clears it. Valid JSON is deserialized and formatted,
        /// so an exception object with authException error "E" and description "D" becomes "E (D)";
        /// plain text such as "Falsche Subscription!" is not valid JSON and is returned verbatim;
        /// null returns null.
        /// </summary>
        public string getErrorMessage()
        {
            String res;
            if (_errormessage != null && ExceptionMessage.IsValidJson(_errormessage))
            {
                OrgaCTAPIException? error = JsonSerializer.Deserialize<OrgaCTAPIException>(_errormessage);
                _errormessage = null;
                return (ExceptionMessage.GetExceptionString(error));
            }
            else
            {
                res = _errormessage;
                _errormessage = null;
            }
            return res;
        }

        public async Task<bool> PairingOpen(Kartenterminal kartenterminal)
        {
            bool res = false;

            _ctapi = new OrgaCTAPIBibliothek();
            await _ctapi.CreateClient("wss://" + kartenterminal.IpAdresse + ":443", 5000);

            await _ctapi.Login(kartenterminal.Benutzer, kartenterminal.Passwort);

            string? message = _ctapi.GetResponseMessage();
            if (message != null)
            {
                OrgaCTAPIResponseModel? circuitResponse = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);
                if (circuitResponse.failure != null)
                {
                    _errormessage = circuitResponse.failure.exception.ToString();
                }
                else
                {
                    // The result is turned back into JSON text with ToString so that it can be
                    // read as the basic-auth result that carries the session.
                    var circuitResult = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(circuitResponse.response.result.ToString());
                    _sessionId = circuitResult.session.id;
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Does the same as the other overload, but takes the address and credentials directly.
        /// </summary>
        public async Task<bool> PairingOpen(String ipAddress, String benutzer, String passwort)
        {
            bool res = false;

            _ctapi = new OrgaCTAPIBibliothek();
            await _ctapi.CreateClient("wss://" + ipAddress + ":443", 5000);

            await _ctapi.Login(benutzer, passwort);

            string? message = _ctapi.GetResponseMessage();
            if (message != null)
            {
                OrgaCTAPIResponseModel? circuitResponse = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);
                if (circuitResponse.failure != null)
                {
                    _errormessage = circuitResponse.failure.exception.ToString();
                }
                else
                {
                    var circuitResult = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(circuitResponse.response.result.ToString());
                    _sessionId = circuitResult.session.id;
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Sleeps one second before each check, so at least one second always passes. Returns null
        /// once the flag is seen and the timeout text when the count reaches the limit; a limit of
        /// 0 or less stops after the first second with the timeout text.
        /// </summary>
        public async Task<string> WaitForPairing(int maxWaitInSec = 30)
        {
            int sec = 0;
            do
            {
                await Task.Delay(1000);
                sec++;
            } while (_confirmsemaphore != true && sec < maxWaitInSec);

            return ((sec >= maxWaitInSec) ? "Wartezeit wurde überschritten!" : null);
        }

        public async Task PairingClose()
        {
            if (_sessionId != null)
            {
                await _ctapi.Logout(_sessionId);
            }
        }

        /// <summary>
        /// Interrupts a pending GetOutputRequestMessage wait, which makes a running PairingRequest
        /// go on with whatever response message is then available.
        /// </summary>
        public async void PairingCancel()
        {
            _ctapi.CancelOutputRequestMessage();
        }

        /// <summary>
        /// Subscribes for the stored session and waits up to waitingTimeInSec * 1000 ms (60 gives
        /// 60000) for one notification. Returns the prompt text only for a Dialog notification on
        /// this subscription whose purpose is pairingEHealthTerminal; otherwise it returns null.
        /// Exceptions are stored for getErrorMessage and are not thrown.
        /// </summary>
        public async Task<string?> PairingRequest(int waitingTimeInSec = 60)
        {
            string? eingabe = null;
            _confirmsemaphore = false;
            try
            {
                await _ctapi.PairingSubscription(_sessionId);

                string? message = _ctapi.GetResponseMessage();
                OrgaCTAPIResponseModel? circuitResponse = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(message);
                if (circuitResponse.failure != null)
                {
                    _errormessage = circuitResponse.failure.exception.ToString();
                }
                else
                {
                    if (circuitResponse.response != null && circuitResponse.response.result != null)
                    {
                        _subscriptionId = circuitResponse.response.result.ToString();
                        // Raised before the wait rather than after it, so WaitForPairing returns
                        // while this method is still waiting for the prompt.
                        _confirmsemaphore = true;

                        await _ctapi.GetOutputRequestMessage(waitingTimeInSec * 1000);

                        message = _ctapi.GetResponseMessage();
                        if (message != null)
                        {
                            OrgaCTAPINotificationModel? circuitNotification = JsonSerializer.Deserialize<OrgaCTAPINotificationModel>(message);
                            // Notifications from other services or without an event are ignored
                            // without an error, and the result stays null.
                            if (circuitNotification.notification != null && circuitNotification.notification.service == "Dialog" && circuitNotification.notification.Event != null)
                            {
                                if (circuitNotification.notification.subscriptionId == _subscriptionId)
                                {
                                    OrgaCTAPIPairingEventModel? circuitPairingEvent = JsonSerializer.Deserialize<OrgaCTAPIPairingEventModel>(circuitNotification.notification.Event.ToString());
                                    if (circuitPairingEvent != null && circuitPairingEvent.dialogPromptEvent.purpose == "pairingEHealthTerminal")
                                    {
                                        _dialogId = circuitPairingEvent.dialogPromptEvent.dialogId;
                                        eingabe = circuitPairingEvent.dialogPromptEvent.message;
                                    }
                                }
                                else _errormessage = "Falsche Subscription!";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _errormessage = ex.Message;
            }
            return (eingabe);
        }

        /// <summary>
        /// Sends "rejected" when cancel is true and "confirmed" otherwise, both for the stored
        /// session and dialog. Status text is returned only when the answer has no failure and a
        /// null result, and a failure goes to the error field. Exceptions are appended to the
        /// returned text instead of being stored; += on a null string simply yields the added text.
        /// </summary>
        public async Task<string?> ConfirmPairing(bool cancel)
        {
            string? message = null;
            string result = null;

            try
            {
                if (cancel)
                {
                    await _ctapi.PairingEvent(_sessionId, _dialogId, "rejected");

                    result = _ctapi.GetResponseMessage();
                    OrgaCTAPIResponseModel? circuitResponse = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(result);
                    if (circuitResponse.failure != null)
                    {
                        _errormessage = circuitResponse.failure.exception.ToString();
                    }
                    else
                    {
                        if (circuitResponse.response != null && circuitResponse.response.result == null) message += "Pairing Bestätigung wurde unterbrochen.";
                    }
                }
                else
                {
                    await _ctapi.PairingEvent(_sessionId, _dialogId, "confirmed");

                    result = _ctapi.GetResponseMessage();
                    OrgaCTAPIResponseModel? circuitResponse = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(result);
                    if (circuitResponse.failure != null)
                    {
                        _errormessage = circuitResponse.failure.exception.ToString();
                    }
                    else
                    {
                        if (circuitResponse.response != null && circuitResponse.response.result == null) message += "Pairing wurde bestätigt.";
                    }
                }
                // Runs after either answer, even one that failed, so the subscription is dropped
                // in every case that gets this far without an exception.
                await _ctapi.PairingSubscriptionCancellation(_subscriptionId);
                result = _ctapi.GetResponseMessage();
                OrgaCTAPIResponseModel? circuitResponse2 = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(result);
                if (circuitResponse2.failure != null)
                {
                    _errormessage = circuitResponse2.failure.exception.ToString();
                }
            }
            catch (Exception ex)
            {
                message += ex.Message;
            }
            return (message);
        }
    }
}
