/*
 * Builds the connector list page after checking that the "Konnektor" package is licensed and that
 * the user holds "Konnektoren.Read". The connectors then pass, in order, through a text filter, a
 * group filter, an optional per-user mark filter and a column sort before being wrapped with their
 * groups, extra infos and vendor id. Filter, group, mark and sort choices are kept in cookies, so
 * a later call can restore them. Parameters read from the database control the extra-info display,
 * the info subject list, the page refresh time and the service interval.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Org.BouncyCastle.Utilities.Net;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Data;
using BRIRENEX.Konnektor.Models;
using static System.Formats.Asn1.AsnWriter;

namespace BRIRENEX.Konnektor.Controllers
{
    [Authorize]
    public partial class KonnektorController : Controller
    {
        /// <summary>
        /// Null arguments mean "not chosen in this request". FromMenu lets the filter, group and
        /// mark choices fall back to their cookies, while the sort falls back to its cookie whether
        /// or not FromMenu is set.
        /// </summary>
        public async Task<IActionResult> Index(string Markstore, string showMarkstore, string gruppe, string sortedColumn, string sortedSequence, string filter, bool FromMenu = false)
        {
            var (p, anzahl) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");
            // Both license values being zero is treated as the package not being enabled, and the
            // user is sent to the home page.
            if (p == 0 && anzahl == 0)
                return RedirectToAction("Index", "Home");
            // prüfen ob das Package freigegeben ist

            //FÜR ALLE ROLLEN
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            // Without the read permission the user is sent to login. The permission list is also
            // passed to the view further down.
            if (!berechtigungen.Contains("Konnektoren.Read")) return RedirectToAction("Login", "Benutzer");

            IQueryable<BRIRENEX.Konnektor.Models.Konnektor> query = _context.Konnektor;

            // The count is taken before any filter, so it is the total number of connector rows,
            // not the number shown.
            ViewBag.Count = await query.CountAsync();

            #region filter
            if ((filter == null) & FromMenu)
                filter = Cookies.Get(Request, "TMSKonnektorFilter");
            // Still an IQueryable here, so the substring match on the three columns is built into
            // the database query rather than run in memory.
            if (filter != null)
                query = query.Where(k => k.Bezeichnung.Contains(filter) || k.Konnektorname.Contains(filter) || k.IPAddress.Contains(filter));
            // Written on every call, so the stored filter always mirrors the value in effect for
            // this request.
            Cookies.Set(Response, "TMSKonnektorFilter", filter);
            #endregion

            #region Konnektoren
            List<BRIRENEX.Konnektor.Models.Konnektor> konnektoren = await query.OrderBy(k => k.Bezeichnung).ToListAsync();
            // All group links are loaded with both navigations, because they serve the group
            // filter, the group dropdown and the per-connector group lists.
            List<KonnektorGruppe> konnektorGruppen = await _context.KonnektorGruppe
                .Include(k => k.Konnektor)
                .Include(k => k.Gruppe)
                .ToListAsync();
            #endregion

            #region gruppeselektiert
            if ((gruppe == null) & FromMenu)
                gruppe = Cookies.Get(Request, "TMSKonnektorGruppe");
            // The group is matched by name, and membership is then tested on Bezeichnung, not on
            // KonnektorId.
            if (gruppe != null)
                konnektoren = [.. konnektoren.Where(k => konnektorGruppen.Where(ktg => ktg.Gruppe.Gruppenname == gruppe).Select(kt => kt.Konnektor.Bezeichnung).ToList().Contains(k.Bezeichnung))];
            Cookies.Set(Response, "TMSKonnektorGruppe", gruppe);
            #endregion

            #region Gruppenliste befüllen
            // Names come only from link rows, so a group with no connector linked to it does not
            // appear in the dropdown.
            var konnektorgruppen = konnektorGruppen.Select(g => g.Gruppe.Gruppenname).Distinct().OrderBy(s => s);
            ViewData["Gruppen"] = new SelectList(konnektorgruppen, gruppe);
            #endregion

            #region Markstore
            #region Markliste
            // Marks are private to each user and are selected by the logged-in user name.
            List<KonnektorMark> konnektormarks = await _context.KonnektorMark.Where(m => m.Benutzer == User.Identity.Name).ToListAsync();

            #endregion
            // versuch aus Cookies zu laden
            if ((Markstore == null) & (konnektormarks.Count > 0) & FromMenu)
            {
                string? markstorecookie = Cookies.Get(Request, "TMSKonnektorMarkstore");
                if (markstorecookie != null)
                {
                    // The cookie is written by this method as Markstore + '|' + showMarkstore, so
                    // it holds one separator. For example "A|on" restores mark "A" with the mark
                    // filter on.
                    var store = markstorecookie.Split('|');
                    Markstore = store[0];
                    showMarkstore = store[1];
                }
            }
            //prüfen ob seleektiert 
            if (showMarkstore == "on")
            {
                // The mark filter applies only when the checkbox value is "on". Connectors are
                // kept if their id appears among the marks of the chosen mark name.
                var konids = konnektormarks.Where(m => m.MarkName == Markstore).Select(m => m.KonnektorId).Distinct().ToList();
                konnektoren = [.. konnektoren.Where(kt => konids.Contains(kt.KonnektorId))];
            }
            // Cookie setzen
            Cookies.Set(Response, "TMSKonnektorMarkstore", Markstore + '|' + showMarkstore);
            // A second cookie holds just the mark name, separate from the combined
            // mark-and-checkbox cookie above.
            Cookies.Set(Response, "TMSKonMarkstore", Markstore);

            #region Markliste befüllen
            // Mark names are de-duplicated and ordered with NumberComparer instead of plain string
            // order.
            ViewData["MarkList"] = new SelectList(konnektormarks.Select(m => m.MarkName).Distinct().OrderBy(m => m, new NumberComparer()).ToList(), Markstore);
            #endregion




            #endregion

            #region sortedColumn
            if (sortedColumn == null)
            {
                var sortedInfo = Cookies.Get(Request, "TMSKonnektorListeSorting");
                if (sortedInfo != null)
                {
                    // Stored as column + '|' + sequence further down. For example
                    // "IPAddress|sorted-desc" restores a descending IP sort.
                    var info = sortedInfo.Split('|');
                    sortedColumn = info[0];
                    sortedSequence = info[1];
                }
            }


            // The list arrives already ordered by Bezeichnung, and LINQ OrderBy is stable. Sorting
            // by TIStatus therefore keeps connectors with equal status in Bezeichnung order. Any
            // sequence other than "sorted-desc" sorts ascending.
            switch (sortedColumn)
            {
                case "Bezeichnung":
                    if (sortedSequence == "sorted-desc")
                        konnektoren = konnektoren.OrderByDescending(b => b.Bezeichnung).ToList();
                    else
                        konnektoren = konnektoren.OrderBy(b => b.Bezeichnung).ToList();
                    break;
                case "Konnektorname":
                    if (sortedSequence == "sorted-desc")
                        konnektoren = konnektoren.OrderByDescending(b => b.Konnektorname).ToList();
                    else
                        konnektoren = konnektoren.OrderBy(b => b.Konnektorname).ToList();
                    break;
                case "IPAddress":
                    if (sortedSequence == "sorted-desc")
                        konnektoren = konnektoren.OrderByDescending(b => b.IPAddress, new IPComparer()).ToList();
                    else
                        konnektoren = konnektoren.OrderBy(a => a.IPAddress, new IPComparer()).ToList();
                    break;
                case "LANStatus":
                    if (sortedSequence == "sorted-desc")
                        konnektoren = konnektoren.OrderByDescending(b => b.LANStatus).ToList();
                    else
                        konnektoren = konnektoren.OrderBy(a => a.LANStatus).ToList();
                    break;
                case "LANTimestamp":
                    if (sortedSequence == "sorted-desc")
                        konnektoren = konnektoren.OrderByDescending(b => b.LANTimestamp).ToList();
                    else
                        konnektoren = konnektoren.OrderBy(a => a.LANTimestamp).ToList();
                    break;
                case "TIStatus":
                    if (sortedSequence == "sorted-desc")
                        konnektoren = konnektoren.OrderByDescending(b => b.TIStatus).ToList();
                    else
                        konnektoren = konnektoren.OrderBy(a => a.TIStatus).ToList();
                    break;
                case "TITimestamp":
                    if (sortedSequence == "sorted-desc")
                        konnektoren = konnektoren.OrderByDescending(b => b.TITimestamp).ToList();
                    else
                        konnektoren = konnektoren.OrderBy(a => a.TITimestamp).ToList();
                    break;
                case "SISStatus":
                    if (sortedSequence == "sorted-desc")
                        konnektoren = konnektoren.OrderByDescending(b => b.SISStatus).ToList();
                    else
                        konnektoren = konnektoren.OrderBy(a => a.SISStatus).ToList();
                    break;
                // This case label sorts by SISTimestamp.
                case "SISimestamp":
                    if (sortedSequence == "sorted-desc")
                        konnektoren = konnektoren.OrderByDescending(b => b.SISTimestamp).ToList();
                    else
                        konnektoren = konnektoren.OrderBy(a => a.SISTimestamp).ToList();
                    break;
                // A null or unknown column falls back to Bezeichnung ascending, and both values
                // are reset so the cookie and the view show the sort actually used.
                default:
                    konnektoren = konnektoren.OrderBy(b => b.Bezeichnung).ToList();
                    sortedColumn = "Bezeichnung"; sortedSequence = "sorted-asc";
                    break;
            }
            #endregion

            #region Konnektorview
            List<KonnektorView> konnektorView = new List<KonnektorView>();
            // Extra infos and product infos are each loaded in full once and matched to connectors
            // in memory, avoiding one query per connector.
            List<KonnektorAdditionalInfo> konnektorAdditionalInfos = await _context.KonnektorAdditionalInfo.ToListAsync();
            List<KonnektorProduktInfo> konnektorProduktInfos = await _context.KonnektorProduktInfo.ToListAsync();

            foreach (BRIRENEX.Konnektor.Models.Konnektor konnektor in konnektoren)
            {
                // ProductVendorID comes from the first product info row for the connector, or is
                // null if there is none.
                konnektorView.Add(new KonnektorView
                {
                    Konnektor = konnektor,
                    Gruppen = konnektorGruppen.Where(g => g.Konnektor.KonnektorId == konnektor.KonnektorId).Select(g => g.Gruppe).Distinct().OrderBy(g => g.Gruppenname).ToList(),
                    AdditionalInfos = konnektorAdditionalInfos.Where(a => a.KonnektorId == konnektor.KonnektorId).ToList(),
                    ProductVendorID = konnektorProduktInfos.Where(p => p.KonnektorId == konnektor.KonnektorId).FirstOrDefault()?.ProductVendorID,


                }); ;
            }
            #endregion

            string adinfo = await TerminalManagementsystem.Data.Parameters.GetParameter(_context, "ShowAdditionalInfo", "true", "true");
            // A null parameter is shown as "false", and otherwise the value is lower-cased for the
            // view.
            ViewBag.AdditionalInfo = adinfo == null ? "false" : adinfo.ToLower();
            string infoList = await TerminalManagementsystem.Data.Parameters.GetParameter(_context, "StandardInfoSubjectList", "Standort;Arbeitsplatz;Kontakt", "Standort;Arbeitsplatz;Kontakt");
            string[] infolist = infoList.Split(";");
            // Subjects are separated by ';', trimmed and sorted alphabetically. For example
            // "Standort; Kontakt" becomes Kontakt, Standort.
            ViewData["InfoList"] = new SelectList(infolist.Select(s => s.Trim()).OrderBy(g => g).ToList());

            #region cookie für sortierung schreiben
            // Stores the sort actually applied, including the default chosen in the switch.
            TerminalManagementsystem.Data.Cookies.Set(Response, "TMSKonnektorListeSorting", sortedColumn + '|' + sortedSequence);
            #endregion


            ViewBag.showMarkstore = showMarkstore == "on";
            ViewBag.sortedColumn = sortedColumn;
            ViewBag.sortedSequence = sortedSequence;
            ViewBag.Konnektoren = true;
            ViewBag.KonnektorListe = true;
            ViewBag.BroadView = true;
            ViewBag.Berechtigung = berechtigungen;
            ViewBag.Filter = filter;
            string refresh = "60";
            refresh = await TerminalManagementsystem.Data.Parameters.GetParameter(_context, "KonnektorListeRefreshInSec", refresh, refresh);
            // Seconds are turned into milliseconds, so "60" gives 60000. A value of "0" is
            // replaced by 86400 seconds, giving 86400000 ms, one day.
            ViewBag.konnektorRefresh = (int.Parse(refresh == "0" ? "86400" : refresh)) * 1000;
            string? interval = await TerminalManagementsystem.Data.Parameters.GetParameter(_context, "KonnektorProveInterval", "300", "300");
            // A null interval sets the service value to 0. Otherwise the parameter text is parsed
            // as an integer.
            if (interval != null)
                ViewBag.Service = int.Parse(interval);
            else
                ViewBag.Service = 0; // ServiceIntervall aus
            // The view receives the connectors in their final filtered and sorted order.
            return View(konnektorView);

            
        }
    }
}
