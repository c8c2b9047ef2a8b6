/*
 * Checks whether a PIN verification can run for a card, identified by its ICCSN and a
 * comma-separated connector context, and returns a JSON result. It follows a chain of lookups:
 * card to CtId, then CtId plus context to a connector card terminal, then that terminal's MAC
 * address to a boarding entry, then the terminal to its product vendor ID. A missing link in the
 * chain, or an unlicensed boarding entry, sets a German error message instead of continuing. The
 * JSON always carries four fields, and any field that was not set is null.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KartenVerwaltetController : Controller
    {
        /// <summary>
        /// Both iccsn and kontext must be non-null, or only the fixed error message is returned;
        /// remotePin affects nothing but the wording of the success message.
        /// </summary>
        public async Task<JsonResult> AuthenticateVerifyPin(string iccsn, string kontext, bool remotePin)
        {
            string? errormessage = null;
            string? message = null;
            string? ipaddress = null;
            string? provider = null;

            if (iccsn != null && kontext != null)
            {
                try
                {
                    // The context is expected as mandant, client system, workplace, connector id,
                    // for example "M1,CS1,WP1,5". Fewer than four parts, or a non-numeric fourth
                    // part, throws, and the catch below turns that into errormessage.
                    string[] ktxt = kontext.Split(",");

                    // Takes the CtId of the first matching card row, with no ordering if the ICCSN
                    // appears more than once.
                    string? ctid = await _context.KonnektorKarte.Where(k => k.ICCSN == iccsn).Select(k => k.CtId).FirstOrDefaultAsync();
                    if (ctid != null)
                    {
                        // The terminal must match all four context values and the card's CtId.
                        KonnektorKartenterminal? konnektorKartenterminal = await _context.KonnektorKartenterminal.Include(k => k.KonnektorKontext).Where(k => k.KonnektorKontext.KonnektorId == int.Parse(ktxt[3]))
                                                                                                                                                              .Where(k => k.KonnektorKontext.MandantId == ktxt[0])
                                                                                                                                                              .Where(k => k.KonnektorKontext.ClientSystemId == ktxt[1])
                                                                                                                                                              .Where(k => k.KonnektorKontext.WorkplaceId == ktxt[2])
                                                                                                                                                              .Where(k => k.CtId == ctid).FirstOrDefaultAsync();

                        if (konnektorKartenterminal != null)
                        {
                            // The terminal's MAC address is compared case-insensitively against
                            // both MAC columns of a boarding entry.
                            Boarding? boarding = await _context.Boarding.Where(kt => (kt.MacAdresse.ToLower() == konnektorKartenterminal.MACAddress.ToLower() || kt.NetworkMacAdresse.ToLower() == konnektorKartenterminal.MACAddress.ToLower())).FirstOrDefaultAsync();

                            if (boarding != null)
                            {
                                if (boarding.licensed)
                                {
                                    if (remotePin)
                                    {
                                        // The remote wording names the boarding entry's SICCT name
                                        // and IP address; the local wording asks for PIN entry at
                                        // the workplace's terminal.
                                        message = $"Der VerifyPIN-Vorgang wird für die Karte mit der ICCSN={iccsn} über das<br/>Kartenterminal \"{boarding.SICCTName}\" mit der IP-Adresse={boarding.IpAdresse} durchgeführt.<br/>Bitte warten...";
                                    }
                                    else
                                    {
                                        message = $"Der VerifyPIN-Vorgang wird für die Karte mit der ICCSN={iccsn} über das <br/>für diesen Arbeitsplatz eingestellten Kartenterminal durchgeführt.<br/>Geben Sie am Kartenterminal die PIN ein...";
                                    }

                                    ipaddress = boarding.IpAdresse;

                                    // FirstAsync throws if the terminal has no product info row.
                                    // The catch then sets errormessage, while message and
                                    // ipaddress keep the values already assigned above.
                                    string produktvendorid = await _context.KonnektorKartenterminalProduktInfo.Include(p => p.KonnektorKartenterminal)
                                                                                                               .Where(p => p.KonnektorKartenterminal.KonnektorKartenterminalId == konnektorKartenterminal.KonnektorKartenterminalId)
                                                                                                               .Select(p => p.ProductVendorID)
                                                                                                               .FirstAsync();

                                    provider = produktvendorid;
                                }
                                else
                                {
                                    errormessage = $"Das Kartenterminal {boarding.SICCTName} ist nicht lizensiert!";
                                }
                            }
                            else
                            {
                                errormessage = $"Das Kartenterminal {konnektorKartenterminal.CardTerminalName} ist nicht in der Boarding-Liste!";
                            }
                        }
                        else
                        {
                            errormessage = $"Zur Karte mit der ICCSN={iccsn} und dem Kontext={kontext} wurde kein Kartenterminal gefunden.";
                        }
                    }
                    else
                    {
                        errormessage = $"Die Karte mit der ICCSN={iccsn} wurde nicht als Konnektorkarte gefunden.";
                    }
                }
                catch (Exception ex)
                {
                    // GetBaseException unwraps nested exceptions, for example a database error
                    // wrapped by EF Core, so the innermost message is reported.
                    errormessage = ex.GetBaseException().Message;
                }
            }
            else
            {
                errormessage = "ICCSN oder Kontext wurden nicht angegeben.";
            }

            // The anonymous object's property names become the JSON keys errormessage, message,
            // ipaddress and provider.
            return Json(new { errormessage, message, ipaddress, provider });
        }
    }
}
