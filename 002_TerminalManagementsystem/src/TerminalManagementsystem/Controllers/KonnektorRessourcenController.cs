/*
 * Serves the card-terminal resource pages for connectors. Index checks the licence and the
 * Konnektoren.Read grant, then loads every card terminal and card into memory. It narrows the
 * terminals by a user mark and a text or date filter, sorts them, pages them and pairs each one
 * with its cards for the view. The selected mark and the sort order are kept in cookies between
 * visits. Service flips the sign of the KonnektorRessourcesInterval parameter, which Index passes
 * to the view. GetKartenterminalDetail builds an HTML fragment for one terminal and returns it as
 * JSON, with every value encoded through Html.
 */
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
using System.Net;
using BRIRENEX.Konnektor.Models;
using LizenzServer.Data;
using BRIRENEX.Backup;

namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user; Index and Service also check the Konnektoren.Read
    /// grant themselves.
    /// </summary>
    [Authorize]
    public class KonnektorRessourcenController : Controller
    {
        /// <summary>
        /// Shared by all actions and handed on to the Parameters, JWTLizenz and MasterData helpers,
        /// so every lookup here runs on the same request-scoped context.
        /// </summary>
        private readonly TMSContext _context;
        /// <summary>
        /// Only read by the licence check in Index.
        /// </summary>
        private IConfiguration _configuration;

        /// <summary>
        /// Both dependencies come from dependency injection; the controller keeps no other state
        /// between requests.
        /// </summary>
        public KonnektorRessourcenController(TMSContext context, IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
        }

        // GET: KonnektorRessourcenController
        public async Task<IActionResult> Index(int pageSize, int pageNumber, string? filter, 
            string? sortedColumn, string? sortedSequence, string? Markstore, int? uncollapsedConnector, bool FromMenu = false)
        {
            // Lizenztest
            var (lic, err) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");
            // Only a zero licence value together with a zero error code sends the user home. Any
            // other pair, including a nonzero error code, lets the page load.
            if (lic == 0 && err == 0)
                return RedirectToAction("Index", "Home");

            // The user name may be null here; whatever getBerechtigungen returns for it decides
            // access.
            List<string> berechtigung = await getBerechtigungen(User?.Identity?.Name);

            // A missing read grant redirects to the login page, whereas Service answers the same
            // case with Forbid.
            if (!berechtigung.Contains("Konnektoren.Read"))
                return RedirectToAction("Login", "Benutzer");

            // The query groups by MAC address and keeps the first row of each group, so a terminal
            // reported through several contexts is listed once. That kept row's context decides
            // which connector the terminal is matched against for marks and cards later on. From
            // here on, filtering, sorting and paging all work on this in-memory list.
            var konnektorKartenterminal = await _context.KonnektorKartenterminal
            .Include(k => k.KonnektorKontext).ThenInclude(k => k.Konnektor)
            .GroupBy(k => k.MACAddress)
            .Select(k => k.First())
            .ToListAsync();

            // Count of distinct terminals before any mark or text filter; the page count below
            // uses the filtered count instead.
            ViewBag.Count = konnektorKartenterminal.Count();

            // One row per card handle and connector id, so a card seen in several contexts of the
            // same connector appears once in the card lists.
            List<KonnektorKarte> konnektorKarte = await _context.KonnektorKarte
                .Include(k => k.KonnektorKontext).ThenInclude(k => k.Konnektor)
                .GroupBy(k => new { CardHandle = k.CardHandle, KonnektorId = k.KonnektorKontext.KonnektorId })
                .Select(k => k.First())
                .ToListAsync();

            // Marks of the signed-in user, used both to filter by a chosen mark and to fill the
            // mark dropdown.
            List<TerminalManagementsystem.Models.KonnektorMark> markList = await _context.KonnektorMark
                .Where(m => m.Benutzer == User.Identity.Name).ToListAsync();
            // Only when the page is opened from the menu, with no mark in the query and at least
            // one mark defined, is the last mark restored from the cookie.
            if (Markstore == null && markList.Count > 0 && FromMenu)
            {
                // The cookie holds "MarkName|on", as written further down; the mark is applied
                // only when the second part is "on".
                string cookie = Cookies.Get(Request, "TMSKonnektorMarkstore");
                if (cookie != null)
                {
                    var value = cookie.Split('|');
                    string isOn = value[1];
                    if (isOn == "on")
                        Markstore = value[0];
                }
            }

            // "Alle" and null both mean no mark filter. Otherwise, a terminal stays when its
            // connector id is among those carrying that mark name. For example, a mark held by
            // connectors 3 and 7 keeps only terminals whose kept context points to connector 3 or
            // 7.
            if (Markstore != null && Markstore != "Alle")
            {
                List<int> konids = markList.Where(m => m.MarkName == Markstore).Select(m => m.KonnektorId).Distinct().ToList();
                konnektorKartenterminal = konnektorKartenterminal.Where(kt => konids.Contains(kt.KonnektorKontext.KonnektorId)).ToList();
            }

            // Written on every request: a concrete mark is stored as "Name|on", and no mark or
            // "Alle" passes null.
            Cookies.Set(Response, "TMSKonnektorMarkstore", (Markstore == null || Markstore == "Alle" ? null : "" + Markstore + "|on"));

            List<string> marks = markList.Select(m => m.MarkName).Distinct().ToList();
            // The dropdown lists each mark name once, ordered by NumberComparer, with the current
            // mark preselected.
            ViewData["MarkList"] = new SelectList(marks.OrderBy(m => m, new NumberComparer()), Markstore);

            // A missing page number binds as 0 and is treated as the first page.
            if (pageNumber == 0)
            {
                pageNumber = 1;
            }

            // StandardPageSize supplies the default page size. If it does not parse as an integer,
            // P stays 0 and the incoming pageSize is kept unchanged.
            string parameter = await Parameters.GetParameter(_context, "StandardPageSize", "100", "100");
            int P;
            int.TryParse(parameter, out P);
            if (pageSize == 0 && P != 0)
            {
                pageSize = P;
            }

            // filtern nach den verschiedenen Kriterien
            if ((filter != null))
            {
                // Lower-cased once so the text search below is case-insensitive.
                string filterLowerCase = filter.ToLower();

                // German culture and the exact patterns dd.MM.yyyy and dd.MM.yyyy HH:mm decide
                // whether the filter is read as a date rather than as text.
                var dttimeprovider = new CultureInfo("de-DE");
                DateTime filterDateTime;
                // With a colon in the filter, a terminal must match the timestamp's date, hour and
                // minute, so dd.MM.yyyy HH:mm finds terminals from that one minute. Without a
                // colon, only the date has to match.
                if (DateTime.TryParseExact(filter, new[] { "dd.MM.yyyy", "dd.MM.yyyy HH:mm" },
                    dttimeprovider, DateTimeStyles.None, out filterDateTime))
                    konnektorKartenterminal = konnektorKartenterminal.Where(k => (filter.Contains(":") == true ?
                    (k.GetTerminalTimeStamp.Date == filterDateTime.Date && k.GetTerminalTimeStamp.Hour == filterDateTime.Hour && k.GetTerminalTimeStamp.Minute == filterDateTime.Minute) :
                    k.GetTerminalTimeStamp.Date == filterDateTime.Date
                    )).ToList();
                else
                {
                    // Text filters match as substrings of name, MAC, IP or CtId. In addition,
                    // "getrennt" or "nicht verbunden" selects disconnected terminals, and
                    // otherwise "verbunden" selects connected ones. The disconnected check must
                    // come first because "nicht verbunden" also contains "verbunden".
                    konnektorKartenterminal = konnektorKartenterminal.Where(k =>
                    k.CardTerminalName.ToLower().Contains(filterLowerCase) ||
                    k.MACAddress.ToLower().Contains(filterLowerCase) ||
                    k.IPAddress.ToLower().Contains(filterLowerCase) ||
                    k.CtId.ToLower().Contains(filterLowerCase) ||
                    (filterLowerCase.Contains("getrennt") || filterLowerCase.Contains("nicht verbunden") ? k.Connected != true :
                    (filterLowerCase.Contains("verbunden") ? k.Connected == true : false)
                    )).ToList();
                }
            }

            // Ceiling division: for example, 250 terminals at 100 per page give 2, then 200 < 250
            // raises it to 3. An empty list gives 0 pages.
            var count = konnektorKartenterminal.Count();
            int pCount = count / pageSize;
            if (pCount * pageSize < count)
                pCount += 1;

            // With no sort column in the request, the previous "column|sequence" pair is read back
            // from the cookie written after the switch.
            if (sortedColumn == null)
            {
                string parameters = Cookies.Get(Request, "TMSKonnektorRessourcenSorting");
                if (parameters != null)
                {
                    var value = parameters.Split('|');
                    sortedColumn = value[0];
                    sortedSequence = value[1];
                }
            }

            // Sortierung
            switch (sortedColumn)
            {
                // Each case sorts descending only for "sorted-desc"; any other sequence value
                // sorts ascending.
                case "Bezeichnung":
                    if (sortedSequence == "sorted-desc")
                        konnektorKartenterminal = konnektorKartenterminal.OrderByDescending(b => b.KonnektorKontext.Konnektor.Bezeichnung).ToList();
                    else
                        konnektorKartenterminal = konnektorKartenterminal.OrderBy(b => b.KonnektorKontext.Konnektor.Bezeichnung).ToList();
                    break;

                case "SICCTName":
                    if (sortedSequence == "sorted-desc")
                        konnektorKartenterminal = konnektorKartenterminal.OrderByDescending(b => b.CardTerminalName).ToList();
                    else
                        konnektorKartenterminal = konnektorKartenterminal.OrderBy(b => b.CardTerminalName).ToList();
                    break;

                case "MacAdresse":
                    if (sortedSequence == "sorted-desc")
                        konnektorKartenterminal = konnektorKartenterminal.OrderByDescending(b => b.MACAddress).ToList();
                    else
                        konnektorKartenterminal = konnektorKartenterminal.OrderBy(b => b.MACAddress).ToList();
                    break;

                // IPComparer orders IP addresses; the default case below uses the same comparer.
                case "IpAdresse":
                    if (sortedSequence == "sorted-desc")
                        konnektorKartenterminal = konnektorKartenterminal.OrderByDescending(b => b.IPAddress, new IPComparer()).ToList();
                    else
                        konnektorKartenterminal = konnektorKartenterminal.OrderBy(a => a.IPAddress, new IPComparer()).ToList();
                    break;

                case "CtId":
                    if (sortedSequence == "sorted-desc")
                        konnektorKartenterminal = konnektorKartenterminal.OrderByDescending(b => b.CtId).ToList();
                    else
                        konnektorKartenterminal = konnektorKartenterminal.OrderBy(b => b.CtId).ToList();
                    break;

                // Ascending order puts disconnected (false) terminals before connected ones.
                case "Connected":
                    if (sortedSequence == "sorted-desc")
                        konnektorKartenterminal = konnektorKartenterminal.OrderByDescending(b => b.Connected).ToList();
                    else
                        konnektorKartenterminal = konnektorKartenterminal.OrderBy(b => b.Connected).ToList();
                    break;

                case "GetTerminalTimeStamp":
                    if (sortedSequence == "sorted-desc")
                        konnektorKartenterminal = konnektorKartenterminal.OrderByDescending(b => b.GetTerminalTimeStamp).ToList();
                    else
                        konnektorKartenterminal = konnektorKartenterminal.OrderBy(b => b.GetTerminalTimeStamp).ToList();
                    break;

                // An unknown or null column falls back to ascending IP order. The column and
                // sequence are rewritten so that the cookie and the view show the order actually
                // used.
                default:
                    konnektorKartenterminal = konnektorKartenterminal.OrderBy(a => a.IPAddress, new IPComparer()).ToList();
                    sortedColumn = "IpAdresse";
                    sortedSequence = "sorted-asc";
                    break;
            }
            // Saves the effective sort so that the next visit without sort parameters reuses it.
            Cookies.Set(Response, "TMSKonnektorRessourcenSorting", sortedColumn + "|" + sortedSequence);
            // Paging happens after filtering and sorting: for example, page 3 at size 100 skips
            // 200 and takes up to 100. A page past the end yields an empty list.
            konnektorKartenterminal = konnektorKartenterminal.Skip((pageSize * (pageNumber - 1))).Take(pageSize).ToList();

            List<KonnektorRessourcenView> views = new List<KonnektorRessourcenView>();
            foreach (KonnektorKartenterminal Kartenterminal in konnektorKartenterminal)
            {
                // Cards belong to a terminal when they share its connector id, taken from the
                // terminal's kept context, and its CtId. They are ordered by slot.
                views.Add(new KonnektorRessourcenView()
                {
                    Kartenterminal = Kartenterminal,
                    Karten = konnektorKarte.Where(k => k.KonnektorKontext.KonnektorId == Kartenterminal.KonnektorKontext.KonnektorId
                    && k.CtId == Kartenterminal.CtId).OrderBy(k => k.SlotId).ToList()
                });
            }

            string konnektorRessourcenRefresh = await Parameters.GetParameter(_context, "KonnektorRessourcenRefreshInSec", "60", "60");
            // The refresh interval is given in seconds and handed to the view in milliseconds: 60
            // becomes 60000. A value of "0" is replaced by 86400 seconds (24 hours).
            ViewBag.konnektorRessourcenRefresh = int.Parse(konnektorRessourcenRefresh == "0" ? "86400" : konnektorRessourcenRefresh) * 1000;

            // The sign carries the on/off state set by Service: a positive value means on, a
            // negative value means off. The view receives the raw number.
            string service = await Parameters.GetParameter(_context, "KonnektorRessourcesInterval", "300", "300");
            if (service != null)
                ViewBag.Service = int.Parse(service);
            else
                ViewBag.Service = 0;

            // The remaining ViewBag values carry the permissions, menu flags, sorting, paging and
            // filter state back to the view, so its links can rebuild the same query.
            ViewBag.Berechtigung = berechtigung;
            ViewBag.Konnektoren = true;
            ViewBag.KonnektorRessourcen = true;
            ViewBag.BroadView = true;
            ViewBag.sortedColumn = sortedColumn;
            ViewBag.sortedSequence = sortedSequence;
            ViewBag.uncollapsedConnector = uncollapsedConnector;
            ViewBag.pageSize = pageSize;
            ViewBag.pCount = pCount;
            ViewBag.pNumber = pageNumber;
            ViewBag.Filter = filter;

            return View(views);
        }


        [HttpPost]
        public async Task<IActionResult> Service(bool Switch)
        {
            // Only the read grant is required to switch the interval.
            List<string> berechtigung = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigung.Contains("Konnektoren.Read"))
                return Forbid();

            // Read without defaults, so a missing parameter leaves interval null; TryParse then
            // fails and nothing is changed.
            string? interval = await Parameters.GetParameter(_context, "KonnektorRessourcesInterval", null, null);
            // Switching on turns 0 into 300 and a negative value into its positive magnitude. A
            // positive value is left as it is.
            if (Switch)
            {
                int Const;
                if (int.TryParse(interval, out Const))
                {
                    if (Const == 0)
                        await Parameters.SetParameter(_context, "KonnektorRessourcesInterval", "300", null, null);
                    else if (Const < 0)
                        await Parameters.SetParameter(_context, "KonnektorRessourcesInterval", (-Const).ToString(), null, null);
                }
            }
            else
            {
                int Const;
                // Switching off negates a positive value and keeps its magnitude, so 300 becomes
                // -300 and switching back on restores 300.
                if (int.TryParse(interval, out Const) && (Const > 0))
                    await Parameters.SetParameter(_context, "KonnektorRessourcesInterval", (-Const).ToString(), null, null);
            }

            // The response is Ok whether or not the parameter changed.
            return Ok();
        }

        public async Task<JsonResult> GetKartenterminalDetail(string macadresse, string konnektor) 
        {
            // The JSON result carries an error text in errormessage or the HTML fragment in
            // detail.
            string detail = null;
            string errormessage = null;
            if(macadresse != null)
            {
                try
                {
                    // Matches on connector name and MAC address. One physical terminal can return
                    // several rows, one per context.
                    List<BRIRENEX.Konnektor.Models.KonnektorKartenterminal> Kartenterminals = await _context.KonnektorKartenterminal
                        .Where(k => k.KonnektorKontext.Konnektor.Bezeichnung == konnektor && k.MACAddress == macadresse)
                        .Include(k => k.KonnektorKontext).ThenInclude(k => k.Konnektor)
                        .ToListAsync();

                    if (Kartenterminals.Any())
                    {
                        // Product information is taken only for the first matching terminal row.
                        BRIRENEX.Konnektor.Models.KonnektorKartenterminalProduktInfo produktInfo = await _context.KonnektorKartenterminalProduktInfo.Where(k => k.KonnektorKartenterminalId == Kartenterminals.First().KonnektorKartenterminalId).FirstOrDefaultAsync();
                        // CtIds and row ids are collected from all rows, so cards and workplaces
                        // from every context are included.
                        List<string> ctids = Kartenterminals.Select(k => k.CtId).Distinct().ToList();
                        List<int> ktids = Kartenterminals.Select(k => k.KonnektorKartenterminalId).Distinct().ToList();

                        // Cards on the same connector whose CtId belongs to this terminal, across
                        // all contexts.
                        List<BRIRENEX.Konnektor.Models.KonnektorKarte> Karten = await _context.KonnektorKarte
                        .Where(k => k.KonnektorKontext.Konnektor.Bezeichnung == konnektor && ctids.Contains(k.CtId))
                        .Include(k => k.KonnektorKontext).ThenInclude(k => k.Konnektor)                        
                        .ToListAsync();

                        // Each context is shown once, ordered by mandant, then client system, then
                        // workplace.
                        List<BRIRENEX.Konnektor.Models.KonnektorKontext> kontexte = Kartenterminals.Select(k => k.KonnektorKontext).Distinct().OrderBy(m => m.MandantId).ThenBy(c => c.ClientSystemId).ThenBy(w => w.WorkplaceId).ToList();

                        // Workplace ids linked to any of the terminal's rows, each listed once and
                        // sorted.
                        List<string> workplaces = await _context.KonnektorWorkplace.Where(w => ktids.Contains(w.KonnektorKartenterminalId)).Select(w => w.WorkplaceId).Distinct().OrderBy(w => w).ToListAsync();

                        // Labels come from the models' display names through AttributeGetter;
                        // values go through Html before insertion.
                        string kontexteDetail = string.Empty;
                        kontexteDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.Konnektor>("Bezeichnung") + "</dt>";
                        kontexteDetail += "<dd class=\"col-8\">" + Html(konnektor) + "</dd>";

                        kontexteDetail += "<dt class=\"col-4\">Kontexte</dt>";
                        // Each context takes one dd in the col-8 column. Between entries, an empty
                        // col-4 dd keeps the next value aligned under the previous one, and the
                        // last entry gets no spacer.
                        foreach (BRIRENEX.Konnektor.Models.KonnektorKontext Kontext in kontexte)
                        {
                            kontexteDetail += $"<dd class=\"col-8\">{Html(Kontext.MandantId)}, {Html(Kontext.ClientSystemId)}, {Html(Kontext.WorkplaceId)}</dd>";
                            if (Kontext != kontexte.Last())
                                kontexteDetail += $"<dd class=\"col-4\"></dd>";
                        }

                        string kartenDetail = string.Empty;
                        if (Karten.Any())
                        {
                            // Sorting by slot before grouping means each ICCSN keeps its
                            // lowest-slot row. A card reported in several contexts is then shown
                            // once.
                            Karten = Karten.OrderBy(k => k.SlotId).ToList();
                            List<BRIRENEX.Konnektor.Models.KonnektorKarte> maximalKarten = Karten.GroupBy(k => k.ICCSN).Select(k => k.First()).ToList();
                            foreach (BRIRENEX.Konnektor.Models.KonnektorKarte Karte in maximalKarten)
                            {
                                kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("SlotId") + "</dt>";
                                kartenDetail += "<dd class=\"col-8\">" + Html(Karte.SlotId) + "</dd>";
                                kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("CardType") + "</dt>";
                                kartenDetail += "<dd class=\"col-8\">" + Html(Karte.CardType) + "</dd>";
                                kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("ICCSN") + "</dt>";
                                kartenDetail += "<dd class=\"col-8\">" + Html(Karte.ICCSN) + "</dd>";
                                kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("CardHandle") + "</dt>";
                                kartenDetail += "<dd class=\"col-8\">" + Html(Karte.CardHandle) + "</dd>";
                                kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("CardHolderName") + "</dt>";
                                kartenDetail += "<dd class=\"col-8\">" + Html(Karte.CardHolderName) + "</dd>";
                                // The KVNR row appears only when the card has a value for it.
                                if (Karte.KVNR != null)
                                {
                                    kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("KVNR") + "</dt>";
                                    kartenDetail += "<dd class=\"col-8\">" + Html(Karte.KVNR) + "</dd>";
                                }
                                kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("InsertTime") + "</dt>";
                                kartenDetail += "<dd class=\"col-8\">" + Karte.InsertTime.ToString("dd.MM.yyyy HH:mm:ss") + "</dd>";
                                kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("CertificateExpirationDate") + "</dt>";
                                kartenDetail += $"<dd class=\"col-8\">{Html(Karte.CertificateExpirationDate)}</dd>";
                                kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("COSVersion") + "</dt>";
                                kartenDetail += "<dd class=\"col-8\">" + Html(Karte.COSVersion) + "</dd>";
                                kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKarte>("ObjectSystemVersion") + "</dt>";
                                kartenDetail += "<dd class=\"col-8\">" + Html(Karte.ObjectSystemVersion) + "</dd>";
                                // For every card except type SMCKT, one PIN status block is shown
                                // per row sharing its ICCSN. That gives one block per mandant
                                // context in which the card was reported.
                                if (Karte.CardType != "SMCKT")
                                {
                                    List<BRIRENEX.Konnektor.Models.KonnektorKarte> konnektorKartes = Karten.Where(k => k.ICCSN == Karte.ICCSN).ToList();
                                    List<BRIRENEX.Konnektor.Models.PinStatusItem> pinStatusItems = konnektorKartes.Select(k => new BRIRENEX.Konnektor.Models.PinStatusItem
                                    { 
                                        PinStatus = k.PinStatus, 
                                        MandantId = k.KonnektorKontext.MandantId, 
                                        GetPinStatusTimestamp = k.GetPinStatusTimestamp,
                                    }).ToList();

                                    foreach(BRIRENEX.Konnektor.Models.PinStatusItem item in pinStatusItems) 
                                    { 
                                        kartenDetail += "<dt class=\"col-4 mt-1\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.PinStatusItem>("MandantId") + "</dt>";
                                        kartenDetail += "<dd class=\"col-8 mt-1\">" + Html(item.MandantId) + "</dd>";
                                        kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.PinStatusItem>("PinStatus") + "</dt>";
                                        kartenDetail += "<dd class=\"col-8\">" + Html(item.PinStatus) + "</dd>";
                                        kartenDetail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.PinStatusItem>("GetPinStatusTimestamp") + "</dt>";
                                        kartenDetail += "<dd class=\"col-8\">" + item.GetPinStatusTimestamp.ToString("dd.MM.yyyy HH:mm") + "</dd>";
                                    }                                
                                }

                                // A horizontal rule separates cards; none follows the last one.
                                if (Karte != maximalKarten.Last())
                                    kartenDetail += $"<dd class=\"col-4\"></dd><dd class=\"col-4\"><hr/></dd><dd class=\"col-4\"></dd>";
                            }
                        }

                        string workplacesDetail = string.Empty;
                        // The workplace heading appears only when at least one workplace exists.
                        if (workplaces.Any())
                        {
                            workplacesDetail += "<dt class=\"col-4\">Arbeitsplätze</dt>";
                            foreach(string workplace in workplaces)
                            {
                                workplacesDetail += "<dd class=\"col-8\">" + Html(workplace) + "</dd>";
                                if(workplace != workplaces.Last())
                                    workplacesDetail += "<dd class=\"col-4\"></dd>";
                            }
                        }

                        // Terminal attributes are shown from the first matching row.
                        BRIRENEX.Konnektor.Models.KonnektorKartenterminal Kartenterminal = Kartenterminals.First();

                        detail = "<dl class=\"row\">";

                        detail += $"<dt class=\"col-12\"><h5>Kartenterminal Attribute</h5></dt>";

                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminal>("CardTerminalName") + "</dt>";
                        detail += "<dd class=\"col-8\">" + Html(Kartenterminal.CardTerminalName) + "</dd>";
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminal>("MACAddress") + "</dt>";
                        detail += "<dd class=\"col-8\">" + Html(Kartenterminal.MACAddress) + "</dd>";
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminal>("IPAddress") + "</dt>";
                        detail += "<dd class=\"col-8\">" + Html(Kartenterminal.IPAddress) + "</dd>";
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminal>("CtId") + "</dt>";
                        detail += "<dd class=\"col-8\">" + Html(Kartenterminal.CtId) + "</dd>";
                        detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminal>("Connected") + "</dt>";
                        // Connection state is rendered as a green or grey dot instead of text.
                        detail += "<dd class=\"col-8\">" + (Kartenterminal.Connected ? "<div class=\"green-dot\"></div>" : "<div class=\"grey-dot\"></div>") + "</dd>";

                        // The product section appears only when product info exists. Name and
                        // vendor name rows are skipped when they are empty, and the remaining
                        // fields are always shown.
                        if (produktInfo != null)
                        {
                            detail += "<dd class=\"col-12\"><hr/></dd>";
                            detail += $"<dt class=\"col-12\"><h5>Produktinformation</h5></dt>";
                            if (produktInfo.ProductName != null && produktInfo.ProductName.Length > 0)
                            {
                                detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminalProduktInfo>("ProductName") + "</dt>";
                                detail += "<dd class=\"col-8\">" + Html(produktInfo.ProductName) + "</dd>";
                            }
                            if (produktInfo.ProductVendorName != null && produktInfo.ProductVendorName.Length > 0)
                            {
                                detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminalProduktInfo>("ProductVendorName") + "</dt>";
                                detail += "<dd class=\"col-8\">" + Html(produktInfo.ProductVendorName) + "</dd>";
                            }
                            detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminalProduktInfo>("ProductVendorID") + "</dt>";
                            detail += "<dd class=\"col-8\">" + Html(produktInfo.ProductVendorID) + "</dd>";

                            detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminalProduktInfo>("ProductCode") + "</dt>";
                            detail += "<dd class=\"col-8\">" + Html(produktInfo.ProductCode) + "</dd>";
                            detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminalProduktInfo>("ProductVersion") + "</dt>";
                            detail += "<dd class=\"col-8\">" + Html(produktInfo.ProductVersion) + "</dd>";
                            detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminalProduktInfo>("ProductType") + "</dt>";
                            detail += "<dd class=\"col-8\">" + Html(produktInfo.ProductType) + "</dd>";
                            detail += "<dt class=\"col-4\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorKartenterminalProduktInfo>("ProductTypeVersion") + "</dt>";
                            detail += "<dd class=\"col-8\">" + Html(produktInfo.ProductTypeVersion) + "</dd>";
                        }

                        detail += $"<dd class=\"col-12\"><hr/></dd>";
                        detail += $"<dt class=\"col-12\"><h5>Zugehörige Kontexte</h5></dt>";

                        detail += $"{kontexteDetail}";
                        detail += $"{workplacesDetail}";

                        // The card section and its heading are added only when at least one card
                        // was rendered.
                        if (kartenDetail != string.Empty)
                        {
                            detail += "<dd class=\"col-12\"><hr/></dd>";
                            detail += $"<dt class=\"col-12\"><h5>Gesteckte Karten</h5></dt>";
                            detail += $"{kartenDetail}";
                        }
                        detail += "</dl>";

                        // Status entries of the terminal's connector are selected by a substring
                        // match of its CtId within the description.
                        List<BRIRENEX.Konnektor.Models.KonnektorBetriebsstatus> log = await _context.KonnektorBetriebsstatus
                            .Where(b => b.KonnektorId == Kartenterminal.KonnektorKontext.KonnektorId)
                            .Where(b => b.Beschreibung.Contains(Kartenterminal.CtId)).ToListAsync();

                        if (log.Any())
                        {
                            detail += $"<hr/><h5>Betriebszustände</h5>";
                            detail += "<table class=\"table table-bordered text-center\">";
                            detail += "<thead class=\"table-header sticky-top\">";
                            detail += "<tr>";
                            detail += "<th class=\"text-start\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorBetriebsstatus>("ErrorCondition") + "</th>";
                            detail += "<th>" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorBetriebsstatus>("ErrorType") + "</th>";
                            detail += "<th>" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorBetriebsstatus>("Severity") + "</th>";
                            detail += "<th>" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorBetriebsstatus>("ValidFrom") + "</th>";
                            detail += "<th class=\"text-start\">" + AttributeGetter.DisplayName<BRIRENEX.Konnektor.Models.KonnektorBetriebsstatus>("Beschreibung") + "</th>";
                            detail += "</tr>";
                            detail += "</thead>";
                            detail += "<tbody>";
                            foreach (BRIRENEX.Konnektor.Models.KonnektorBetriebsstatus dt in log)
                            {
                                detail += "<tr>";
                                detail += "<td class=\"text-start\">" + Html(dt.ErrorCondition) + "</td>";
                                detail += "<td>" + Html(dt.ErrorType) + "</td>";
                                // Severity is compared case-insensitively: error and fatal are
                                // shown red, warning yellow, and anything else green.
                                detail += $"<td class=\"{(dt.Severity.ToLower() == "error" || dt.Severity.ToLower() == "fatal" ? "text-danger" : dt.Severity.ToLower() == "warning" ? "text-warning" : "text-success")}\">{Html(dt.Severity)}</td>";
                                detail += "<td>" + dt.ValidFrom.ToString("dd.MM.yyyy HH:mm:ss") + "</td>";
                                // Encoding comes first so that only the inserted line breaks stay
                                // as markup; each semicolon in the description starts a new line.
                                detail += "<td class=\"text-start\">" + Html(dt.Beschreibung).Replace(";", "<br/>") + "</td>";
                                detail += "</tr>";
                            }
                            detail += "</tbody>";
                            detail += "</table>";   
                        }
                    }
                    else
                    {
                        // The MAC address is encoded before it is placed in the message.
                        errormessage = "Es wurde kein Kartenterminal mit der MAC-Adresse=\"" + Html(macadresse) + "\" in den Konnektor-Ressourcen gefunden!";
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the lookup returns the innermost exception's message to
                    // the client instead of throwing.
                    errormessage = ex.GetBaseException().Message;
                }
            }
            else
            {
                // A request without a MAC address gets this message and no detail.
                errormessage = "Kartenterminal MAC-Adresse wurde nicht angegeben.";
            }

            return Json(new { errormessage, detail });
        }

        /// <summary>
        /// Encodes any value's string form for HTML. A null value, or a null ToString result,
        /// yields an empty string.
        /// </summary>
        private static string Html(object? value)
        {
            return WebUtility.HtmlEncode(value?.ToString()) ?? string.Empty;
        }

        /// <summary>
        /// A new MasterData is created on the shared context for each call and returns the list of
        /// function grants for the given user.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string? user)
        {
            MasterData masterData = new(_context);
            return await masterData.getGrantedFunctionList(user);
        }
    }
}
