/*
 * Serves an authorized page that shows connectors as a tree: each connector's contexts, each
 * context's card terminals and each terminal's cards. It also serves a JSON endpoint that returns
 * an HTML detail block for one card. Both actions first look for "Konnektoren.Read" in the user's
 * granted functions, which getBerechtigungen reads through MasterData over the shared TMSContext.
 * Index also checks the package license and applies a per-user mark filter that a cookie
 * remembers. It loads the four tables once and nests them in memory by matching ids.
 * GetKarteDetail loads one card with its context, connector and terminal, and concatenates a
 * definition list whose text values pass through Html.
 */
using TerminalManagementsystem;
using TerminalManagementsystem.Controllers;
using BRIRENEX.Konnektor.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TerminalManagementsystem.Data;
using Microsoft.EntityFrameworkCore;
using static LizenzServer.Data.JWTLizenz;
using System.Net;
using Microsoft.AspNetCore.Mvc.Rendering;
using TerminalManagementsystem.Models;
using LizenzServer.Data;
using BRIRENEX.Konnektor.Data;

#pragma warning disable CA1416 //Plattformkompatibilität ignorieren

namespace BRIRENEX.Konnektor.Controllers
{
	/// <summary>
	/// Only authenticated users reach any action; the finer right "Konnektoren.Read" is checked
	/// separately inside each action.
	/// </summary>
	[Authorize]
	public class KonnektorBaumController : Controller
	{
        /// <summary>
        /// The request's database context, shared by every query here and handed to MasterData and
        /// PackageLicenseParameter.
        /// </summary>
        private readonly TerminalManagementsystem.Data.TMSContext _context;
        /// <summary>
        /// Used only to read the license parameters in Index.
        /// </summary>
        private IConfiguration _configuration;

        public KonnektorBaumController(TerminalManagementsystem.Data.TMSContext context, IConfiguration configuration)
        {
            this._context = context;
            this._configuration = configuration;
        }

		//---------------------------------------------------------------
        async Task<List<string>> getBerechtigungen(string user)
        {
            // A new MasterData is built on the same context for every call; both actions search
            // the returned list for "Konnektoren.Read".
            MasterData master = new MasterData(_context);
            return await master.getGrantedFunctionList(user);
        }

        //---------------------------------------------------------------
        private static string Html(object? value)
        {
            // Convert.ToString turns a null object into an empty string, and the ?? covers a null
            // result of the encoder, so callers always get a string. For example "<b>" becomes
            // "&lt;b&gt;".
            return WebUtility.HtmlEncode(Convert.ToString(value)) ?? string.Empty;
        }

        //---------------------------------------------------------------
		#region Suchen
        
        public async Task<IActionResult> Index(string Markstore, bool FromMenu = false)
        {
            (int max, int maxmnd) = await PackageLicenseParameter(_configuration, _context, "Konnektor");
            // If the package allows neither connectors nor tenants (both limits zero), the user
            // goes back to Home before any rights check or database query.
            if (max == 0 && maxmnd == 0)
            { return RedirectToAction("Index", "Home"); }
            
            List<string>? berechtigungen = await getBerechtigungen(User?.Identity?.Name!);
            // A user without the read right is sent to the login page rather than shown an error.
            if (!berechtigungen.Contains("Konnektoren.Read"))
                return RedirectToAction("Login", "Benutzer");

            // Sorted by the connector's Bezeichnung, then MandantId, ClientSystemId and
            // WorkplaceId. The in-memory Where further down keeps this order, so contexts appear
            // in it under each connector.
            var contexts = await _context.KonnektorKontext
                .Include(c => c.Konnektor)
                .OrderBy(c => c.Konnektor.Bezeichnung)    // Konnektor
                .ThenBy(x => x.MandantId)
                .ThenBy(x => x.ClientSystemId)
                .ThenBy(x => x.WorkplaceId)
                .ToListAsync();

            // This list alone decides which top-level nodes appear, and it is the only list
            // narrowed by the mark filter. Contexts, terminals and cards of connectors that are
            // filtered out are still loaded but never reached.
            var connectors = await _context.Konnektor
                .OrderBy(c => c.Bezeichnung)
                .ToListAsync();
            
            // Mark filter
            var marks = await _context.KonnektorMark
                    .Where(m => m.Benutzer == User.Identity.Name)
                    .ToListAsync();
            // A menu visit without an explicit mark restores the last one from the cookie, but
            // only if the user has marks at all. The value has the form "name|on": item 0 is the
            // mark name and item 1 must be "on". For example, "Praxis1|on" sets Markstore to
            // "Praxis1".
            if (Markstore == null && marks.Count > 0 && FromMenu)
            {
                var markCookie = Cookies.Get(Request, $"TMSKonnektorMarkstore");
                if(markCookie != null)
                {
                    var items = markCookie.Split('|');
                    var mcCheck = items[1];
                    if (mcCheck == "on")
                    {
                        Markstore = items[0];
                    }
                }
            }
            // Null or "Alle" means no filter. Otherwise only connectors are kept that this user
            // marked with that name; a name the user never used yields an empty tree.
            if (Markstore != null && Markstore != "Alle")
            {
                var konids = marks.Where(m => m.MarkName == Markstore).Select(m => m.KonnektorId).Distinct().ToList();
                connectors = connectors.Where(k => konids.Contains(k.KonnektorId)).ToList();
            }

            // The chosen mark is saved as "name|on" so that the next menu visit can restore it.
            // Null is passed when no filter is active.
            Cookies.Set(Response, "TMSKonnektorMarkstore", Markstore == null || Markstore == "Alle" ? null : Markstore + "|on");
            var l = marks.Select(m => m.MarkName).Distinct().ToList();
            // The dropdown lists each of the user's mark names once, ordered by NumberComparer,
            // with the current Markstore preselected.
            ViewData["MarkList"] = new SelectList(l.OrderBy(m => m, new NumberComparer()), Markstore);
            
            var terminals = await _context.KonnektorKartenterminal
                .Include(t => t.KonnektorKontext)
                .OrderBy(t => t.CardTerminalName)
                .ToListAsync();

            // Sorted here only by type; the per-terminal selection below sorts again by slot.
            var cards = await _context.KonnektorKarte
                .OrderBy(k => k.CardType)
                .ToListAsync();

            // The tree is assembled in memory. Each level filters the full list of the level below
            // by parent id, so the whole page costs only the four queries above.
            List<KonnektorBaum> globalBaum = new();
            foreach (var connector in connectors)
            {
                List<KontextBaum> contextsBaum = new();

                // A connector without contexts still appears, with an empty Kontexte list.
                foreach (var context in contexts.Where(x => x.KonnektorId == connector.KonnektorId).ToList())
                {
                    List<KartenterminalBaum> terminalsBaum = new();

                    foreach (var terminal in terminals.Where(x => x.KonnektorKontextId == context.KonnektorKontextId).ToList())
                    {
                        List<KartenBaum> cardsBaum = new();

                        // A card is matched on both CtId and context. Checking the context as well
                        // keeps a card from showing under a terminal with the same CtId in another
                        // context.
                        var ks = cards
                            .Where(x => x.CtId == terminal.CtId && x.KonnektorKontextId == context.KonnektorKontextId)
                            .OrderBy(c => c.SlotId)
                            .ToList();
                        foreach(var k in ks)
                        {
                            // The date is formatted first, then a dot is prefixed by comparing
                            // with local now. If now is at or past the expiry, the dot is red. If
                            // the expiry falls within three months from now, it is yellow;
                            // otherwise it is green. Example: an expiry 50 days away is earlier
                            // than now plus three months, so it is yellow; an expiry today is red.
                            string ced = k.CertificateExpirationDate.ToString("dd.MM.yyyy");
                            if (DateTime.Compare(DateTime.Now, k.CertificateExpirationDate) >= 0)
                                // abgelaufenes Zertifikat
                                ced = "<div class=\"red-dot\"></div>" + ced;
                            else if (DateTime.Compare(DateTime.Now.AddMonths(3), k.CertificateExpirationDate) >= 0)
                                // Prüfe, ob Zertifikat in 3 Monaten oder früher abläuft
                                ced = "<div class=\"yellow-dot\"></div>" + ced;
                            else
                                // gültiges Zertifikat
                                ced = "<div class=\"green-dot\"></div>" + ced;

                            // The status is encoded before the markup is prefixed, so only the dot
                            // remains HTML. Any status containing "VERIFIED" gets green;
                            // everything else, including a null or empty status, gets red.
                            string ps = WebUtility.HtmlEncode(k.PinStatus) ?? "";
                            if (ps.Contains("VERIFIED"))
                                ps = "<div class=\"green-dot\"></div>" + ps;
                            else
                                ps = "<div class=\"red-dot\"></div>" + ps;

                            // PINStatus and ExpirationDate carry div markup, so the dots appear
                            // only where the view writes these strings unencoded.
                            cardsBaum.Add(new KartenBaum
                            {
                                KarteId = k.KonnektorKarteId,
                                Slot = k.SlotId,
                                CardType = k.CardType,
                                PINStatus = ps,
                                ExpirationDate = ced,
                                Iccsn = k.ICCSN
                            });
                        }

                        // isConnected copies the terminal's Connected flag; a terminal without
                        // cards gets an empty Karten list.
                        terminalsBaum.Add(new KartenterminalBaum
                        {
                            KartenterminalId = terminal.KonnektorKartenterminalId,
                            CardTerminalName = terminal.CardTerminalName,
                            MACAddress = terminal.MACAddress,
                            IPAdress = terminal.IPAddress,
                            isConnected = terminal.Connected,
                            Karten = cardsBaum,
                        });
                    }

                    contextsBaum.Add(new KontextBaum
                    {
                        KontextId = context.KonnektorKontextId,
                        MandantId = context.MandantId,
                        ClientSystemId = context.ClientSystemId,
                        WorkplaceId = context.WorkplaceId,
                        Kartenterminals = terminalsBaum
                    });
                }

                // LANStatusOk takes the connector's LANStatus unchanged.
                globalBaum.Add(new KonnektorBaum
                {
                    KonnektorId = connector.KonnektorId,
                    KonnektorName = connector.Konnektorname,
                    IPAdress = connector.IPAddress,
                    Bezeichnung = connector.Bezeichnung,
                    LANStatusOk = connector.LANStatus,
                    Kontexte = contextsBaum
                });
            }

            // The rights list goes to the view together with two flags that are always set to true
            // for this page.
            ViewBag.Berechtigung = berechtigungen;
            ViewBag.Konnektoren = true;
            ViewBag.Konnektorbaum = true;
            return View(globalBaum);
		}

        public async Task<JsonResult> GetKarteDetail(int? KartenId)
        {
            // Both fields start null, and the response always carries both keys, errormessage and
            // detail.
            string? detail = null;
            string? errormessage = null;

            List<string>? berechtigungen = await getBerechtigungen(User?.Identity?.Name!);
            // A missing right yields a JSON error with detail still null, not a redirect as in
            // Index.
            if (!berechtigungen.Contains("Konnektoren.Read"))
                return Json(new { errormessage = "Keine Berechtigung.", detail = detail });

            if (KartenId != null)
            {
                try
                {
                    // One query loads the card together with its context and that context's
                    // connector; a nonexistent id gives null.
                    var karte = await _context.KonnektorKarte
                        .Include(k => k.KonnektorKontext)
                        .Include(k => k.KonnektorKontext.Konnektor)
                        .Where(k => k.KonnektorKarteId == KartenId).FirstOrDefaultAsync();

                    if(karte != null)
                    {
                        var kontext = karte.KonnektorKontext;
                        var konnektor = karte.KonnektorKontext.Konnektor;
                        // Each attribute becomes a dt label, taken from the model property's
                        // display name through AttributeGetter, and a dd value, laid out in a 4/8
                        // column grid.
                        detail = "<dl class=\"row\">";
                        detail += $"<dt class=\"col-12\"><h5>Karte Attribute<h5></dt>";
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.SlotId))}</dt>";
                        detail += $"<dd class=\"col-8\">{Html(karte.SlotId)}</dd>";
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.CardType))}</dt>";
                        detail += $"<dd class=\"col-8\">{Html(karte.CardType)}</dd>";
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.ICCSN))}</dt>";
                        detail += $"<dd class=\"col-8\">{Html(karte.ICCSN)}</dd>";
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.CardHandle))}</dt>";
                        detail += $"<dd class=\"col-8\">{Html(karte.CardHandle)}</dd>";
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.CardHolderName))}</dt>";
                        detail += $"<dd class=\"col-8\">{Html(karte.CardHolderName)}</dd>";
                        // Optional values add a row only when they are set, so no empty rows
                        // appear.
                        if (karte.KVNR != null)
                        {
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.KVNR))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(karte.KVNR)}</dd>";
                        }
                        // Cards of type SMCKT show no PIN status and no PIN status timestamp.
                        if(karte.CardType != "SMCKT")
                        {
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.PinStatus))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(karte.PinStatus)}</dd>";
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.GetPinStatusTimestamp))}</dt>";
                            // Dates are formatted with fixed patterns and are not passed through
                            // Html.
                            detail += $"<dd class=\"col-8\">{karte.GetPinStatusTimestamp.ToString("dd.MM.yyyy HH:mm")}</dd>";
                        }
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.InsertTime))}</dt>";
                        detail += $"<dd class=\"col-8\">{karte.InsertTime.ToString("dd.MM.yyyy HH:mm:ss")}</dd>";
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.CertificateExpirationDate))}</dt>";
                        // Unlike the other dates, this one uses the default DateTime formatting of
                        // the current culture.
                        detail += $"<dd class=\"col-8\">{karte.CertificateExpirationDate}</dd>";
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.COSVersion))}</dt>";
                        detail += $"<dd class=\"col-8\">{Html(karte.COSVersion)}</dd>";
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.ObjectSystemVersion))}</dt>";
                        detail += $"<dd class=\"col-8\">{Html(karte.ObjectSystemVersion)}</dd>";
                        if(karte.CardPTPersVersion != null) 
                        {
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.CardPTPersVersion))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(karte.CardPTPersVersion)}</dd>"; 
                        }
                        if(karte.DataStructureVersion != null) 
                        {
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.DataStructureVersion))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(karte.DataStructureVersion)}</dd>"; 
                        }
                        if(karte.LoggingVersion != null) 
                        {
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.LoggingVersion))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(karte.LoggingVersion)}</dd>"; 
                        }
                        if(karte.ATRVersion != null) 
                        {
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.ATRVersion))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(karte.ATRVersion)}</dd>"; 
                        }
                        if(karte.GDOVersion != null) 
                        {
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.GDOVersion))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(karte.GDOVersion)}</dd>"; 
                        }
                        if(karte.KeyInfoVersion != null) 
                        {
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.KeyInfoVersion))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(karte.KeyInfoVersion)}</dd>"; 
                        }
                        if(karte.GetCardTimeStamp != null) 
                        {
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKarte>(nameof(KonnektorKarte.GetCardTimeStamp))}</dt>";
                            detail += $"<dd class=\"col-8\">{karte.GetCardTimeStamp.Value.ToString("dd.MM.yyyy HH:mm:ss")}</dd>";
                        }

                        // The terminal is found by the same CtId-and-context pair that Index uses.
                        // If no terminal is found, its section is left out.
                        var terminal = await _context.KonnektorKartenterminal.Where(k => k.CtId == karte.CtId && k.KonnektorKontextId == karte.KonnektorKontextId).FirstOrDefaultAsync();
                        if(terminal != null)
                        {
                            detail += $"<dd class=\"col-12\"><hr/></dd>";
                            detail += $"<dt class=\"col-12\"><h5>Kartenterminal<h5></dt>";
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKartenterminal>(nameof(KonnektorKartenterminal.CardTerminalName))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(terminal.CardTerminalName)}</dd>";
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKartenterminal>(nameof(KonnektorKartenterminal.MACAddress))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(terminal.MACAddress)}</dd>";
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKartenterminal>(nameof(KonnektorKartenterminal.IPAddress))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(terminal.IPAddress)}</dd>";
                            detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<KonnektorKartenterminal>(nameof(KonnektorKartenterminal.CtId))}</dt>";
                            detail += $"<dd class=\"col-8\">{Html(terminal.CtId)}</dd>";
                        }
                        
                        detail += $"<dt class=\"col-12\"><hr/></dt>";
                        // The context section is always appended; its values come from the context
                        // and connector loaded with the card.
                        detail += $"<dt class=\"col-12\"><h5>Zugehöriger Kontext<h5></dt>";
                        detail += $"<dt class=\"col-4\">{AttributeGetter.DisplayName<Models.Konnektor>(nameof(Models.Konnektor.Bezeichnung))}</dt>";
                        detail += $"<dd class=\"col-8\">{Html(konnektor.Bezeichnung)}</dd>";
                        detail += $"<dt class=\"col-4\">Kontext</dt>";
                        // All three context ids go into one cell, separated by commas and each
                        // encoded.
                        detail += $"<dd class=\"col-8\">{Html(kontext.MandantId)}, {Html(kontext.ClientSystemId)}, {Html(kontext.WorkplaceId)}</dd>";
                        detail += $"<dd class=\"col-12 mb-2\"></dd>";
                        detail += "</dl>";
                    }
                    else
                    {
                        // The not-found message includes the requested id.
                        errormessage = $"Es wurde keine Karte mit der KartenId=\"{KartenId}\" gefunden!";
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the queries or while building the markup is reported by
                    // the message of the innermost exception.
                    errormessage = ex.GetBaseException().Message;
                }
            }
            else
            {
                // A request without KartenId reaches no query and returns this message.
                errormessage = "KartenId wurde nicht angegeben.";
            }
                
            var result = new { errormessage = errormessage, detail = detail };
            return Json(result);
        }

        #endregion
    }
}
