/*
 * Manages card-terminal proxy entries, each linking a Boarding (found by its SICCT name) to a
 * Konnektor with a UDP and a TCP IP/port pair. Index filters entries by the mandant ids in the
 * user's "mids" claim, then sorts and pages them in memory and keeps the filter and sort in
 * cookies. The other actions return JSON and come in pairs: a Show action builds HTML form markup,
 * and a Submit action validates the form and saves it. The global "ProxyServiceStatus" parameter
 * is written here as "true", "false" or "reset". The log view reads recent ProxyKartenterminalLog
 * rows, and EditProxyOnChange suggests proxy IPs from the WireGuard tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using System.Diagnostics;                       // Stopwatch, ...

using Microsoft.AspNetCore.Authorization;       // for Authorization
using Microsoft.AspNetCore.Http;                // IHttpContextAccessor, ...
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Configuration;       // Zugriff auf appsettings.json
using TerminalManagementsystem.Data;            // TMS Parameters
using TerminalManagementsystem.Models;
using System.Security.Claims;
using System.Net;
using System.Net.Sockets;
using BRIRENEX.Konnektor.Models;
using System.Text.Json;

namespace TerminalManagementsystem.Controllers
{
    #region **************** authentication of access rights
    // Every action needs an authenticated user. Index, ChangeProxyActivation and DeleteProxyEntry
    // also require the three read grants returned by getBerechtigungen.
    [Authorize]
    #endregion
    public class KartenterminalProxyController : Controller
    {

        /// <summary>
        /// Returns the names of the functions granted to the user, loaded through MasterData. The
        /// name may be null when the identity carries none; the result then depends on
        /// getGrantedFunctionList.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            MasterData masterdata = new MasterData(_context);
            return await masterdata.getGrantedFunctionList(user);
        }
        
        /// <summary>
        /// Injected through the constructor. Every query and save in this controller goes through
        /// this one context.
        /// </summary>
        private readonly TMSContext _context;

        public KartenterminalProxyController(TMSContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Loads the proxy entries with Boarding, Subnet and Konnektor, limited to boardings whose
        /// subnet belongs to one of the given mandants. A null filter means no text filter.
        /// Otherwise an entry is kept when any of four fields contains the filter text. The result
        /// is materialized, so Index sorts and pages in memory.
        /// </summary>
        private async Task<List<ProxyKartenterminal>> getFilteredView(string? filter, List<int> mids) {
            var view = _context.ProxyKartenterminal.Include(p => p.Boarding).Include(p => p.Boarding.Subnet).Include(p => p.Konnektor)
                .Where(b => mids.Contains(b.Boarding.Subnet.MandantId));//alle Boardings der BKs der zugeordneten Mandanten

            if (filter != null)
                view = view.Where(k => k.Boarding.SICCTName.Contains(filter) || k.Boarding.IpAdresse.Contains(filter) || k.Konnektor.Bezeichnung.Contains(filter) || k.Konnektor.IPAddress.Contains(filter)); // 'like' select

            return await view.ToListAsync();
        }

        #region snippet_Index
        /// <summary>
        /// A pageNumber of 0 marks a fresh call, for example a first visit or a new page size. It
        /// makes the stored filter cookie apply and is later turned into page 1.
        /// </summary>
        public async Task<IActionResult> Index(int pageSize, int pageNumber, string filter, string liveModus, string? sortedColumn, string? sortedSequence)
        {
            //Berechtigung prüfen
            var berechtigungen = await getBerechtigungen(this.User?.Identity?.Name);
            // All three read grants must be present. A missing one sends the user to the login
            // page instead of showing an error.
            if (!(berechtigungen.Contains("Verbindung.Read") && berechtigungen.Contains("Konnektoren.Read") && berechtigungen.Contains("Kartenterminals.Read")))
            {
                return RedirectToAction("Login", "Benutzer");
            }

            // The claim must be present. It holds the mandant ids as a JSON int array, such as
            // "[1,3]", which becomes [1, 3].
            string mids = this.User.FindFirst("mids").Value;
            List<int> midsList = JsonSerializer.Deserialize<List<int>>(mids);

            int pCount;
            List<ProxyKartenterminal> view_with_paging, view_wo_paging;

            // The cookie filter is restored only on a fresh call. A paging request that sends no
            // filter keeps it null, and the next line then stores null in the cookie.
            if (filter == null && pageNumber == 0)                      // called without a filter string or new pagesize
                filter = Cookies.Get(Request, "TMSKartenterminalProxyFilter");
            // The cookie always mirrors the filter actually used, so the next fresh call restores
            // it.
            Cookies.Set(Response, "TMSKartenterminalProxyFilter", filter);
    
            view_wo_paging = await getFilteredView(filter, midsList);

            // Without a requested column, the sort from the previous call is reused from the
            // cookie.
            if (sortedColumn == null)                                           // called without any sorted column and sequence
            {
                string kartenterminalProxySorting = Cookies.Get(Request, "TMSKartenterminalProxySorting");
                if (kartenterminalProxySorting != null)
                {
                    // The cookie value has the form "column|sequence", for example
                    // "Konnektor|sorted-desc", which gives column "Konnektor" and sequence
                    // "sorted-desc". It needs the '|' for index 1 to exist.
                    string[] sorting = kartenterminalProxySorting.Split('|');
                    sortedColumn = sorting[0];
                    sortedSequence = sorting[1];
                }
            }

            // Every column sorts ascending unless the sequence is exactly "sorted-desc". IP
            // columns are ordered with IPComparer instead of plain string order.
            switch (sortedColumn)
            {
                case "SICCTName": if (sortedSequence == "sorted-desc") view_wo_paging = view_wo_paging.OrderByDescending(b => b.Boarding.SICCTName).ToList(); else view_wo_paging = view_wo_paging.OrderBy(b => b.Boarding.SICCTName).ToList(); break; // sort request
                case "Kartenterminal IpAdresse": if (sortedSequence == "sorted-desc") view_wo_paging = view_wo_paging.OrderByDescending(b => b.Boarding.IpAdresse, new IPComparer()).ToList(); else view_wo_paging = view_wo_paging.OrderBy(a => a.Boarding.IpAdresse, new IPComparer()).ToList(); break; // sort request
                case "Konnektor IpAdresse": if (sortedSequence == "sorted-desc") view_wo_paging = view_wo_paging.OrderByDescending(b => b.Konnektor.IPAddress, new IPComparer()).ToList(); else view_wo_paging = view_wo_paging.OrderBy(a => a.Konnektor.IPAddress, new IPComparer()).ToList(); break; // sort request
                case "Proxy TCP IpAdresse": if (sortedSequence == "sorted-desc") view_wo_paging = view_wo_paging.OrderByDescending(b => b.tcpIp, new IPComparer()).ToList(); else view_wo_paging = view_wo_paging.OrderBy(a => a.tcpIp, new IPComparer()).ToList(); break; // sort request
                case "Proxy UDP IpAdresse": if (sortedSequence == "sorted-desc") view_wo_paging = view_wo_paging.OrderByDescending(b => b.udpIp, new IPComparer()).ToList(); else view_wo_paging = view_wo_paging.OrderBy(a => a.udpIp, new IPComparer()).ToList(); break; // sort request
                case "Konnektor": if (sortedSequence == "sorted-desc") view_wo_paging = view_wo_paging.OrderByDescending(b => b.Konnektor.Bezeichnung).ToList(); else view_wo_paging = view_wo_paging.OrderBy(b => b.Konnektor.Bezeichnung).ToList(); break; // sort request
                case "tcpPort": if (sortedSequence == "sorted-desc") view_wo_paging = view_wo_paging.OrderByDescending(b => b.tcpPort).ToList(); else view_wo_paging = view_wo_paging.OrderBy(b => b.tcpPort).ToList(); break; // sort request
                case "udpPort": if (sortedSequence == "sorted-desc") view_wo_paging = view_wo_paging.OrderByDescending(b => b.udpPort).ToList(); else view_wo_paging = view_wo_paging.OrderBy(b => b.udpPort).ToList(); break; // sort request
                // An unknown or missing column sorts by SICCTName descending. It records
                // "DatumZeit"/"sorted-desc" as the active pair, which goes to the cookie and the
                // view.
                default:          view_wo_paging = view_wo_paging.OrderByDescending(b => b.Boarding.SICCTName).ToList(); sortedColumn = "DatumZeit"; sortedSequence = "sorted-desc";  break;
            }

            // Stores the sort actually applied, so a later call without sortedColumn repeats it.
            Cookies.Set(Response, "TMSKartenterminalProxySorting", sortedColumn + "|" + sortedSequence);

            // The total is taken before Skip/Take, so the view can show the full match count and
            // the number of pages.
            pCount = view_wo_paging.Count();                                // store the total records count before paging

            if (pageNumber == 0) pageNumber = 1;

            // init PageSize by stored parameter only if is not specified
            string intString = await Parameters.GetParameter(_context, "StandardPageSize", "100", "100");
            // If parsing fails, pageSizeParam is 0 and a pageSize of 0 stays as passed. A page
            // size sent by the caller always wins over the parameter.
            Int32.TryParse(intString, out int pageSizeParam);
            if (pageSize == 0 && pageSizeParam != 0) pageSize = pageSizeParam;

            // how many pages has this query
            int pCAmount = pCount / pageSize;
            // Rounds up: 250 records at size 100 give 250/100 = 2, and since 200 < 250 the result
            // is 3 pages.
            if (pCAmount * pageSize < pCount) pCAmount++;

            // if selection is only in last page, jump to page 1
            if (pageNumber > pCAmount) pageNumber = 1;

            // Page 3 at size 100 skips 200 and takes up to 100, so it shows records 201 to 250 of
            // 250. With no records, pCAmount is 0, pageNumber stays 1 and the list is empty.
            view_with_paging = view_wo_paging.Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToList();     // do the paging

            // Filter, sort and paging state go back to the view so its controls start from the
            // values actually used.
            ViewBag.Filter = filter;
            ViewBag.sortedColumn = sortedColumn;
            ViewBag.sortedSequence = sortedSequence;
            ViewBag.pageSize = pageSize;                                    // transfer ajax parms to view as defaults
            ViewBag.Count = pCount;                                         // total records count
            ViewBag.pCount = pCAmount;                                      // total pages count for this filter
            ViewBag.pNumber = pageNumber;                                   // transfer ajax parms to view as defaults
            ViewBag.Berechtigung = berechtigungen;

            // Flags read by the view; they do not affect the data returned.
            ViewBag.BroadView = true;
            ViewBag.Proxy = true;
            ViewBag.Verbindung = true;

            // Live mode is on only for the checkbox value "on".
            ViewBag.LiveModus = liveModus == "on";
            // Only the exact value "true" counts as active, so "false", "reset" or a missing value
            // all show the proxy as inactive.
            ViewBag.ProxyActivated = await Parameters.GetParameter(_context, "ProxyServiceStatus", null, null) == "true";

            string refreshInSec = "30";
            refreshInSec = await Parameters.GetParameter(_context, "KartenterminalProxyRefreshInSec", refreshInSec, refreshInSec);
            // Converts seconds to milliseconds: the default "30" gives 30000. "0" is replaced by
            // 86400 seconds, giving 86400000. A non-numeric parameter value makes Int32.Parse
            // throw.
            ViewBag.RefreshInSec = (Int32.Parse(refreshInSec == "0" ? "86400" : refreshInSec) * 1000);

            return View(view_with_paging);
        }
        #endregion


        /// <summary>
        /// Writes "true" or "false" to ProxyServiceStatus. On missing grants it returns Forbid
        /// instead of redirecting to the login page as Index does.
        /// </summary>
        public async Task<IActionResult> ChangeProxyActivation(bool activated)
        {
            var berechtigungen = await getBerechtigungen(this.User?.Identity?.Name);
            if (!(berechtigungen.Contains("Verbindung.Read") && berechtigungen.Contains("Konnektoren.Read") && berechtigungen.Contains("Kartenterminals.Read")))
            {
                return Forbid();
            }
            string val = activated ? "true" : "false";
            await Parameters.SetParameter(_context, "ProxyServiceStatus", val, null, null);
            return Ok();
        }

        /// <summary>
        /// Acts only while the status is "true". It then writes "reset" and deletes log rows older
        /// than 24 hours. In any other state it changes nothing and still returns Ok.
        /// </summary>
        public async Task<IActionResult> ResetProxy()
        {
            string pss = await Parameters.GetParameter(_context, "ProxyServiceStatus", null, null);
            
            if (pss == "true")
            {
                await Parameters.SetParameter(_context, "ProxyServiceStatus", "reset", null, null);
                
                // DateTime.Compare below 0 means the timestamp is earlier than 24 hours before
                // now. These rows are loaded and then removed.
                var logs = await _context.ProxyKartenterminalLog.Where(l => DateTime.Compare(l.Timestamp, DateTime.Now.AddHours(-24)) < 0).ToListAsync();
                
                // SaveChanges runs only when there are rows to delete.
                if(logs.Any()) {
                    _context.ProxyKartenterminalLog.RemoveRange(logs);
                    await _context.SaveChangesAsync();
                }
            }
            return Ok();
        }

        /// <summary>
        /// Sets the activated flag of one entry. An unknown id changes nothing and still returns
        /// Ok.
        /// </summary>
        public async Task<IActionResult> ChangeKartenterminalActivation(int proxyid, bool activated)
        {
            ProxyKartenterminal? pe = await _context.ProxyKartenterminal.FindAsync(proxyid);
            if(pe != null) {
                pe.activated = activated;
                _context.ProxyKartenterminal.Update(pe);
                await _context.SaveChangesAsync();
            }
            return Ok();
        }

        /// <summary>
        /// Returns {log} holding an HTML pre block, or null if anything throws. Only rows from the
        /// last 60 minutes are read, newest first. The proxy id, UDP and TCP filters run in memory
        /// before Take, so linecnt counts only lines that passed. With udp=false, a line whose text
        /// contains "UDP" is dropped even if it also contains "TCP".
        /// </summary>
        public async Task<JsonResult> ShowProxyLog(int? proxyid, bool udp, bool tcp, int linecnt = 25)
        {
            string log = "<pre>";
            try {
                var now = DateTime.Now;

                // Boarding is included because each output line shows the terminal's SICCT name.
                List<ProxyKartenterminalLog> proxylog = await _context.ProxyKartenterminalLog.Include(l => l.ProxyKartenterminal).Include(l => l.ProxyKartenterminal.Boarding).Where(t => DateTime.Compare(t.Timestamp, now.AddMinutes(-60)) > 0).OrderByDescending(l => l.Timestamp).ToListAsync();

                if(proxyid != null) {
                    proxylog = proxylog.Where(l => l.ProxyKartenterminalId == proxyid).ToList();
                }

                if(!udp) {
                    proxylog = proxylog.Where(l => l.Log.Contains("UDP") == false).ToList();
                }
                
                if(!tcp) {
                    proxylog = proxylog.Where(l => l.Log.Contains("TCP") == false).ToList();
                }

                // Takes the newest linecnt lines, because the list is already in descending
                // timestamp order.
                proxylog = proxylog.Take(linecnt).ToList();

                if (proxylog.Count > 0)
                {
                    foreach (ProxyKartenterminalLog l in proxylog)
                    {
                        // The timestamp shows hundredths of a second. The SICCT name and log text
                        // are HTML-encoded because the result is inserted as markup.
                        log += $"[{l.Timestamp.ToString("dd.MM.yyyy HH:mm:ss.ff")}] {l.Severity} {WebUtility.HtmlEncode(l.ProxyKartenterminal.Boarding.SICCTName)} {WebUtility.HtmlEncode(l.Log)}<br/>";
                    }
                }
                else
                {
                    // The same text appears whether no rows exist or the filters removed them all.
                    log += "Keine Log-Einträge der letzten 60 Minuten gefunden!";
                }
                log += "</pre>";
            } catch (Exception) { log = null; }
            
            return Json(new { log = log });
        }

        /// <summary>
        /// Needs the same three read grants as Index. Returns a user-facing message in both the
        /// denied and the not-found case, never an error status.
        /// </summary>
        public async Task<JsonResult> DeleteProxyEntry(int? proxyid)
        {
            string message = null;

            var berechtigungen = await getBerechtigungen(this.User?.Identity?.Name);
            if (!(berechtigungen.Contains("Verbindung.Read") && berechtigungen.Contains("Konnektoren.Read") && berechtigungen.Contains("Kartenterminals.Read")))
            {
                return Json(new { message = "Sie haben keine Berechtigung, den Proxy Eintrag zu löschen!" });
            }

            List<int> midsList = JsonSerializer.Deserialize<List<int>>(this.User.FindFirst("mids").Value);

            // The mandant condition is part of the lookup, so an id belonging to another mandant's
            // boarding is reported as not found.
            var proxyentry = await _context.ProxyKartenterminal.Include(p => p.Boarding).Where(p => p.ProxyKartenterminalId == proxyid && midsList.Contains(p.Boarding.Subnet.MandantId)).FirstOrDefaultAsync();

            if(proxyentry != null) 
            {
                _context.Remove(proxyentry);
                await _context.SaveChangesAsync();
                // The name still comes from the Boarding loaded by Include, after the entry was
                // removed.
                message = "Der Proxy Eintrag zum Kartenterminal \"" + proxyentry.Boarding.SICCTName + "\" wurde gelöscht!";
            }
            else
                message = "Der Proxy Eintrag wurde nicht gefunden!";
            
            return Json(new { message = message });
        }

        #region add
        /// <summary>
        /// Builds the add-dialog markup. The port fields are preset to the lowest free UDP port
        /// from 4743 and TCP port from 50001. The terminal and Konnektor fields get datalists.
        /// </summary>
        public async Task<JsonResult> AddProxyEntryShow()
        {
            string content = "";

            int startudp = 4743;
            int starttcp = 50001;

            string mids = this.User.FindFirst("mids").Value;
            List<int> midsList = JsonSerializer.Deserialize<List<int>>(mids);

            // Loads all proxy entries across all mandants, so ports and already-proxied terminals
            // count globally.
            var proxyEntries = await _context.ProxyKartenterminal.Include(p => p.Boarding).ToListAsync();

            // Steps up to the first unused port, not past the highest one. With UDP ports 4743,
            // 4744 and 4746 in use, startudp becomes 4745.
            while(proxyEntries.Where(p => p.udpPort == startudp).Any()){ startudp++; }
            while(proxyEntries.Where(p => p.tcpPort == starttcp).Any()){ starttcp++; }

            var bl = _context.Boarding.Include(b => b.Subnet).Where(b => midsList.Contains(b.Subnet.MandantId)); //alle Boardings der Subnets der zugeordneten Mandanten
            // Keeps only boardings of the user's mandants whose SICCT name has no proxy entry yet.
            // The used names are gathered in memory and passed into the query as a list.
            var bords = await bl.Where(b => !(proxyEntries.Select(p => p.Boarding.SICCTName).ToList().Contains(b.SICCTName))).Select(b => b.SICCTName).ToListAsync(); //Nur ohne Proxy Boards

            string ktlist="<datalist id=\"ktlist\">";
            // Terminal names are sorted and HTML-encoded into the datalist options.
            foreach (var kt in bords.Order())
            {
                ktlist = ktlist + "<option value=\"" + WebUtility.HtmlEncode(kt) + "\">";
            }
            ktlist = ktlist + "</datalist>";

            // Konnektors are listed without a mandant restriction.
            var kons = await _context.Konnektor.Select(k => k.Bezeichnung).ToListAsync();

            string konlist="<datalist id=\"konlist\">";
            foreach (var kon in kons.Order())
            {
                konlist = konlist + "<option value=\"" + kon + "\">";
            }
            konlist = konlist + "</datalist>";

            content += "<dl class=\"row\">";
            content += $"<dt class=\"col-5\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(ProxyKartenterminal.Boarding))}</dt><dd class=\"col-7\"><input type=\"text\" class=\"form-control kartenterminal\" list=\"ktlist\"/ placeholder=\"SICCT Name?\"></dd>";
            content += $"<dt class=\"col-5 mt-1\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(ProxyKartenterminal.Konnektor))}</dt><dd class=\"col-7 mt-1\"><input type=\"text\" class=\"form-control konnektor\" list=\"konlist\" placeholder=\"Konnektor (Bezeichnung)?\"/></dd>";
            content += $"<dt class=\"col-5 mt-1\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(ProxyKartenterminal.udpIp))}</dt><dd class=\"col-4 mt-1\"><input type=\"text\" class=\"form-control udpip\" placeholder=\"IP-Addresse?\" /></dd><div class=\"dol-3\"></div>";
            // min and value both come from the first free port, so the dialog opens with a port
            // that passes the minimum check in AddProxyEntrySubmit.
            content += $"<dt class=\"col-5 mt-1\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(ProxyKartenterminal.udpPort))}</dt><dd class=\"col-4 mt-1\"><input type=\"number\" min=\"{startudp}\" class=\"form-control udpport\" value=\"{startudp}\"/></dd><div class=\"dol-3\"></div>";
            content += $"<dt class=\"col-5 mt-1\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(ProxyKartenterminal.tcpIp))}</dt><dd class=\"col-4 mt-1\"><input type=\"text\" class=\"form-control tcpip\" placeholder=\"IP-Addresse?\"/></dd><div class=\"dol-5\"></div>";
            content += $"<dt class=\"col-5 mt-1\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(ProxyKartenterminal.tcpPort))}</dt><dd class=\"col-4 mt-1\"><input type=\"number\" min=\"{starttcp}\" class=\"form-control tcpport\" value=\"{starttcp}\"/></dd><div class=\"dol-3\"></div>";
            content += "</dl>";
            content += "<div class=\"message mt-3 text-danger text-center\"></div>";
            content += ktlist;
            content += konlist;
            
            return Json(new { content = content });
        }

        /// <summary>
        /// Runs checks in a fixed order, and the first failure sets errormessage. message is set
        /// only after a successful save. Order: terminal given, Konnektor given, ports at or above
        /// the lowest free port, both IPs parse, the terminal/Konnektor pair is new, both ports
        /// unused, both names resolve.
        /// </summary>
        public async Task<JsonResult> AddProxyEntrySubmit(string kartenterminal, string konnektor, string udpip, int udpport, string tcpip, int tcpport)
        {
            string message = null;
            string errormessage = null;
            if(kartenterminal != null)
            {
                if(konnektor != null) 
                {
                    // check port validity
                    int startudp = 4743;
                    int starttcp = 50001;
                    
                    var proxyEntries = await _context.ProxyKartenterminal.Include(p => p.Konnektor).Include(p => p.Boarding).ToListAsync();

                    while(proxyEntries.Where(p => p.udpPort == startudp).Any()){ startudp++; }
                    while(proxyEntries.Where(p => p.tcpPort == starttcp).Any()){ starttcp++; }

                    // Passing the minimum does not make a port free. With 4743 and 4745 used,
                    // startudp is 4744, so 4745 passes here but is rejected by the exact check
                    // below.
                    if(udpport >= startudp)
                    {
                        if(tcpport >= starttcp)
                        {
                            // check if kte-kon-connction already exists
                            if(System.Net.IPAddress.TryParse(udpip, out _)) 
                            {
                                if(System.Net.IPAddress.TryParse(tcpip, out _)) 
                                {
                                    // A terminal may have several proxy entries, but only one per
                                    // Konnektor.
                                    if(!proxyEntries.Where(p => p.Boarding.SICCTName == kartenterminal).Where(p => p.Konnektor.Bezeichnung == konnektor).Any()) 
                                    {
                                        if(!proxyEntries.Where(p => p.udpPort == udpport).Any()) 
                                        {
                                            if(!proxyEntries.Where(p => p.tcpPort == tcpport).Any()) 
                                            {
                                                // FirstOrDefaultAsync on an int projection yields 0,
                                                // not null, when no name matches, so the > 0 test is
                                                // what catches an unknown terminal.
                                                int? ktid = await _context.Boarding.Where(k => k.SICCTName == kartenterminal).Select(k => k.BoardingId).FirstOrDefaultAsync();
                                                if(ktid != null && ktid > 0)
                                                {
                                                    int? konid = await _context.Konnektor.Where(k => k.Bezeichnung == konnektor).Select(k => k.KonnektorId).FirstOrDefaultAsync();
                                                    if(konid != null && konid > 0)
                                                    {
                                                        // New entries always start unconnected and
                                                        // deactivated. ChangeKartenterminalActivation
                                                        // switches them on later.
                                                        ProxyKartenterminal proxy = new ProxyKartenterminal() { BoardingId = ktid.Value, KonnektorId = konid.Value, udpIp = udpip, udpPort = udpport,  tcpIp = tcpip, tcpPort = tcpport, connected = false, activated = false };
                                                        _context.ProxyKartenterminal.Add(proxy);
                                                        await _context.SaveChangesAsync();
                                                        message = $"Die Kombination Kartenterminal=\"{kartenterminal}\" und Konnektor=\"{konnektor}\" wurde als Proxy-Eintrag erfolgreich angelegt.";
                                                    }
                                                    else { errormessage = "Der Konnektor \"" + konnektor + "\" konnte nicht in der Konnektor-Liste gefunden werden."; }
                                                }
                                                else { errormessage = "Der Kartenterminal \"" + kartenterminal + "\" konnte nicht in der Board-Liste gefunden werden."; }
                                            }
                                            else { errormessage = $"Der Proxy TCP Port {tcpport} ist schon in einem anderen Proxy Eintrag vorhanden!"; }
                                        }
                                        else { errormessage = $"Der Proxy UDP Port {udpport} ist schon in einem anderen Proxy Eintrag vorhanden!"; }
                                    }
                                    else { errormessage = $"Es besteht schon ein Proxy Datenatz mit der Kombination Kartenterminal=\"{kartenterminal}\" und Konnektor=\"{konnektor}\"! Geben Sie eine andere Kombination ein."; }
                                }
                                else { errormessage = "Die Proxy TCP IP-Adresse " + tcpip + " ist ungültig!"; }
                            }
                            else { errormessage = "Die Proxy UDP IP-Adresse " + udpip + " ist ungültig!"; }
                        } else { errormessage = $"Geben Sie als Proxy TCP Port mindestens die Größe {starttcp} an!"; }
                    } else { errormessage = $"Geben Sie als Proxy UDP Port mindestens die Größe {startudp} an!"; }
                } else { errormessage = "Sie haben keinen Konnektor angegeben!"; }
            } else { errormessage = "Sie haben kein Kartenterminal angegeben!"; }

            return Json(new { message = message, errormessage = errormessage });
        }
        #endregion

        #region edit
        /// <summary>
        /// Builds the edit-dialog markup. The terminal is shown as fixed text, so only the
        /// Konnektor, IPs and ports can change. An unknown id returns a plain message in place of
        /// the form.
        /// </summary>
        public async Task<JsonResult> EditProxyEntryShow(int proxyid)
        {
            string content="";

            // Both navigations are included because the form shows the terminal name and the
            // current Konnektor name.
            var proxyEntry = await _context.ProxyKartenterminal.Include(p => p.Boarding).Include(p => p.Konnektor).Where(p => p.ProxyKartenterminalId == proxyid).FirstOrDefaultAsync();
            var kons = await _context.Konnektor.Select(k => k.Bezeichnung).ToListAsync();

            string konlist="<datalist id=\"konlist\">";
            foreach (var kon in kons.Order())
            {
                konlist = konlist + "<option value=\"" + kon + "\">";
            }
            konlist = konlist + "</datalist>";
            
            if(proxyEntry != null) {
                content += $"<input type=\"hidden\" class=\"proxyid\" value=\"{proxyEntry.ProxyKartenterminalId}\" />";
                content += "<dl class=\"row\">";
                content += $"<dt class=\"col-5\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(proxyEntry.Boarding))}</dt><dt class=\"col-7\">{WebUtility.HtmlEncode(proxyEntry.Boarding.SICCTName)}</dt>";
                content += $"<dt class=\"col-5 mt-3\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(proxyEntry.Konnektor))}</dt><dd class=\"col-7 mt-3\"><input type=\"text\" class=\"form-control konnektor\" list=\"konlist\" value=\"{proxyEntry.Konnektor.Bezeichnung}\" placeholder=\"Konnektor (Bezeichnung)?\"/></dd>";
                content += $"<dt class=\"col-5 mt-1\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(proxyEntry.udpIp))}</dt><dd class=\"col-4 mt-3\"><input type=\"text\" class=\"form-control udpip\" value=\"{proxyEntry.udpIp}\"/></dd><div class=\"dol-3\"></div>"; 
                content += $"<dt class=\"col-5 mt-1\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(proxyEntry.udpPort))}</dt><dd class=\"col-4 mt-1\"><input type=\"number\" class=\"form-control udpport\" value=\"{proxyEntry.udpPort}\"/></dd><div class=\"dol-3\"></div>"; 
                content += $"<dt class=\"col-5 mt-1\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(proxyEntry.tcpIp))}</dt><dd class=\"col-4 mt-1\"><input type=\"text\" class=\"form-control tcpip\" value=\"{proxyEntry.tcpIp}\"/></dd><div class=\"dol-5\"></div>"; 
                content += $"<dt class=\"col-5 mt-1\">{AttributeGetter.DisplayName<ProxyKartenterminal>(nameof(proxyEntry.tcpPort))}</dt><dd class=\"col-4 mt-1\"><input type=\"number\" class=\"form-control tcpport\" value=\"{proxyEntry.tcpPort}\"/></dd><div class=\"dol-3\"></div>"; 
                content += "</dl>";
                content += "<div class=\"message mt-3 text-danger text-center\"></div>";
                content += konlist;
            }
            else
                content += "Keinen Proxy-Eintrag für dieses Kartenterminal gefunden!";
            
            return Json(new { content = content });
        }

        /// <summary>
        /// Checks, in order: entry exists, both IPs parse, both ports unused by other entries,
        /// Konnektor name resolves. Unlike adding, there is no minimum port. The entry's own row is
        /// excluded, so it can keep its current ports.
        /// </summary>
        public async Task<JsonResult> EditProxyEntrySubmit(int proxyid, string konnektor, string udpip, int udpport, string tcpip, int tcpport)
        {
            string message = null;
            string errormessage = null;

            var proxyEntry = await _context.ProxyKartenterminal.Include(p => p.Konnektor).Include(p => p.Boarding).Where(p => p.ProxyKartenterminalId == proxyid).FirstOrDefaultAsync();
        
            if(proxyEntry != null)
            {
                if(System.Net.IPAddress.TryParse(udpip, out _)) 
                {
                    if(System.Net.IPAddress.TryParse(tcpip, out _)) 
                    {

                        // Excluding proxyid lets the entry keep its current ports without being
                        // reported as a duplicate of itself.
                        var proxyEntries = await _context.ProxyKartenterminal.Include(p => p.Konnektor).Include(p => p.Boarding).Where(p => p.ProxyKartenterminalId != proxyid).ToListAsync();

                        if(!proxyEntries.Where(p => p.udpPort == udpport).Any()) 
                        {
                            if(!proxyEntries.Where(p => p.tcpPort == tcpport).Any()) 
                            {
                                // Yields 0 for an unknown name, which the > 0 test turns into the
                                // not-found message.
                                int? konid = await _context.Konnektor.Where(k => k.Bezeichnung == konnektor).Select(k => k.KonnektorId).FirstOrDefaultAsync();
                                if(konid != null && konid > 0)
                                {
                                    // Only the Konnektor, IPs and ports change. BoardingId and the
                                    // connected/activated flags stay as they were.
                                    proxyEntry.KonnektorId = konid.Value;
                                    proxyEntry.udpPort = udpport;
                                    proxyEntry.tcpPort = tcpport;
                                    proxyEntry.udpIp = udpip;
                                    proxyEntry.tcpIp = tcpip;
                                    _context.ProxyKartenterminal.Update(proxyEntry);
                                    await _context.SaveChangesAsync();
                                    message = "DIe eingetragenen Werte wurden für den Proxy-Eintrag zum Kartenterminal " + proxyEntry.Boarding.SICCTName + " erfolgreich übernommen!";
                                }
                                else { errormessage = "Der Konnektor \"" + konnektor + "\" konnte nicht in der Konnektor-Liste gefunden werden."; }
                            }
                            else { errormessage = $"Der Proxy TCP Port {tcpport} ist schon in einem anderen Proxy Eintrag vorhanden!"; }
                        }
                        else { errormessage = $"Der Proxy UDP Port {udpport} ist schon in einem anderen Proxy Eintrag vorhanden!"; }
                    }
                    else { errormessage = "Die Proxy TCP IP-Adresse " + tcpip + " ist ungültig!"; }
                }
                else { errormessage = "Die Proxy UDP IP-Adresse " + udpip + " ist ungültig!"; }
            }
            else
                errormessage = "Keinen Proxy-Eintrag für dieses Kartenterminal gefunden!";
            
            return Json(new { message = message, errormessage = errormessage });
        }
        #endregion

        /// <summary>
        /// True as soon as one entry in allowedIps makes Data.Network.IsIpInSubnet return true for
        /// ip. An empty list gives false.
        /// </summary>
        private bool IsInAllowedIps(string ip, List<String> allowedIps)
        {
            bool found = false;

            foreach(string allowedIp in allowedIps) {
                if(Data.Network.IsIpInSubnet(allowedIp, ip)) {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Suggests proxy IPs for the edit form: udpip from the terminal side and tcpip from the
        /// Konnektor side. A side whose name is null stays null in the JSON. A named side with no
        /// WireGuard match falls back to this host's own address.
        /// </summary>
        public async Task<JsonResult> EditProxyOnChange(string kartenterminal, string konnektor)
        {
            string udpip = null;
            string tcpip = null;

            if(kartenterminal != null)
            {
                var kt = await _context.Boarding.Where(k => k.SICCTName == kartenterminal).FirstOrDefaultAsync();
                if(kt != null) 
                {
                    var wgkt = _context.WireGuardKartenterminal.AsEnumerable().Where(c => c.Details.Address.Replace("/32", "") == kt.IpAdresse).FirstOrDefault();
                        
                    if(wgkt != null)
                    {
                        var wgc = await _context.WireguardConfiguration.Where(wg => wg.WireguardConfigurationId == wgkt.WireguardConfigurationId).FirstOrDefaultAsync();
                        // The suggested UDP IP is the address of the WireGuard configuration that
                        // the matching terminal belongs to, without "/32".
                        udpip = wgc?.Details.Address.Replace("/32", "");
                    }
                }
                // Also reached when the terminal name is unknown, so any given name gets an
                // address.
                if(udpip == null) {
                    udpip = Data.Network.GetOwnIpAddress()?.ToString();
                }
            }

            if(konnektor != null) 
            {
                var kon = await _context.Konnektor.Where(k => k.Bezeichnung == konnektor).FirstOrDefaultAsync();
                
                if(kon != null) 
                {
                    // Picks the first WireGuard configuration whose AllowedIPs cover the
                    // Konnektor's IP. Its own address then becomes the TCP IP.
                    var wg = _context.WireguardConfiguration.AsEnumerable().Where(wg => IsInAllowedIps(kon.IPAddress, wg.Details.AllowedIPs)).FirstOrDefault();

                    if(wg != null)
                        tcpip = wg.Details.Address.Replace("/32", "");
                }
                // Also covers an unknown Konnektor name. GetOwnIpAddress may still yield null,
                // which is passed on unchanged.
                if(tcpip == null) {
                    tcpip = Data.Network.GetOwnIpAddress()?.ToString();
                }
            }

            return Json(new { udpip = udpip, tcpip = tcpip });
        }
    }
}
