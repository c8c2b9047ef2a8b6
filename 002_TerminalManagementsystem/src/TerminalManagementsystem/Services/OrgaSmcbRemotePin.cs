/*
 * Turns the terminal's structured exceptions into readable text, and runs a remote PIN entry for a
 * card identified by its ICCSN. OrgaSmcbRemotePin follows the same flow as the pairing class: log
 * in to keep a session id, subscribe to PIN verification notifications for the card, wait for the
 * terminal's prompt, then send the PIN or abort, cancel the subscription, and log out. A flag
 * raised after the subscription lets WaitForPinVerify return while the request is still waiting.
 * Errors are kept as text, and getErrorMessage formats JSON errors through ExceptionMessage's two
 * helpers.
 */
using System;
using System.Threading.Tasks;
using System.Text.Json;
using TerminalManagementsystem.CTAPIBibliothek;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Services
{
    /// <summary>
    /// Shared by the getErrorMessage methods of both service classes.
    /// </summary>
    static class ExceptionMessage
    {
        /// <summary>
        /// Treats text as JSON only if JsonDocument.Parse succeeds. Only JsonException is caught,
        /// so callers check for null before calling.
        /// </summary>
        public static bool IsValidJson(string jsonString)
        {
            try
            {
                JsonDocument.Parse(jsonString);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// The first non-null exception kind in the listed order decides the text; later kinds are
        /// ignored. Null input returns null, and an object with no known kind falls back to its
        /// ToString.
        /// </summary>
        public static string GetExceptionString(OrgaCTAPIException error)
        {
            string circuitError = null;
            if (error != null)
            {
                // Kinds with an error code give "code (description)"; the kinds further down use
                // only their description.
                if (error.authException != null) circuitError = error.authException.error + " (" + error.authException.description + ")";
                else if (error.rpcException != null) circuitError = error.rpcException.error + " (" + error.rpcException.description + ")";
                else if (error.pairingException != null) circuitError = error.pairingException.error + " (" + error.pairingException.description + ")";
                else if (error.updateException != null) circuitError = error.updateException.error + " (" + error.updateException.description + ")";
                else if (error.unexpectedRequestException != null) circuitError = error.unexpectedRequestException.description;
                else if (error.pinException != null)
                {
                    circuitError = error.pinException.error + " (" + error.pinException.description + ")";
                    // For example, error "E", description "D" and 2 attempts left give "E (D),
                    // Verbleibende Versuche=2".
                    if (error.pinException.attemptsRemaining != null) circuitError += ", Verbleibende Versuche=" + error.pinException.attemptsRemaining;
                }
                else if (error.cardCommunicationException != null) circuitError = error.cardCommunicationException.description;
                else if (error.invalidArgumentException != null) circuitError = error.invalidArgumentException.description;
                else if (error.invalidIccsnException != null) circuitError = error.invalidIccsnException.description;
                else if (error.accessDeniedException != null) circuitError = error.accessDeniedException.description;
                else if (error.timeoutException != null) circuitError = error.timeoutException.description;
                else if (error.subscriptionException != null) circuitError = error.subscriptionException.description;
                else if (error.invalidPropertiesException != null)
                {
                    // The text starts as null, so the first entry begins the string and each entry
                    // ends with "; ". An empty list leaves the result null.
                    foreach (var exception in error.invalidPropertiesException.invalidProperties)
                    {
                        circuitError += "PropertyId=" + exception.propertyId + ", Invalider Wert=" + exception.invalidValue + " (" + exception.issue + "); ";
                    }
                }
                else circuitError = error.ToString();
            }
            return circuitError;
        }
    }

    internal class OrgaSmcbRemotePin
    {
        /// <summary>
        /// Created anew by each SMCBAuthentifizierungOpen call, which every other method depends
        /// on.
        /// </summary>
        private OrgaCTAPIBibliothek _ctapi;
        /// <summary>
        /// Comes from the PIN verification subscription; it is used to match notifications and is
        /// cancelled in SetSMCBPin.
        /// </summary>
        private string _subscriptionId;
        /// <summary>
        /// Set only by a successful login, and used by the request, the PIN answer and the logout.
        /// </summary>
        private string _sessionId;
        /// <summary>
        /// Holds either raw exception text, possibly JSON, or a plain message until getErrorMessage
        /// reads and clears it.
        /// </summary>
        private string _errormessage;

        /// <summary>
        /// This flag belongs to one instance, so only its own request releases WaitForPinVerify.
        /// </summary>
        bool _pinsemaphore;

        /// <summary>
        /// Hands out the pending error once: JSON is formatted through ExceptionMessage, other text
        /// is returned as is, and the field is cleared either way.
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

        public async Task<bool> SMCBAuthentifizierungOpen(Kartenterminal kartenterminal)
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
                    var circuitResult = JsonSerializer.Deserialize<OrgaCTAPIResultBasicAuth>(circuitResponse.response.result.ToString());
                    _sessionId = circuitResult.session.id;
                    
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// The check limit is fixed at 10; the parameter only adds a pause at the end. After a
        /// first one-second pause it checks the flag once a second, then always waits
        /// waitForPinVerifyDelay ms. For example, if the flag is raised 2.5 s after the call, the
        /// checks at 2 s and 3 s give sec 1 (flag not yet set) and sec 2 (flag set); the method
        /// then pauses for the delay and returns null. If the flag is never raised, it returns the
        /// timeout text after about 11 s plus the delay.
        /// </summary>
        public async Task<string> WaitForPinVerify(int waitForPinVerifyDelay)
        {
            int sec = 0;
            int wait = 10;

            await Task.Delay(1000);
            do
            {
                await Task.Delay(1000);
                sec++;
            } while (_pinsemaphore != true && sec < wait);

            await Task.Delay(waitForPinVerifyDelay);

            return ((sec >= wait) ? "Wartezeit wurde überschritten!" : null);
        }

        /// <summary>
        /// Does the same as the other overload, but takes the address and credentials directly.
        /// </summary>
        public async Task<bool> SMCBAuthentifizierungOpen(string ipAddress, string benutzer, string passwort)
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
        /// Logs out only if a login stored a session id.
        /// </summary>
        public async Task SMCBAuthentifizierungClose()
        {
            if (_sessionId != null)
            {
                await _ctapi.Logout(_sessionId);
            }
        }

        /// <summary>
        /// Interrupts a pending GetOutputRequestMessage wait, so a running request goes on with
        /// whatever response is then available.
        /// </summary>
        public async void SMCBAuthentifizierungCancel()
        {
            _ctapi.CancelOutputRequestMessage();
        }

        /// <summary>
        /// Subscribes to PIN verification for the card and waits up to waitingTimeInSec * 1000 ms
        /// (300 gives 300000) for one notification. The dialog text is returned only for a
        /// Smartcard notification on this subscription; there is no further check on the event's
        /// purpose. Other outcomes return null, and exceptions are stored rather than thrown.
        /// </summary>
        public async Task<string?> SMCBAuthentifizierungRequest(string iccsn, int waitingTimeInSec = 300)
        {
            string? eingabe = null;
            _pinsemaphore = false;
            try
            {
                await _ctapi.PinVerificationSubscription(_sessionId, iccsn);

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
                        // Raised before the long wait, so WaitForPinVerify can return while this
                        // method still waits for the terminal's prompt.
                        _pinsemaphore = true;

                        await _ctapi.GetOutputRequestMessage(waitingTimeInSec * 1000);

                        message = _ctapi.GetResponseMessage();
                        if (message != null)
                        {
                            OrgaCTAPINotificationModel? circuitNotification = JsonSerializer.Deserialize<OrgaCTAPINotificationModel>(message);
                            if (circuitNotification.notification != null && circuitNotification.notification.service == "Smartcard" && circuitNotification.notification.Event != null)
                            {
                                // A notification for another subscription records an error text
                                // and leaves the result null.
                                if (circuitNotification.notification.subscriptionId == _subscriptionId)
                                {
                                    OrgaCTAPIPinVerificationEventModel? circuitPinVerificationEvent = JsonSerializer.Deserialize<OrgaCTAPIPinVerificationEventModel>(circuitNotification.notification.Event.ToString());
                                    eingabe = circuitPinVerificationEvent.pinVerificationEvent.dialogMsg;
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
        /// Aborts the verification when cancel is true; otherwise it sends the PIN. Both use the
        /// key "SMCB-PIN" and the iccsn given here. Status text is returned only for a response
        /// with no failure and a null result, and failures go to the error field.
        /// </summary>
        public async Task<string?> SetSMCBPin(string pin, string iccsn, bool cancel)
        {
            string? message = null;
            string result = null;

            try
            {
                if (cancel)
                {
                    await _ctapi.AbortPinVerification(_sessionId, iccsn, "SMCB-PIN");

                    result = _ctapi.GetResponseMessage();
                    OrgaCTAPIResponseModel? circuitResponse = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(result);
                    if (circuitResponse.failure != null)
                    {
                        _errormessage = circuitResponse.failure.exception.ToString();
                    }
                    else
                    {
                        if (circuitResponse.response != null && circuitResponse.response.result == null) message += "PINVerify wurde unterbrochen.";
                    }
                }
                else
                {
                    await _ctapi.PinVerifyEvent(_sessionId, iccsn, "SMCB-PIN", pin);

                    result = _ctapi.GetResponseMessage();
                    OrgaCTAPIResponseModel? circuitResponse = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(result);
                    if (circuitResponse.failure != null)
                    {
                        _errormessage = circuitResponse.failure.exception.ToString();
                    }
                    else
                    {
                        if (circuitResponse.response != null && circuitResponse.response.result == null) message += "PIN wurde an das Kartenterminal übertragen.";
                    }
                }
                // Runs after either branch, even one whose answer failed, so the subscription is
                // released as long as no exception occurred first.
                await _ctapi.PinVerificationSubscriptionCancellation(_subscriptionId);
                result = _ctapi.GetResponseMessage();
                OrgaCTAPIResponseModel? circuitResponse2 = JsonSerializer.Deserialize<OrgaCTAPIResponseModel>(result);
                if (circuitResponse2.failure != null)
                {
                    _errormessage = circuitResponse2.failure.exception.ToString();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are appended to the returned text instead of going to the error
                // field, so callers check both the result and getErrorMessage.
                message += ex.Message;
            }
            return (message);
        }
    }
}
