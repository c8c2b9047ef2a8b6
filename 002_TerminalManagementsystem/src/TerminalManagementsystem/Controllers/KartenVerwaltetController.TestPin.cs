/*
 * Looks up a connector card by ICCSN and a comma-separated mandant, client system and workplace
 * context, and finds the card's connector's CardService 8.1.2 endpoint and client credentials in
 * the database. It then sends a ChangePin request through OperatePIN. The response becomes either
 * an error string joined from the error trace or a result text. When remaining tries are reported,
 * the card's PinStatus is saved; on a plain OK without tries, the managed card's stored PIN is
 * cleared. Every path ends in the same JSON shape with errormessage, message and pinstatus.
 */
using CardService;
using KMMS.Connected_Services;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MimeKit;
using QRCoder;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BRIRENEX.Konnektor.Controllers;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KartenVerwaltetController : Controller
    {
        /// <summary>
        /// Reads the PIN status of one card through the connector's card service; pintype is used
        /// only for HBA cards, and all failures are reported in the JSON rather than thrown.
        /// </summary>
        public async Task<JsonResult> TestPin(string iccsn, string kontext, string pintype = null)
        {
            string? returns = null;
            string? text = null;
            string? objekt = null;
            if (iccsn != null && kontext != null)
            {
                try
                {
                    // kontext must hold at least three parts in the order mandant, client system,
                    // workplace, e.g. "M1,CS1,W1"; extra parts are ignored, and fewer make ktxt[2]
                    // throw, which the outer catch turns into errormessage.
                    var ktxt = kontext.Split(",");
                    KonnektorKarte? konnektorKarte = await _context.KonnektorKarte
                        .Include(k => k.KonnektorKontext)
                        .Include(k => k.KonnektorKontext.Konnektor)
                        .Where(k => k.ICCSN == iccsn)
                        .Where(k => k.KonnektorKontext.MandantId == ktxt[0])
                        .Where(k => k.KonnektorKontext.ClientSystemId == ktxt[1])
                        .Where(k => k.KonnektorKontext.WorkplaceId == ktxt[2])
                        .FirstOrDefaultAsync();

                    if (konnektorKarte != null)
                    {
                        // Only a CardService entry with version exactly "8.1.2" for the card's
                        // connector is used; any other version leaves s null and leads to the
                        // "could not be determined" message.
                        KonnektorServiceVersion? s = await _context.KonnektorServiceVersion
                            .Include(s => s.KonnektorServiceInfo)
                            .Where(s => s.KonnektorServiceInfo.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId)
                            .Where(s => s.KonnektorServiceInfo.ServiceName == "CardService")
                            .Where(s => s.Version == "8.1.2")
                            .FirstOrDefaultAsync();

                        string? endpoint = null;
                        if (s != null)
                        {
                            // The plain endpoint wins over the TLS endpoint when both are set; if
                            // both are null the service counts as not found.
                            endpoint = (s.Endpoint != null) ? s.Endpoint : s.EndpointTLS;
                        }
                        else { endpoint = null; }
                        if (endpoint != null)
                        {
                            string? pinTyp = null;
                            string? ClientUserId = null;
                            // The card type picks the PIN type; an unlisted type leaves pinTyp and
                            // ClientUserId null and the request is still sent with them unset.
                            switch (konnektorKarte.CardType)
                            {
                                case "EGK":
                                    pinTyp = "PIN.CH";
                                    break;
                                case "HBA":
                                    // HBA is the only case that honours the caller's pintype,
                                    // falling back to PIN.CH, and it also sets a user id, e.g.
                                    // ICCSN "123" gives "TMS123".
                                    pinTyp = (pintype != null) ? pintype : "PIN.CH";
                                    ClientUserId = "TMS" + konnektorKarte.ICCSN;
                                    break;
                                case "SMCB":
                                    pinTyp = "PIN.SMC";
                                    break;
                            }
                            // erstelle ChangePin
                            ChangePin changePin = new ChangePin
                            {
                                CardHandle = konnektorKarte.CardHandle,
                                PinTyp = pinTyp,
                            };
                            changePin.Context = new ContextType
                            {
                                MandantId = konnektorKarte.KonnektorKontext.MandantId,
                                ClientSystemId = konnektorKarte.KonnektorKontext.ClientSystemId,
                                WorkplaceId = konnektorKarte.KonnektorKontext.WorkplaceId,
                                UserId = ClientUserId,
                            };

                            X509Certificate2? konnektorcertChange = null;
                            // The connector certificate is stored as Base64; invalid Base64 throws
                            // here and is caught by the outer catch, while null passes a null
                            // certificate on.
                            if (konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert != null)
                            {
                                konnektorcertChange = new X509Certificate2(Convert.FromBase64String(konnektorKarte.KonnektorKontext.Konnektor.KonnektorCert));
                            }

                            // Client credentials come from the first connection row matching both
                            // connector and client system; without one, certificate, user and
                            // password all stay null.
                            KonnektorClientConnection? kcc = await _context.KonnektorClientConnection
                                .Where(k => k.KonnektorId == konnektorKarte.KonnektorKontext.KonnektorId)
                                .Where(k => k.ClientSystemId == konnektorKarte.KonnektorKontext.ClientSystemId)
                                .FirstOrDefaultAsync();
                            X509Certificate2? clientcert = null;
                            string? clientuser = null;
                            string? clientPasswort = null;
                            if (kcc != null)
                            {
                                if (kcc.ClientCert != null)
                                {
                                    clientcert = new X509Certificate2(Convert.FromBase64String(kcc.ClientCert));
                                }
                                clientuser = kcc.ClientUser;
                                clientPasswort = kcc.ClientPasswort;
                            }

                            try
                            {
                                // Any exception from the call or the later saves is caught below,
                                // and its innermost message becomes errormessage.
                                var changePinResponse = await new OperatePIN(_context).ChangePin(endpoint, changePin, konnektorcertChange, clientcert, clientuser, clientPasswort, 100000);
                                var status = changePinResponse.Status;
                                if (status.Error != null)
                                {
                                    returns = string.Empty;
                                    // Error texts are joined with " | ", e.g. traces "A" and "B"
                                    // give "A | B"; an empty trace list leaves errormessage as an
                                    // empty string rather than null.
                                    foreach (ErrorTrace et in status.Error.Trace)
                                    {
                                        returns += et.ErrorText;
                                        if (et != status.Error.Trace.Last())
                                        {
                                            returns += " | ";
                                        }
                                    }
                                }
                                else
                                {
                                    var result = changePinResponse.PinResult.ToString();
                                    var status2 = changePinResponse.LeftTries;
                                    // With LeftTries present, a REJECTED result is saved as
                                    // "VERIFIABLE (Versuche=2)" for two tries left, and any other
                                    // result is saved unchanged as the card's PinStatus.
                                    if (status2 != null)
                                    {
                                        text = $"Ergebnis {konnektorKarte.CardType} {iccsn} => {result}, Anzahl der restlichen Versuche => {status2}";
                                        konnektorKarte.PinStatus = (result == "REJECTED") ? $"VERIFIABLE (Versuche={status2})" : result;
                                        _context.KonnektorKarte.Update(konnektorKarte);
                                        await _context.SaveChangesAsync();
                                    }
                                    else
                                    {
                                        text = $"Ergebnis {konnektorKarte.CardType} {iccsn} => {result}";
                                        // The comparison ignores case; only the first managed card
                                        // with this ICCSN has its stored PIN cleared, and nothing
                                        // happens if none exists.
                                        if (result.ToLower() == "ok")
                                        {
                                            KarteVerwaltet? karte = await _context.KarteVerwaltet
                                                .Where(k=>k.ICCSN == iccsn)
                                                .FirstOrDefaultAsync();
                                            if (karte != null)
                                            {
                                                karte.KartenPin = null;
                                                _context.KarteVerwaltet.Update(karte);
                                                await _context.SaveChangesAsync();
                                            }
                                        }
                                    }
                                    // When LeftTries was null, this is the PinStatus already
                                    // stored, since that branch does not change it.
                                    objekt = konnektorKarte.PinStatus;
                                }
                            }
                            catch (Exception ex) { returns = ex.GetBaseException().Message; }

                            changePin = null;
                            konnektorcertChange = null;
                        }
                        else
                        {
                            // Reached when no matching 8.1.2 CardService exists or it has neither
                            // endpoint.
                            returns = $"Der Kartenservice konnte zum Konnektor \"{konnektorKarte.KonnektorKontext.Konnektor.Bezeichnung}\" nicht bestimmt werden.";
                        }
                        endpoint = null;
                    }
                    else
                    {
                        // No card matched both the ICCSN and all three context parts.
                        returns = $"Die Karte mit der ICCSN={iccsn} wurde nicht als Konnektorkarte gefunden.";
                    }
                    konnektorKarte = null;
                }
                catch (Exception ex)
                {
                    // Catches failures outside the service call, such as a too-short context, a
                    // failed query or an invalid certificate string.
                    returns = ex.GetBaseException().Message;
                }
            }
            else
            {
                // Only null is rejected here; empty strings pass this check and fail later in the
                // lookup.
                returns = $"ICCSN oder Aufrufkontext wurden nicht angegeben.";
            }




            // Property names are lowercase as written; errormessage is null on success and message
            // is null on error paths, unless a save throws after message was set.
            return Json(new { errormessage = returns, message = text, pinstatus = objekt });
        }
    }
}
