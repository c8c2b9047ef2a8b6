/*
 * Runs a remote pairing with a card terminal through one of two vendor pairing helpers, picked by
 * the provider code given to the constructor. PairingRequest opens a session using the admin user
 * read from the parameter store and the given admin PIN. It then sends the pairing request and
 * calls ConfirmPairing, which confirms or cancels the pairing and closes the session in a finally
 * block. The _cancel flag carries the outcome between these steps: a failed open, a null request
 * result or an exception sets it, so the confirmation step cancels. WaitForPairing asks the chosen
 * helper for its result.
 */
using System.ComponentModel.DataAnnotations;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Services;

namespace BRIRENEX.Konnektor.Data
{
    public class RemotePairing
    {
        private readonly TMSContext _context;
        /// <summary>
        /// Timeout passed to both helpers' PairingRequest; its unit is whatever the helpers expect.
        /// </summary>
        private readonly int _timeout = 60;
        /// <summary>
        /// Only this code and the next select a helper; any other provider leaves both helper
        /// fields null.
        /// </summary>
        private readonly string _providerCherry = "DECHY";
        private readonly string _providerWorldline = "INGHC";
        private string _ipaddress = string.Empty;
        private string _provider = "DECHY";
        private string _adminpin = "123456";
        /// <summary>
        /// Set by every failure path in PairingRequest and read by ConfirmPairing. Nothing resets
        /// it, so once it is set, later confirmations on the same instance also cancel.
        /// </summary>
        private bool _cancel = false;

        private OrgaRemotePairing _orgaRemotePairing;
        private CherryRemotePairing _cherryRemotePairing;

        /// <summary>
        /// For an unknown provider no helper is created: PairingRequest only sets _cancel,
        /// WaitForPairing returns null and ConfirmPairing does nothing.
        /// </summary>
        public RemotePairing(TMSContext context, string provider, string ipaddress, string adminpin)
        {
            _context = context;
            _provider = provider;
            _ipaddress = ipaddress;
            _adminpin = adminpin;

            if (_provider == _providerCherry)
            { 
                _cherryRemotePairing = new CherryRemotePairing();
            }

            if (_provider == _providerWorldline)
            { 
                _orgaRemotePairing = new OrgaRemotePairing();
            }
        }

        public async Task PairingRequest()
        {
            try
            {
                // Admin user name for the terminal session, with "admin" passed for both remaining
                // arguments.
                string user = await Parameters.GetParameter(_context, "StandardKtAdminUser", "admin", "admin");

                if (_provider == _providerCherry)
                {
                    var result = await _cherryRemotePairing.PairingOpen(_ipaddress, user, _adminpin);

                    if (result)
                    {
                        try
                        {
                            // A null result counts as a failed request, and the terminal is told
                            // to cancel rather than confirm.
                            if (await _cherryRemotePairing.PairingRequest(_timeout) == null)
                            {
                                _cancel = true;
                            }
                        }
                        catch (Exception)
                        {
                            // The flag is set before the finally block runs, so ConfirmPairing
                            // still cancels and closes the session before the exception moves on
                            // to the outer catch.
                            _cancel = true;
                            throw;
                        }
                        finally
                        {
                            // Runs whether the request succeeded, returned null or threw, so an
                            // opened session is always confirmed or cancelled and then closed.
                            await ConfirmPairing();
                        }
                    }
                    else
                    {
                        // Open failed, so ConfirmPairing is not called and no close follows.
                        _cancel = true;
                    }
                }
                else if (_provider == _providerWorldline)
                {
                    var result = await _orgaRemotePairing.PairingOpen(_ipaddress, user, _adminpin);

                    if (result)
                    {
                        // This path has no try/finally, so if the request throws, ConfirmPairing
                        // and its close are skipped and only the outer catch runs.
                        if (await _orgaRemotePairing.PairingRequest(_timeout) == null)
                        {
                            _cancel = true;
                        }

                        await ConfirmPairing();
                    }
                    else
                    {
                        _cancel = true;
                    }
                }
                else
                {
                    _cancel = true;
                }
            }
            catch (Exception)
            {
                // Marks the pairing cancelled, then passes the exception on to the caller.
                _cancel = true;
                throw;
            }
        }

        /// <summary>
        /// Returns the helper's text result, or null when the provider matched neither code.
        /// </summary>
        public async Task<string?> WaitForPairing()
        {
            string? card = null;

            if (_provider == _providerCherry)
            {
                card = await _cherryRemotePairing.WaitForPairing(30);
            }
            else if (_provider == _providerWorldline)
            {
                card = await _orgaRemotePairing.WaitForPairing(30);
            }

            return card;
        }


        public async Task ConfirmPairing()
        {
            try
            {
                if (_provider == _providerCherry)
                {
                    try
                    {
                        // _cancel decides between confirming and cancelling; the returned value is
                        // not used further.
                        var iccsn = await _cherryRemotePairing.ConfirmPairing(_cancel, 30);
                    }
                    finally
                    {
                        // Closes the session even when confirmation throws.
                        await _cherryRemotePairing.PairingClose();
                    }
                }
                else if (_provider == _providerWorldline)
                {
                    try
                    {
                        var iccsn = await _orgaRemotePairing.ConfirmPairing(_cancel);
                    }
                    finally
                    {
                        await _orgaRemotePairing.PairingClose();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
