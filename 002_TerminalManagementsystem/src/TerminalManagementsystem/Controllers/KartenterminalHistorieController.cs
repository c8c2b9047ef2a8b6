/*
 * Serves a paged, filterable list of card-terminal history entries, limited to the tenant ids
 * listed in the signed-in user's "mids" claim. Index checks the "Kartenterminals.Read" grant and
 * then loads entries through one of two query helpers, which share the same tenant and six-field
 * text filter. It then narrows the list in memory by user name and by a named mark set, sorts it
 * and cuts out one page. Filter, user, mark and sort choices are written to cookies so that later
 * requests that omit them can restore the previous state.
 */
namespace TerminalManagementsystem.Controllers
{
    using System.Text.Json;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.EntityFrameworkCore;
    using TerminalManagementsystem.Data;
    using TerminalManagementsystem.Models;

    [Authorize]
    public class KartenterminalHistorieController : Controller
    {
        /// <summary>
        /// Shared by every query in this controller: history, tenants, marks and parameter lookups.
        /// </summary>
        private readonly TMSContext _context;

        public KartenterminalHistorieController(TMSContext context)
        {
            this._context = context;
        }

        /// <summary>
        /// Fetches the function names granted to the user through MasterData; Index checks this
        /// list for "Kartenterminals.Read".
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            var md = new MasterData(this._context);
            return await md.getGrantedFunctionList(user);
        }

        /// <summary>
        /// NonAction keeps this public helper from being routed as an endpoint. Both time bounds
        /// are inclusive, so an entry stamped exactly at bis is returned.
        /// </summary>
        [NonAction]
        public async Task<List<Kartenterminalhistorie>> GetHistoryItemsBetween(List<int> mandantIds, DateTime von, DateTime bis, string filter)
        {
            var items = this._context.Kartenterminalhistorie
                .Include(h => h.Kartenterminal)
                .Include(h => h.Kartenterminal.Mandant)
                .Where(h => mandantIds.Contains(h.Kartenterminal.MandantId))
                .Where(h => h.DatumZeit >= von && h.DatumZeit <= bis);

            // A null filter skips the text condition entirely; otherwise an entry matches if any
            // of the six fields contains the text.
            if (filter != null)
            {
                items = items.Where(
                    k => k.Kartenterminal.SICCTName.Contains(filter) ||
                    k.Kartenterminal.SerialNumber.Contains(filter) ||
                    k.Kartenterminal.MacAdresse.Contains(filter) ||
                    k.Kartenterminal.IpAdresse.Contains(filter) ||
                    k.Benutzer.Contains(filter) ||
                    k.Aktion.Contains(filter));

            }

            // Newest ids come first. Index re-sorts with stable LINQ ordering afterwards, so this
            // order survives only as the tie-breaker among equal sort keys.
            return await items.OrderByDescending(h => h.KThistorieId).ToListAsync();
        }

        /// <summary>
        /// Has no upper bound, so entries stamped after the request time still appear. Index always
        /// sets von before calling it.
        /// </summary>
        [NonAction]
        public async Task<List<Kartenterminalhistorie>> GetHistoryItemsWithinFilteredByPeriodInHours(List<int> mandantIds, DateTime? von, string filter)
        {
            var items = this._context.Kartenterminalhistorie
                 .Include(h => h.Kartenterminal)
                 .Include(h => h.Kartenterminal.Mandant)
                .Where(h => mandantIds.Contains(h.Kartenterminal.MandantId))
                .Where(h => h.DatumZeit >= von)
                ;

            if (filter != null)
            {
                items = items.Where(
                    k => k.Kartenterminal.SICCTName.Contains(filter) ||
                        k.Kartenterminal.SerialNumber.Contains(filter) ||
                        k.Kartenterminal.MacAdresse.Contains(filter) ||
                        k.Kartenterminal.IpAdresse.Contains(filter) ||
                        k.Benutzer.Contains(filter) ||
                        k.Aktion.Contains(filter));
            }
            return await items.OrderByDescending(h => h.KThistorieId).ToListAsync();
        }

        /// <summary>
        /// Gives the distinct user names across all history of the tenants, sorted alphabetically
        /// and not limited to the selected time window. It feeds the user dropdown.
        /// </summary>
        [NonAction]
        public async Task<List<string>> GetBenutzer(List<int> mandantIds)
        {
            return await this._context.Kartenterminalhistorie
                .Include(h => h.Kartenterminal)
                .Include(h => h.Kartenterminal.Mandant)
                .Where(h => mandantIds.Contains(h.Kartenterminal.MandantId))
                .Select(m => m.Benutzer)
                .Distinct()
                .OrderBy(m => m)
                .ToListAsync();
        }

        public async Task<IActionResult> Index(int pageSize, int pageNumber, string filter, string info, string Markstore, DateTime? von, DateTime? bis, string Benutzer, string liveModus, string sortedColumn, string sortedSequence, bool FromMenu = false)
        {
            // A user without the read grant is redirected to the login page.
            var berechtigungen = await this.getBerechtigungen(this.User?.Identity?.Name);
            if (!berechtigungen.Contains("Kartenterminals.Read"))
            {
                return this.RedirectToAction("Login", "Benutzer");
            }

            // The claim holds a JSON array of tenant ids, for example "[1,4]".
            var mids = this.User.FindFirst("mids").Value;
            var mandantIds = JsonSerializer.Deserialize<List<int>>(mids);

            // Only ids that match existing tenant rows are passed on to the queries.
            var MandantList = await this._context.Mandant.Where(m => mandantIds.Contains(m.MandantId)).ToListAsync();
            var items = MandantList.Select(m => m.MandantId).ToList();

            // The saved text filter is restored only when no filter was sent and no page was
            // requested, for example on first entry.
            if (filter == null && pageNumber == 0)
            {
                filter = Cookies.Get(this.Request, "TMSKartenterminalHistorieFilter");
            }

            List<Kartenterminalhistorie> view = new List<Kartenterminalhistorie>();
            // Controls whether the end time is sent back to the view.
            bool modifyBis = true; ;

            // If only a start is given, the end defaults to now but is not echoed back, so the end
            // field stays empty and later requests keep moving up to the current time.
            if (von != null && bis == null)
            {
                bis = DateTime.Now;
                modifyBis = false;
            }
            if (von == null)
            {
                // Without a start the window is the last hour, for example 13:15 to 14:15 for a
                // request at 14:15.
                von = DateTime.Now.AddHours(-1);
            }
            if (bis == null)
            {
                bis = DateTime.Now;
            }

            // Live mode ignores any given end and loads everything since von.
            if (liveModus == "on")
            {
                bis = DateTime.Now;
                view = await this.GetHistoryItemsWithinFilteredByPeriodInHours(items, von, filter);
            }
            else
            {
                // Both bounds are always set by this point because of the defaults above.
                if (von != null && bis != null)
                {
                    view = await this.GetHistoryItemsBetween(items, von.Value, bis.Value, filter);
                }
            }

            // Stored even when null, which overwrites an earlier filter.
            Cookies.Set(this.Response, "TMSKartenterminalHistorieFilter", filter);

            if (Benutzer == null && pageNumber == 0)
            {
                Benutzer = Cookies.Get(this.Request, "TMSKartenterminalHistorieBenutzer");
            }

            if (Benutzer != null)
            {
                // Exact, case-sensitive match on the user name, applied in memory after the
                // database query.
                view = view.Where(v => v.Benutzer.Equals(Benutzer)).OrderByDescending(v => v.KThistorieId).ToList();
            }

            Cookies.Set(this.Response, "TMSKartenterminalHistorieBenutzer", Benutzer);
            ViewBag.Count = view.Count();

            var Marks = await this._context.KartenterminalMark.Where(m => m.Benutzer == this.User.Identity.Name).ToListAsync();
            string msg;

            // The mark set is restored from its cookie only when coming from the menu with no mark
            // chosen and the user owns marks. The cookie has the form "name|on".
            if (Markstore == null && Marks.Count > 0 && FromMenu)
            {
                msg = Cookies.Get(this.Request, "TMSKartenterminalMarkstore");
                if (msg != null)
                {
                    var tokens = msg.Split('|');
                    var turnedOn = tokens[1];
                    if (turnedOn == "on")
                    {
                        Markstore = tokens[0];
                    }
                }
            }

            // "Alle" means no mark restriction; otherwise only terminals in the chosen mark set
            // remain.
            if (Markstore != null && Markstore != "Alle")
            {
                var ktids = Marks.Where(m => m.MarkName == Markstore).Select(m => m.KartenterminalId)
                           .Distinct()
                           .ToList();

                view = view.Where(kt => ktids.Contains(kt.KartenterminalId)).ToList();
            }

            // The cookie is cleared when no specific mark set is active.
            Cookies.Set(this.Response, "TMSKartenterminalMarkstore", Markstore == null || Markstore == "Alle" ? null : Markstore + "|on");

            var MarkNames = Marks.Select(m => m.MarkName).Distinct().ToList();
            // Mark names are offered in NumberComparer order, with the current choice preselected.
            this.ViewData["MarkList"] = new SelectList(MarkNames.OrderBy(m => m, new NumberComparer()), Markstore);

            // Counted after all in-memory filters, so paging reflects exactly what can be shown.
            int cnt = view.Count();

            if (pageNumber == 0)
            {
                pageNumber = 1;
            }

            // The standard page size applies only when the request gave none and the parameter
            // parses to a nonzero number.
            var sPageSize = await Parameters.GetParameter(this._context, "StandardPageSize", "100", "100");

            int ipageSize;
            if (int.TryParse(sPageSize, out ipageSize))
            {
                if (pageSize == 0 && ipageSize != 0)
                {
                    pageSize = ipageSize;
                }
            }

            // Ceiling division: 250 entries at size 100 give 2, and since 200 < 250 the count
            // becomes 3.
            var pageCount = cnt / pageSize;
            if (pageCount * pageSize < cnt)
            {
                pageCount++;
            }

            // An out-of-range page falls back to the first. With no entries pageCount is 0, so
            // page 1 is shown empty.
            if (pageNumber > pageCount)
            {
                pageNumber = 1;
            }

            // sorting

            if (sortedColumn == null)
            {
                // The sort cookie has the form "column|sequence".
                var sort = Cookies.Get(this.Request, "TMSKartenterminalHistorieSorting");
                if (sort != null)
                {
                    var tokens = sort.Split('|');
                    sortedColumn = tokens[0];
                    sortedSequence = tokens[1];
                }
            }

            // Any sequence other than "sorted-desc" sorts in ascending order.
            switch (sortedColumn)
            {
                case "SICCTName":
                        if (sortedSequence == "sorted-desc")
                        {
                            view = view.OrderByDescending(b => b.Kartenterminal.SICCTName).ToList();
                        }
                        else
                        {
                            view = view.OrderBy(b => b.Kartenterminal.SICCTName).ToList();
                        }

                    break;

                case "IpAdresse":
                        if (sortedSequence == "sorted-desc")
                        {
                            // IPComparer decides the address order rather than plain string
                            // comparison.
                            view = view.OrderByDescending(b => b.Kartenterminal.IpAdresse, new IPComparer()).ToList();
                        }
                        else
                        {
                            view = view.OrderBy(a => a.Kartenterminal.IpAdresse, new IPComparer()).ToList();
                        }

                    break;

                case "MacAdresse":
                        if (sortedSequence == "sorted-desc")
                        {
                            view = view.OrderByDescending(b => b.Kartenterminal.MacAdresse).ToList();
                        }
                        else
                        {
                            view = view.OrderBy(b => b.Kartenterminal.MacAdresse).ToList();
                        }

                    break;

                case "DatumZeit":
                        if (sortedSequence == "sorted-desc")
                        {
                            view = view.OrderByDescending(b => b.DatumZeit).ToList();
                        }
                        else
                        {
                            view = view.OrderBy(b => b.DatumZeit).ToList();
                        }

                    break;

                case "Benutzer":
                        if (sortedSequence == "sorted-desc")
                        {
                            view = view.OrderByDescending(b => b.Benutzer).ToList();
                        }
                        else
                        {
                            view = view.OrderBy(b => b.Benutzer).ToList();
                        }

                    break;

                // An unknown or missing column falls back to newest first, and the names are
                // normalised so the cookie and the view receive a valid state.
                default:
                    view = view.OrderByDescending(b => b.DatumZeit).ToList();

                    sortedColumn = "DatumZeit";
                    sortedSequence = "sorted-desc";
                    break;
            }

            Cookies.Set(this.Response, "TMSKartenterminalHistorieSorting", sortedColumn + "|" + sortedSequence);

            // For example, page 3 at size 100 skips 200 entries and takes the next 100.
            var view_with_paging = view.Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToList();

            // The current user filter is preselected in the dropdown.
            this.ViewData["Benutzer"] = new SelectList(await this.GetBenutzer(items), Benutzer);

            msg = await Parameters.GetParameter(this._context, "ShowAdditionalInfo", "True", "True");
            // The view receives a lowercase flag string, or "false" when the parameter is null.
            this.ViewBag.AdditionalInfo = msg == null ? "false" : msg.ToLower();

            msg = await Parameters.GetParameter(this._context, "StandardInfoSubjectList", "Standort;Arbeitsplatz;Kontakt", "Standort;Arbeitsplatz;Kontakt");
            // The semicolon-separated subjects are trimmed and sorted, and info is preselected.
            var tokens2 = msg.Split(";");
            this.ViewData["InfoList"] = new SelectList(tokens2.Select(s => s.Trim())
                .OrderBy(g => g)
                .ToList(), info);

            this.ViewBag.Filter = filter;
            this.ViewBag.sortedColumn = sortedColumn;
            this.ViewBag.sortedSequence = sortedSequence;
            this.ViewBag.pageSize = pageSize;
            this.ViewBag.Count = cnt;
            this.ViewBag.pCount = pageCount;
            this.ViewBag.pNumber = pageNumber;
            this.ViewBag.Filter = filter;
            this.ViewBag.Berechtigung = berechtigungen;
            this.ViewBag.BroadView = true;
            this.ViewBag.Kartenterminals = true;
            this.ViewBag.Logs = true;
            if (von != null)
            {
                // Formatted for an HTML datetime-local input.
                this.ViewBag.Von = von?.ToString("yyyy-MM-ddTHH:mm");
            }

            if (bis != null && modifyBis)
            {
                this.ViewBag.Bis = bis?.ToString("yyyy-MM-ddTHH:mm");
            }

            var ms = "30";
            var g = await Parameters.GetParameter(this._context, "KartenterminalHistorieRefreshInSec", ms, ms);
            ms = g;
            // Converts seconds to milliseconds, so "30" gives 30000. A value of "0" becomes 86400
            // seconds, which is one day.
            this.ViewBag.RefreshInSec = int.Parse(ms == "0" ? "86400" : ms) * 1000;

            return this.View(view_with_paging);
        }
    }
}
