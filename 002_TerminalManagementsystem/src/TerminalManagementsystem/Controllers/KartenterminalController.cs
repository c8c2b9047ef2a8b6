/*
 * Serves the card terminal list page and an AJAX details fragment, both only for signed-in users
 * who hold the Kartenterminals.Read right. Each request first loads the user's granted functions
 * and then takes the permitted tenant ids from the "mids" claim. It passes them to
 * GetKartenterminals, which filters the terminals, attaches groups, connector and reachability,
 * and sorts them by SICCT name. Index renders these views as a page, and showDetails turns the
 * ones matching given MAC addresses into HTML columns.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    [Authorize]
    public class KartenterminalController : Controller
    {
        private readonly TMSContext _context;

        public KartenterminalController(TMSContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns the function names granted to the user, such as "Kartenterminals.Read", as
        /// MasterData determines them; callers test membership by exact string.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string? user)
        {
            var masterData = new MasterData(_context);
            return await masterData.getGrantedFunctionList(user);
        }

        /// <summary>
        /// The "mids" claim holds the permitted tenant ids as a JSON array, e.g. "[1,4]" gives [1,
        /// 4]; the claim must exist, since a null FindFirst result fails on .Value.
        /// </summary>
        private List<int> GrantedMandantIds()
        {
            var mids = User.FindFirst("mids").Value;
            return JsonSerializer.Deserialize<List<int>>(mids);
        }

        /// <summary>
        /// The managed terminals of the given tenants with their groups, connector (from the
        /// boarding) and reachability; filter is a substring of name, serial number, MAC or IP,
        /// or of the name a connector gives the terminal with that MAC (KonnektorKartenterminal),
        /// macs limits the list to those MAC addresses.
        /// </summary>
        private async Task<List<KartenterminalView>> GetKartenterminals(List<int> mandantIds, string? filter, List<string>? macs)
        {
            // Only terminals of permitted tenants are ever returned, and the further filters are
            // added to the same query, so they all run in the database.
            var query = _context.Kartenterminal.Where(kt => mandantIds.Contains(kt.MandantId));
            if (filter != null)
            {
                query = query.Where(k => k.SICCTName.Contains(filter) ||
                    k.SerialNumber.Contains(filter) ||
                    k.MacAdresse.Contains(filter) ||
                    k.IpAdresse.Contains(filter) ||
                    _context.KonnektorKartenterminal.Any(c => c.MACAddress == k.MacAdresse && c.CardTerminalName.Contains(filter)));
            }
            if (macs != null)
            {
                // An empty macs list matches no terminal, whereas null applies no MAC filter at
                // all.
                query = query.Where(k => macs.Contains(k.MacAdresse));
            }
            var kts = await query.ToListAsync();

            var ktIds = kts.Select(k => k.KartenterminalId).ToList();
            var boardingIds = kts.Select(k => k.BoardingId).ToList();
            // Groups and boardings are each loaded in one query for all found terminals and
            // matched in memory, instead of one query per terminal.
            var gruppen = await _context.KartenterminalGruppe.Include(g => g.Gruppe).Where(g => ktIds.Contains(g.KartenterminalId)).ToListAsync();
            var boardings = await _context.Boarding.Where(b => boardingIds.Contains(b.BoardingId)).ToListAsync();

            List<KartenterminalView> views = new List<KartenterminalView>();
            foreach (var kt in kts)
            {
                var boarding = boardings.FirstOrDefault(b => b.BoardingId == kt.BoardingId);
                views.Add(new KartenterminalView
                {
                    Kartenterminal = kt,
                    Gruppen = gruppen.Where(g => g.KartenterminalId == kt.KartenterminalId).Select(g => g.Gruppe).ToList(),
                    Konnektor = boarding?.Konnektor,
                    reachability = boarding != null && DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) > 0 ? "online" : "offline",
                    Erreichbarkeit = kt.Erreichbar + kt.NichtErreichbar != 0 ? (double)kt.Erreichbar / (kt.Erreichbar + kt.NichtErreichbar) : 0.0,
                    reachabilityFirsttime = kt.ErreichbarkeitStartzeit
                });
            }
            // Sorting is done in memory with AlphaNumericComparer after all data has been loaded.
            return views.OrderBy(v => v.Kartenterminal.SICCTName, new AlphaNumericComparer()).ToList();
        }

        public async Task<IActionResult> Index(string filter)
        {
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            // Users without the read right are redirected to the login page rather than shown an
            // error.
            if (!berechtigungen.Contains("Kartenterminals.Read"))
                return RedirectToAction("Login", "Benutzer");

            var views = await GetKartenterminals(GrantedMandantIds(), filter, null);

            ViewBag.Berechtigung = berechtigungen;
            ViewBag.Filter = filter;
            ViewBag.Kartenterminals = true;
            ViewBag.Liste = true;
            return View(views);
        }

        /// <summary>
        /// Answers the details of the terminals with the given MAC addresses as HTML columns;
        /// with activateMenu each column links to the terminal's details page.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> showDetails(List<string> Macs, bool activateMenu)
        {
            string? errormessage = null;
            string? details = null;
            try
            {
                List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
                if (!berechtigungen.Contains("Kartenterminals.Read"))
                {
                    errormessage = "Keine Berechtigung für Kartenterminals.";
                }
                else
                {
                    // A null Macs becomes an empty list, so a request without MAC addresses ends
                    // in "Kartenterminal nicht gefunden!" instead of listing every terminal.
                    var views = await GetKartenterminals(GrantedMandantIds(), null, Macs ?? new List<string>());
                    if (views.Count == 0)
                    {
                        errormessage = "Kartenterminal nicht gefunden!";
                    }
                    else
                    {
                        StringBuilder html = new StringBuilder();
                        foreach (var view in views)
                        {
                            var kt = view.Kartenterminal;
                            html.Append("<div class='col'>");
                            html.Append($"<h5>{WebUtility.HtmlEncode(kt.SICCTName)}</h5>");
                            html.Append("<table class='table table-bordered table-sm' style='font-size: 0.9em;'><tbody>");
                            foreach (var (name, value) in new[]
                            {
                                ("IP-Adresse", kt.IpAdresse), ("MAC-Adresse", kt.MacAdresse), ("Seriennummer", kt.SerialNumber),
                                ("Hersteller", kt.Hersteller), ("Version", kt.Version), ("Aktive Schnittstelle", kt.ActiveInterface),
                                ("Konnektor", view.Konnektor), ("Gruppen", string.Join(", ", view.Gruppen.Select(g => g.Gruppenname)))
                            })
                            {
                                // Each value is encoded with WebUtility.HtmlEncode, and a null
                                // value such as a missing connector gives an empty cell.
                                html.Append($"<tr><td>{name}</td><td>{WebUtility.HtmlEncode(value)}</td></tr>");
                            }
                            // Erreichbarkeit is formatted with P1, e.g. 0.9 gives about 90.0 % in
                            // the current culture, followed by the start of the counting period.
                            html.Append($"<tr><td>Erreichbarkeit</td><td><span class='{(view.reachability == "online" ? "green-dot" : "red-dot")}'></span>{view.reachability}, {view.Erreichbarkeit:P1} seit {view.reachabilityFirsttime:dd.MM.yyyy HH:mm}</td></tr>");
                            html.Append("</tbody></table>");
                            if (activateMenu)
                            {
                                html.Append($"<a class='btn btn-sm btn-outline-primary' href='{DetailsUrl(kt)}'>Details</a>");
                            }
                            html.Append("</div>");
                        }
                        details = html.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in the permission lookup, becomes errormessage, and
                // details then stays null.
                errormessage = ex.Message;
            }
            return Json(new { errormessage, details });
        }

        /// <summary>The details page of the terminal's maker: Orga (Worldline) or Cherry.</summary>
        private string DetailsUrl(Kartenterminal kt)
        {
            // Terminals whose Hersteller equals MACAddress.getProviderWorldline() go to IndexOrga;
            // all others go to Index of KartenterminalDetails.
            return Url.Action(kt.Hersteller == MACAddress.getProviderWorldline() ? "IndexOrga" : "Index", "KartenterminalDetails", new { kartenterminalId = kt.KartenterminalId });
        }
    }
}
