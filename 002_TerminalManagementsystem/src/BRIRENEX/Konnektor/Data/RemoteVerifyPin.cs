/*
 * Runs a remote SMC-B PIN verification on a card terminal through one of two vendor helpers,
 * picked by provider code. SMCBAuthentifizierungRequest authenticates with the admin user and
 * admin PIN and requests PIN entry, then calls SetSMCBPin, which sends the SMC-B PIN together with
 * the _cancel flag. Failures are not thrown. Helper error messages and exception messages are
 * stored in _result, and WaitForPinVerify returns that text in place of the helper's own result.
 * The Worldline helper uses a separate open and close around the request and needs the card's
 * ICCSN, while the Cherry helper takes the address and credentials in the request itself.
 */
using System.ComponentModel.DataAnnotations;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Services;

namespace BRIRENEX.Konnektor.Data
{
    public class RemoteVerifyPin
    {
        private readonly TMSContext _context;
        /// <summary>
        /// Timeout for the PIN request on both helpers.
        /// </summary>
        private readonly int _timeout = 10;
        private readonly string _providerCherry = "DECHY";
        private readonly string _providerWorldline = "INGHC";
        private string _ipaddress = string.Empty;
        private string _provider = "DECHY";
        private string _adminpin = "123456";
        private string _smcbpin = "12345678";
        /// <summary>
        /// Replaced by the constructor argument; only the Worldline helper uses it.
        /// </summary>
        private string _iccsn = "80276003600000000000";
        /// <summary>
        /// Set when the request returns null; SetSMCBPin forwards it so the helper can cancel
        /// instead of sending the PIN.
        /// </summary>
        private bool _cancel = false;

        private CherrySmcbRemotePin _cherrySmcbRemotePin;
        private OrgaSmcbRemotePin _orgaSmcbRemotePin;
        /// <summary>
        /// Null means no error so far. A later error overwrites an earlier one, and any value set
        /// here overrides WaitForPinVerify's result.
        /// </summary>
        private string _result;

        public RemoteVerifyPin(TMSContext context, string provider, string ipaddress, string iccsn, string adminpin, string  smcbpin)
        {
            _context = context;
            _provider = provider;
            _ipaddress = ipaddress;
            _adminpin = adminpin;
            _smcbpin = smcbpin;
            _iccsn = iccsn;

            if (_provider == _providerCherry)
            { 
                _cherrySmcbRemotePin = new CherrySmcbRemotePin();
            }

            if (_provider == _providerWorldline)
            { 
                _orgaSmcbRemotePin = new OrgaSmcbRemotePin();
            }
        }

        public async Task SMCBAuthentifizierungRequest()
        {
            try
            {
                string user = await Parameters.GetParameter(_context, "StandardKtAdminUser", "admin", "admin");

                if (_provider == _providerCherry)
                {
                    // A null result is a failure: the error is saved and _cancel is set, but
                    // SetSMCBPin still runs so the helper gets the cancel flag.
                    if (await _cherrySmcbRemotePin.SMCBAuthentifizierungRequest(_ipaddress, user, _adminpin, _timeout) == null)
                    {
                        _result = _cherrySmcbRemotePin.getErrorMessage();
                        _cancel = true;
                    }
                    
                    await SetSMCBPin();
                }
                else if (_provider == _providerWorldline)
                {
                    var result = await _orgaSmcbRemotePin.SMCBAuthentifizierungOpen(_ipaddress, user, _adminpin);

                    if (result)
                    {
                        // Same rule as on the Cherry path, but the request is addressed by the
                        // card's ICCSN.
                        if (await _orgaSmcbRemotePin.SMCBAuthentifizierungRequest(_iccsn, _timeout) == null)
                        {
                            _result = _orgaSmcbRemotePin.getErrorMessage();
                            _cancel = true;
                        }

                        await SetSMCBPin();
                    }
                    else
                    {
                        // Open failed: neither SetSMCBPin nor the close call runs, and _cancel
                        // stays false.
                        _result = _orgaSmcbRemotePin.getErrorMessage();
                    }
                }
                else
                {
                    // Unknown provider: an error text is stored and nothing is thrown.
                    _result = "Der Kartenterminalhersteller konnte nicht identifiziert werden!";
                }
            }
            catch (Exception ex)
            {
                // The exception is turned into a message, which the caller sees only through
                // WaitForPinVerify.
                _result = ex.Message;
            }
        }

        /// <summary>
        /// The delay is passed to the helper unchanged; an unknown provider leaves verify null.
        /// </summary>
        public async Task<string?> WaitForPinVerify(int waitForPinVerifyDelay)
        {
            string? verify = null;

            if (_provider == _providerCherry)
            {
                verify = await _cherrySmcbRemotePin.WaitForPinVerify(waitForPinVerifyDelay);
            }
            else if (_provider == _providerWorldline)
            {
                verify = await _orgaSmcbRemotePin.WaitForPinVerify(waitForPinVerifyDelay);
            }
            
            // A stored error wins over the helper's answer. For example, if the request returned
            // null, this returns the saved error message even when the helper returns text.
            if (_result != null)           
            { 
                verify = _result; 
            }

            return verify;
        }

        public async Task SetSMCBPin()
        {
            try
            {
                if (_provider == _providerCherry)
                {
                    // May overwrite an error message saved during the request step.
                    if (await _cherrySmcbRemotePin.SetSMCBPin(_smcbpin, _cancel) == null)
                    {
                        _result = _cherrySmcbRemotePin.getErrorMessage();
                    }
                }
                else if (_provider == _providerWorldline)
                {
                    if (await _orgaSmcbRemotePin.SetSMCBPin(_smcbpin, _iccsn, _cancel) == null)
                    {
                        _result = _orgaSmcbRemotePin.getErrorMessage();
                    }

                    // Runs whether SetSMCBPin returned null or not; if SetSMCBPin throws, the
                    // catch below stores the message and this close is skipped.
                    await _orgaSmcbRemotePin.SMCBAuthentifizierungClose();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are stored as text, matching the request method.
                _result = ex.Message;
            }
        }
    }
}
