/*
 * Checks the PIN of a card known to a connector and reports the outcome as JSON. When remotePin is
 * set, a remote SMC-B authentication is started in the background first. If waiting for it yields
 * a message, that message ends the request. Otherwise the card is looked up by ICCSN and context,
 * and the connector's CardService endpoint is chosen. The card type then picks the PIN type, and
 * VerifyPin is called with the connector certificate and the client system's stored credentials.
 * The result is written back as the card's PinStatus, and for a verified SMC-B the entered PIN is
 * also kept in KarteVerwaltet.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Org.BouncyCastle.Cms;
using System.Security.Cryptography.X509Certificates;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KartenVerwaltetController : Controller
    {
        #region Operation

        /// <summary>
        /// Every outcome lands in one of the locals below and is returned in a single JSON object;
        /// which of errormessage, hint or message is set tells the caller which branch ended the
        /// request.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> Verify(string provider, string ipAddress, string iccsn, string kontext, bool remotePin, string? passwort, string? smcbPin)
        {
            string? errorMessage = null;
            string? hint = null;
            string? message = null;
            string? pinStatus = null;
            string? mandantId = null;
            string? clientSystemId = null;

            try
            {
                // Both iccsn and kontext are required; if either is missing only errorMessage is
                // set and no database or connector call is made.
                if (iccsn != null && kontext != null)
                {
                    if (remotePin)
                    {
                        // With remotePin both passwords must be given; a missing one sets hint,
                        // which also skips the direct verification further down.
                        if (passwort == null)
                        {
                            hint = "Bitte geben Sie das Passwort für das Kartenterminal an!";
                        }
                        else if (smcbPin == null)
                        {
                            hint = "Bitte geben Sie das Passwort für die SMC-B an!";
                        }
                        else
                        {
                            // The wait value comes from the stored parameter WaitForPinVerifyDelay
                            // with "1000" as fallback and must parse as an int, otherwise
                            // int.Parse throws into the outer catch.
                            var warte = await TerminalManagementsystem.Data.Parameters.GetParameter(_context, "WaitForPinVerifyDelay", "1000", "1000");

                            RemoteVerifyPin remotePinVerify = new RemoteVerifyPin(_context, provider, ipAddress, iccsn, passwort, smcbPin);
                            // The authentication request runs unawaited on the thread pool and its
                            // task is discarded, so only what WaitForPinVerify returns reaches the
                            // response.
                            _ = Task.Run(() => remotePinVerify.SMCBAuthentifizierungRequest());
                            message = await remotePinVerify.WaitForPinVerify(int.Parse(warte));
                        }
                    }

                    // A message from the remote path ends the request; a null message, or no
                    // remote path at all, falls through to a direct VerifyPin at the connector.
                    if (message == null && hint == null)
                    {
                        // kontext is expected as MandantId,ClientSystemId,WorkplaceId, e.g.
                        // "M1,CS1,WP1" gives ktxt[0]="M1"; parts after the third are ignored, and
                        // fewer than three make the index throw, which the outer catch reports.
                        var ktxt = kontext.Split(",");

                        var konnektorKarte = await _context.KonnektorKarte
                            .Include(k => k.KonnektorKontext)
                            .Include(k => k.KonnektorKontext.Konnektor)
                            .Where(k => k.ICCSN == iccsn)
                            .Where(k => k.KonnektorKontext.MandantId == ktxt[0])
                            .Where(k => k.KonnektorKontext.ClientSystemId == ktxt[1])
                            .Where(k => k.KonnektorKontext.WorkplaceId == ktxt[2])
                            .FirstOrDefaultAsync();

                        if (konnektorKarte != null)
                        {
                            // Tenant and client system are returned to the caller even when the
                            // verification afterwards fails.
                            mandantId = konnektorKarte.KonnektorKontext.MandantId;
                            clientSystemId = konnektorKarte.KonnektorKontext.ClientSystemId;

                            // Only this connector's CardService entry with version exactly "8.1.2"
                            // is used; no other version is tried.
                            var cs = await _context.KonnektorServiceVersion
                                .Include(s => s.KonnektorServiceInfo)
                                .Where(s => s.KonnektorServiceInfo.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId)
                                .Where(s => s.KonnektorServiceInfo.ServiceName == "CardService")
                                .Where(s => s.Version == "8.1.2")
                                .FirstOrDefaultAsync();

                            string? serviceUrl = null;
                            if (cs != null)
                            {
                                // The plain Endpoint wins, and EndpointTLS is used only when
                                // Endpoint is null.
                                if (cs.Endpoint != null) serviceUrl = cs.Endpoint; else serviceUrl = cs.EndpointTLS;
                            }

                            if (serviceUrl != null)
                            {
                                string? user1 = null;
                                string? user2 = null;

                                // eGK and HBA use PIN.CH and SMC-B uses PIN.SMC; the HBA also gets
                                // a UserId of "TMS" plus its ICCSN, e.g. ICCSN "123" gives
                                // "TMS123". Any other card type leaves PinTyp and UserId null.
                                switch (konnektorKarte.CardType)
                                {
                                    case "EGK":
                                        user1 = "PIN.CH";
                                        break;
                                    case "HBA":
                                        user1 = "PIN.CH";
                                        user2 = "TMS" + konnektorKarte.ICCSN;
                                        break;
                                    case "SMCB":
                                        user1 = "PIN.SMC";
                                        break;
                                }

                                CardService.VerifyPin? pinVerify = new CardService.VerifyPin()
                                {
                                    CardHandle = konnektorKarte.CardHandle,
                                    PinTyp = user1,
                                    Context = new CardService.ContextType() { MandantId = konnektorKarte.KonnektorKontext.MandantId, ClientSystemId = konnektorKarte.KonnektorKontext.ClientSystemId, WorkplaceId = konnektorKarte.KonnektorKontext.WorkplaceId, UserId = user2 }
                                };

                                // kc holds the connector's own certificate, decoded from the
                                // Base64 stored on the Konnektor; without one, null is passed on.
                                X509Certificate2? kc = null;
                                if (konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert != null)
                                {
                                    kc = new X509Certificate2(Convert.FromBase64String(konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert));
                                }

                                // Client certificate, user and password come from the connection
                                // entry for this connector and client system; if there is none,
                                // all three stay null.
                                var connection = await _context.KonnektorClientConnection.Where(k => k.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId).Where(k => k.ClientSystemId == konnektorKarte.KonnektorKontext.ClientSystemId).FirstOrDefaultAsync();
                                X509Certificate2? certificate = null;
                                string? user = null;
                                string? pass = null;
                                if (connection != null)
                                {
                                    if (connection.ClientCert != null)
                                    {
                                        certificate = new X509Certificate2(Convert.FromBase64String(connection.ClientCert));
                                    }
                                    user = connection.ClientUser;
                                    pass = connection.ClientPasswort;
                                }

                                try
                                {
                                    KMMS.Connected_Services.OperatePIN ops = new KMMS.Connected_Services.OperatePIN(_context);
                                    // Exceptions from the connector call are caught just below, so
                                    // no PinStatus is written and only errorMessage is set.
                                    var resp = await ops.VerifyPin(serviceUrl, pinVerify, kc, certificate, user, pass, 100000);
                                    if (resp.Status.Error != null)
                                    {
                                        // The connector's error trace is joined with " | ", e.g.
                                        // texts A, B, C give "A | B | C"; the separator check
                                        // compares each entry with Last() by reference.
                                        errorMessage = string.Empty;
                                        foreach (var err in resp.Status.Error.Trace)
                                        {
                                            errorMessage += err.ErrorText;
                                            if (err != resp.Status.Error.Trace.Last()) errorMessage += " | ";
                                        }
                                    }
                                    else
                                    {
                                        string? status = resp.PinResult.ToString();

                                        // LeftTries is present when the card reports remaining
                                        // attempts: REJECTED with 2 left stores PinStatus
                                        // "VERIFIABLE (Versuche=2)", and any other status is
                                        // stored as it is.
                                        var left = resp.LeftTries;
                                        if (left != null)
                                        {
                                            message = $"Ergebnis {konnektorKarte.CardType} {iccsn} für Kontext={kontext} => {status}, Anzahl der restlichen Versuche => {left}";
                                            konnektorKarte.PinStatus = status == "REJECTED" ? "VERIFIABLE (Versuche=" + left + ")" : status;
                                            _context.KonnektorKarte.Update(konnektorKarte);
                                            await _context.SaveChangesAsync();
                                        }
                                        else
                                        {
                                            // The message shows VERIFIED only for exactly "OK",
                                            // while the checks below compare the lower-cased
                                            // status, so "ok" is also stored as VERIFIED.
                                            message = $"Ergebnis {konnektorKarte.CardType} {iccsn} für Kontext={kontext} => {(status == "OK" ? "VERIFIED" : status)}";
                                            if (status.ToLower() == "ok")
                                            {
                                                var kartenVerwaltet = await _context.KarteVerwaltet.Where(k => k.ICCSN == iccsn).FirstOrDefaultAsync();
                                                // The entered smcbPin is stored on the managed card
                                                // only for an SMC-B that verified OK and has a
                                                // KarteVerwaltet entry with this ICCSN; it is saved
                                                // before the PinStatus update, in its own
                                                // SaveChangesAsync.
                                                if (kartenVerwaltet != null && smcbPin != null && konnektorKarte.CardType == "SMCB")
                                                {
                                                    kartenVerwaltet.KartenPin = smcbPin;
                                                    _context.KarteVerwaltet.Update(kartenVerwaltet);
                                                    await _context.SaveChangesAsync();
                                                }
                                            }

                                            konnektorKarte.PinStatus = status.ToLower() == "ok" ? "VERIFIED" : status;
                                            _context.KonnektorKarte.Update(konnektorKarte);
                                            await _context.SaveChangesAsync();
                                        }
                                        pinStatus = konnektorKarte.PinStatus;

                                        status = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // GetBaseException reports the innermost exception's message
                                    // instead of the wrapper's.
                                    errorMessage = ex.GetBaseException().Message;
                                }

                                pinVerify = null;
                                kc = null;
                            }
                            else
                            {
                                // Without a CardService endpoint no call is tried, and the error
                                // names the connector by its Bezeichnung.
                                errorMessage = "Der Kartenservice konnte zum Konnektor \"" + konnektorKarte.KonnektorKontext.Konnektor.Bezeichnung + "\" nicht bestimmt werden.";
                            }

                            serviceUrl = null;
                        }
                        else
                        {
                            errorMessage = "Die Karte mit der ICCSN=" + iccsn + " wurde nicht als Konnektorkarte gefunden.";
                        }

                        konnektorKarte = null;
                    }
                }
                else
                {
                    errorMessage = "ICCSN oder Aufrufkontext wurden nicht angegeben.";
                }
            }
            catch (Exception exc)
            {
                errorMessage = exc.GetBaseException().Message;
            }

            // The JSON keys are lower-case. pinstatus is set only after a successful status write,
            // while mandantid and clientsystemid are set whenever the card was found.
            return Json(new { errormessage = errorMessage, hint, message, pinstatus = pinStatus, mandantid = mandantId, clientsystemid = clientSystemId });
        }

        #endregion
    }
}
