/*
 * Prepares a PIN change at the card terminal set for the given connector context, reporting back
 * as JSON. First it finds a terminal in that context and its product info, then looks up the card
 * type by ICCSN. An HBA card with no pintype gets HTML radio buttons to choose the PIN type in
 * "option". Every other case, including a repeat call that carries pintype, gets an HTML
 * instruction in "message". Every failure, thrown exceptions included, ends up in "errormessage"
 * instead.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class KartenVerwaltetController : Controller
    {
        /// <summary>
        /// ChangePIN an dem im Kontext eingestellten Terminalgerät vorbereiten...
        /// </summary>
        /// <param name="iccsn"></param>
        /// <param name="kontext"></param>
        /// <param name="pintype"></param>
        /// <returns></returns>
        public async Task<JsonResult> KartenMyChangePIN(string iccsn, string kontext, string? pintype)
        {
            // Stays null on success, so the client can tell errors apart from the two HTML fields,
            // which start empty rather than null.
            string? returnMessage = null;
            var frontEndDataPart = "";
            var frontEndInformation = "";

            if (iccsn != null && kontext != null)
            {
                try
                {
                    // The context is expected as "Mandant,ClientSystem,Workplace,KonnektorId", for
                    // example "M1,C1,W1,7". With fewer than four parts, or a non-numeric fourth
                    // part, the query throws and the catch below returns that exception's message.
                    // The terminal lookup uses only the context, not the ICCSN.
                    var ktxt = kontext.Split(",");
                    // Prüfen, ob Kartenterminal im Konnektorkontext forhanden ist...
                    var konnektorKartenterminal = await _context.KonnektorKartenterminal.Include(k => k.KonnektorKontext)
                                                                                        .Where(k => k.KonnektorKontext.KonnektorId == int.Parse(ktxt[3]) &&
                                                                                                    k.KonnektorKontext.MandantId == ktxt[0] &&
                                                                                                    k.KonnektorKontext.ClientSystemId == ktxt[1] &&
                                                                                                    k.KonnektorKontext.WorkplaceId == ktxt[2]).FirstOrDefaultAsync();
                    // Prüfen, ob Kartenterminal gefunden wurde...
                    if (konnektorKartenterminal != null)
                    {
                        // Takes the product info of the terminal found above. With several matches
                        // and no ordering, which one is returned is not fixed.
                        var konnektorKartenterminalProduktInfo = await _context.KonnektorKartenterminalProduktInfo.Include(p => p.KonnektorKartenterminal)
                                                                                                                   .Where(kt => kt.KonnektorKartenterminal!.KonnektorKartenterminalId == konnektorKartenterminal.KonnektorKartenterminalId)
                                                                                                                   .FirstOrDefaultAsync();
                        if (konnektorKartenterminalProduktInfo != null)
                        {
                            // Kartentyp ermitteln, ggf. PIN-Typ abfragen...
                            var cardType = await _context.KonnektorKarte.Where(k => k.ICCSN == iccsn).Select(k => k.CardType).FirstOrDefaultAsync();
                            // An ICCSN missing from KonnektorKarte gives a null card type and so
                            // falls through to the instruction message. Only HBA cards are asked
                            // for a PIN type.
                            if (cardType == "HBA" && pintype == null)
                            {
                                // Both radio inputs share the name "ChangePinType", and PIN.CH is
                                // checked by default.
                                frontEndInformation = "<div class=\"row\">";
                                frontEndInformation += "<div class=\"col-1\"></div>";
                                frontEndInformation += "<div class=\"col-6 text-end\">Wählen Sie den PIN-Typ aus:</div>";
                                frontEndInformation += "<div class=\"col-4 text-start\"><input type=\"radio\" id=\"PIN.CH\" name=\"ChangePinType\" value=\"PIN.CH\" checked /><label for=\"PIN.CH\" class=\"ms-1\">PIN.CH</label><br/><input type=\"radio\" id=\"PIN.QES\" name=\"ChangePinType\" value=\"PIN.QES\" /><label for=\"PIN.QES\" class=\"ms-1\">PIN.QES</label></div>";
                                frontEndInformation += "</div>";
                            }
                            else
                            {
                                // The ICCSN is HTML-encoded because the message is inserted into
                                // the page as markup with its line breaks.
                                frontEndDataPart = "Der ChangePIN-Vorgang wird für die Karte mit der <br/>ICCSN=" + System.Net.WebUtility.HtmlEncode(iccsn) +
                                                   " über das <br/>für diesen Arbeitsplatz eingestellten Kartenterminal durchgeführt.<br/>Ändern Sie am Kartenterminal die PIN...";
                            }
                        }
                        else
                        {
                            returnMessage = "Zur Karte mit der ICCSN=" + iccsn + " wurde kein Kartenterminalprodukt gefunden.";
                        }
                    }
                    else
                    {
                        returnMessage = "Die Karte mit der ICCSN=" + iccsn + " wurde nicht als Konnektorkarte gefunden.";
                    }
                }
                catch (Exception ex)
                {
                    // GetBaseException returns the innermost exception, so the user sees the root
                    // cause rather than a wrapper.
                    returnMessage = ex.GetBaseException().Message;
                }
            }
            else
            {
                returnMessage = "ICCSN oder Kontext wurden nicht angegeben.";
            }

            // Only one of "message" and "option" is ever filled. Whichever is unused stays an
            // empty string.
            return Json(new
            {
                errormessage = returnMessage,
                message = frontEndDataPart,
                option = frontEndInformation

            });
        }
    }
}
