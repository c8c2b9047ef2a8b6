/*
 * Serves the card-terminal boarding list. Index shows the discovered terminals of the user's
 * Mandanten and lets the user filter, sort and page them. The JSON actions probe a terminal by IP
 * address, read its device data and licence, add it to the list, import it into or remove it from
 * the Kartenterminal table, delete entries and export a zipped CSV. Every action works through the
 * same TMSContext, and several limit their queries to the Mandant IDs carried as a JSON array in
 * the user's "mids" claim. The usual order is AdressePruefen to find a terminal, then
 * AddToBoardingList to store it, SubmitLicence to read its serial number and licence, and Import
 * to copy the licensed entry into Kartenterminal. Index keeps the chosen filters and sort order in
 * cookies, and Service and BoardingType change the BoardingInterval and BoardingType parameters
 * that Index passes to its view.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;

using System.Data.SqlTypes;

using Microsoft.EntityFrameworkCore;

using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

using LizenzServer.Data;
using Microsoft.AspNetCore.Authorization;
using Serilog;
using Microsoft.Extensions.Configuration;
using TerminalManagementsystem.CTAPIBibliothek;
using TerminalManagementsystem.Services;
using System.Text;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using BRIRENEX.Konnektor.Models;
using BRIRENEX.Konnektor.Services.WireGuard;


namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// Only authenticated users reach these actions. Index, Delete, Import, Service, BoardingType
    /// and Export also require "Boarding.Read" in the user's granted function list.
    /// </summary>
    [Authorize]
    public class BoardingController : Controller
    {
        /// <summary>
        /// Used by every action. The parameter and licence helpers receive this same context, so
        /// all their reads and writes go through it too.
        /// </summary>
        private readonly TMSContext _context;
        /// <summary>
        /// Passed only to the JWTLizenz licence checks in SubmitLicence, Import and
        /// AddToBoardingList.
        /// </summary>
        private IConfiguration _configuration { get; set; }

        /// <summary>
        /// Both dependencies come from dependency injection. The controller keeps no other state
        /// between requests.
        /// </summary>
        public BoardingController(TMSContext context, IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
        }
        /// <summary>
        /// Returns the function names granted to the user, as reported by MasterData. Callers test
        /// the list for "Boarding.Read", and Index also hands it to the view.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            // A new MasterData is created per call on the shared context.
            var masterData = new MasterData(_context);
            List<string> functions = await masterData.getGrantedFunctionList(user);
            return functions;
        }
        /// <summary>
        /// Builds a display path from the root Mandant down to mid by following ParentMandantId
        /// through ms until it reaches a Mandant whose parent is 0. Example: Mandant 3 (parent 2),
        /// Mandant 2 (parent 1) and Mandant 1 (parent 0) give "Name1 ➜ Name2 ➜ Name3". If a parent
        /// is missing from ms, the path starts at the last Mandant found. An unknown mid gives an
        /// empty string.
        /// </summary>
        private string getMandantenHierarchie(List<Mandant> ms, int? mid)
        {
            Mandant? mandant = ms.FirstOrDefault(h => h.MandantId == mid);

            List<string> hierarchie = new List<string>();

            // The loop stops at the root, which is then added once after the loop. An id that is
            // not in ms ends the walk with mandant set to null, so nothing more is added.
            while (mandant != null && mandant.ParentMandantId != 0)
            {
                hierarchie.Add(mandant.Mandantenname);
                // Only Mandanten that were passed in ms can appear in the path.
                mandant = ms.FirstOrDefault(a => a.MandantId == mandant.ParentMandantId);
            }
            if (mandant != null)
            {
                hierarchie.Add(mandant.Mandantenname);
            }

            // Names were collected from the leaf upwards, so reversing the list puts the root
            // first.
            hierarchie.Reverse();

            var result = "";
            const string arrow = "➜";

            foreach (var h in hierarchie)
            {
                // The last name gets no trailing arrow.
                if (h == hierarchie.Last())
                {
                    result += $"{h}";
                }
                else
                {
                    result += $"{h} {arrow} ";
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the filtered, sorted page of Boarding entries visible to the user. The filters
        /// become part of the database query, while sorting and paging run in memory on the full
        /// filtered list. A pageNumber of 0 marks a fresh page load: only then are missing subnet,
        /// filter, status and import values restored from cookies. Each value in effect, even null,
        /// is then written back to its cookie.
        /// </summary>
        public async Task<IActionResult> Index(int pageSize, int pageNumber, string filter, string subnet, string status, string imported, string sortedColumn, string sortedSequence)
        {
            // Without the read permission, the user is redirected to the login page instead of
            // receiving an error.
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Boarding.Read"))
            {
                return RedirectToAction("Login", "Benutzer");
            }

            // The "mids" claim holds a JSON array of Mandant IDs. It limits the Mandant, Boarding
            // and Subnet queries that follow.
            var mids = JsonSerializer.Deserialize<List<int>>(User.FindFirst("mids").Value);
            var mandanten = await _context.Mandant.Where(m => mids.Contains(m.MandantId)).ToListAsync();
            // Because of AsNoTracking, the Mandantenname values rewritten further down stay in
            // memory and are never saved; Index calls no SaveChanges.
            var query = _context.Boarding.AsNoTracking().Include(b => b.Subnet).Include(m => m.Subnet.Mandant).Where(b => mids.Contains(b.Subnet.MandantId));

            // Counted before any subnet, text, status or import filter, so the view gets the total
            // number of entries the user may see.
            ViewBag.Count = await query.CountAsync();

            // These subnets fill the subnet drop-down whether or not they contain any entries.
            var subnets = await _context.Subnet.Where(b => mids.Contains(b.MandantId)).ToListAsync();

            // On a paging request (pageNumber not 0), a null subnet is not restored from the
            // cookie, so it clears both the filter and its cookie.
            if (subnet == null && pageNumber == 0)
            {
                subnet = Cookies.Get(Request, "TMSKartenterminalSubnet");
            }

            if (subnet != null)
            {
                // Exact match on the subnet's CIDR string as chosen in the drop-down.
                query = query.Where(m => m.Subnet.CIDR == subnet);
            }

            Cookies.Set(Response, "TMSKartenterminalSubnet", subnet);
            // Subnet choices are ordered with IPComparer instead of as plain strings.
            ViewData["Subnet"] = new SelectList(subnets.Select(s => s.CIDR).OrderBy(s => s, new IPComparer()), subnet);

            if (filter == null && pageNumber == 0)
            {
                filter = Cookies.Get(Request, "TMSKartenterminalFilter");
            }

            if (filter != null)
            {
                // The text filter matches a substring in any of these eight columns. It is
                // translated into SQL, so case sensitivity follows the database collation.
                query = query.Where(m => m.SICCTName.Contains(filter) ||
                                         m.SerialNumber.Contains(filter) ||
                                         m.MacAdresse.Contains(filter) ||
                                         m.IpAdresse.Contains(filter) ||
                                         m.ActiveInterface.Contains(filter) ||
                                         m.Version.Contains(filter) ||
                                         m.Hersteller.Contains(filter) ||
                                         m.Konnektor.Contains(filter));
            }

            Cookies.Set(Response, "TMSKartenterminalFilter", filter);

            if (status == null && pageNumber == 0)
            {
                status = Cookies.Get(Request, "TMSKartenterminalStatus");
            }

            if (status != null)
            {
                // "Online" means the last offline mark is earlier than the last online mark. Any
                // other status text selects the reverse. Entries whose two timestamps are equal
                // match neither.
                if (status == "Online")
                {
                    query = query.Where(m => DateTime.Compare(m.FirstNotOnline, m.FirstOnline) < 0);
                }
                else
                {
                    query = query.Where(m => DateTime.Compare(m.FirstNotOnline, m.FirstOnline) > 0);
                }
            }

            Cookies.Set(Response, "TMSKartenterminalStatus", status);
            ViewData["Status"] = new SelectList(new List<string> { "Online", "Offline" }, status);

            if (imported == null && pageNumber == 0)
            {
                imported = Cookies.Get(Request, "TMSKartenterminalImported");
            }

            if (imported != null)
            {
                // Any value other than "Importiert" selects entries whose AlreadyImported is not
                // true.
                if (imported == "Importiert")
                {
                    query = query.Where(m => m.AlreadyImported == true);
                }
                else
                {
                    query = query.Where(m => m.AlreadyImported != true);
                }
            }

            Cookies.Set(Response, "TMSKartenterminalImported", imported);
            ViewData["Imported"] = new SelectList(new List<string> { "Importiert", "Nicht importiert" }, imported);

            // The whole filtered list is loaded because the sort below uses IPComparer and
            // computed timestamps, and runs in memory.
            var boardingList = await query.ToListAsync();
            var cnt = boardingList.Count();

            // Page numbers start at 1; 0 means no page was requested.
            if (pageNumber == 0)
            {
                pageNumber = 1;
            }

            // StandardPageSize falls back to 100. A non-numeric value parses to 0 and leaves
            // pageSize unchanged.
            var defaultPageSize = await Parameters.GetParameter(_context, "StandardPageSize", "100", "100");
            int dps;
            int.TryParse(defaultPageSize, out dps);

            if (pageSize == 0 && dps != 0)
            {
                pageSize = dps;
            }

            // Rounds up. Example: 250 entries at 100 per page give 2, and because 200 < 250 the
            // count becomes 3.
            var pageCount = cnt / pageSize;

            if ((pageCount * pageSize) < cnt)
            {
                pageCount++;
            }

            // A page past the end, for example after a filter shrank the list, falls back to page
            // 1. With no entries, pageCount is 0 and page 1 is kept.
            if (pageNumber > pageCount)
            {
                pageNumber = 1;
            }

            // The sort cookie has the form "column|sequence". It is read only when the request
            // names no column.
            if (sortedColumn == null)
            {
                var sortingInfo = Cookies.Get(Request, "TMSKartenterminalSorting");

                if (sortingInfo != null)
                {
                    var parts = sortingInfo.Split('|');
                    sortedColumn = parts[0];
                    sortedSequence = parts[1];
                }
            }

            // Any sequence other than "sorted-desc" sorts ascending. An unknown or missing column
            // falls through to the default IP-address sort.
            switch (sortedColumn)
            {
                case "SICCTName":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.SICCTName).ToList() : boardingList.OrderBy(b => b.SICCTName).ToList();
                    break;
                case "SerialNumber":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.SerialNumber).ToList() : boardingList.OrderBy(b => b.SerialNumber).ToList();
                    break;
                case "MacAdresse":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.MacAdresse).ToList() : boardingList.OrderBy(b => b.MacAdresse).ToList();
                    break;
                case "NetworkMacAdresse":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.NetworkMacAdresse).ToList() : boardingList.OrderBy(a => a.NetworkMacAdresse).ToList();
                    break;
                case "IpAdresse":
                    // IP strings are compared through IPComparer instead of as plain strings.
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.IpAdresse, new IPComparer()).ToList() : boardingList.OrderBy(a => a.IpAdresse, new IPComparer()).ToList();
                    break;
                case "ActiveInterface":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.ActiveInterface).ToList() : boardingList.OrderBy(b => b.ActiveInterface).ToList();
                    break;
                case "Subnet.CIDR":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.Subnet.CIDR, new IPComparer()).ToList() : boardingList.OrderBy(b => b.Subnet.CIDR, new IPComparer()).ToList();
                    break;
                case "Version":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.Version).ToList() : boardingList.OrderBy(b => b.Version).ToList();
                    break;
                case "Subnet.Mandant.Mandantenname":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.Subnet.Mandant.Mandantenname).ToList() : boardingList.OrderBy(b => b.Subnet.Mandant.Mandantenname).ToList();
                    break;
                case "OnlineStatus":
                    // Sorts by the time of the current state, which is the later of FirstOnline
                    // and FirstNotOnline.
                    boardingList = sortedSequence == "sorted-desc" ?
                    boardingList.OrderByDescending(b => DateTime.Compare(b.FirstOnline, b.FirstNotOnline) > 0 ? b.FirstOnline : b.FirstNotOnline).ToList() : boardingList.OrderBy(b => DateTime.Compare(b.FirstOnline, b.FirstNotOnline) > 0 ? b.FirstOnline : b.FirstNotOnline).ToList();
                    break;
                case "Verbindungsstatus":
                    // Same rule for the connector connection: the later of FirstConnected and
                    // FirstNotConnected.
                    boardingList = sortedSequence == "sorted-desc" ?
                    boardingList.OrderByDescending(b => DateTime.Compare(b.FirstConnected, b.FirstNotConnected) > 0 ? b.FirstConnected : b.FirstNotConnected).ToList() : boardingList.OrderBy(b => DateTime.Compare(b.FirstConnected, b.FirstNotConnected) > 0 ? b.FirstConnected : b.FirstNotConnected).ToList();
                    break;
                case "Konnektor":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.Konnektor).ToList() : boardingList.OrderBy(b => b.Konnektor).ToList();
                    break;
                case "Hersteller":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.Hersteller).ToList() : boardingList.OrderBy(b => b.Hersteller).ToList();
                    break;
                case "licensed":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.licensed).ToList() : boardingList.OrderBy(b => b.licensed).ToList();
                    break;
                case "BoardedByUdp":
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => b.BoardedByUdp).ToList() : boardingList.OrderBy(b => b.BoardedByUdp).ToList();
                    break;
                case "Online-Status":
                    // Groups first by the sign of the comparison, so ascending puts offline
                    // entries (-1) before equal ones (0) and online ones (1). Within each group,
                    // entries are ordered by FirstOnline.
                    boardingList = sortedSequence == "sorted-desc" ? boardingList.OrderByDescending(b => DateTime.Compare(b.FirstOnline, b.FirstNotOnline)).ThenByDescending(b => b.FirstOnline).ToList() : boardingList.OrderBy(b => DateTime.Compare(b.FirstOnline, b.FirstNotOnline)).ThenBy(b => b.FirstOnline).ToList();
                    break;
                case "Seit":
                    // The timestamp used depends on the status filter: FirstOnline when filtering
                    // for Online, otherwise FirstNotOnline, including when no status is set.
                    boardingList = sortedSequence == "sorted-desc" ? status == "Online" ? boardingList.OrderByDescending(b => b.FirstOnline).ToList() : boardingList.OrderByDescending(b => b.FirstNotOnline).ToList() : status == "Online" ? boardingList.OrderBy(b => b.FirstOnline).ToList() : boardingList.OrderBy(b => b.FirstNotOnline).ToList();
                    break;
                // The default case also resets sortedColumn and sortedSequence, so the cookie and
                // the view both show IpAdresse ascending.
                default:
                    boardingList = boardingList.OrderBy(b => b.IpAdresse, new IPComparer()).ToList();
                    sortedColumn = "IpAdresse";
                    sortedSequence = "sorted-asc";
                    break;
            }

            // The cookie stores the sort order in effect, which the next request without a column
            // reads back.
            Cookies.Set(Response, "TMSKartenterminalSorting", sortedColumn + "|" + sortedSequence);

            // Example: pageSize 100 and pageNumber 3 skip 200 entries and take up to 100.
            boardingList = boardingList.Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToList();

            // Only subnets on the current page get their Mandant name replaced by the full
            // hierarchy path, such as "Root ➜ Branch".
            List<Subnet> sl = boardingList.Select(b => b.Subnet).Distinct().ToList();

            foreach (Subnet s in sl)
            {
                s.Mandant.Mandantenname = getMandantenHierarchie(mandanten, s.Mandant.MandantId);
            }

            // The view needs the sort in effect to mark the sorted column header.
            ViewBag.sortedColumn = sortedColumn;
            ViewBag.sortedSequence = sortedSequence;

            // The parameter defaults to "true". A null result is shown as "false", and the value
            // is lower-cased for the view.
            var network = await Parameters.GetParameter(_context, "ShowNetworkMacAddress", "true", "true");
            ViewBag.networkMac = network == null ? "false" : network.ToLower();

            ViewBag.pageSize = pageSize;
            ViewBag.pCount = pageCount;
            ViewBag.pNumber = pageNumber;
            ViewBag.Filter = filter;
            ViewBag.Berechtigung = berechtigungen;

            // The sign of BoardingInterval carries the on/off state set by Service, so the view
            // gets the raw number. A non-numeric value becomes 0.
            var interval = await Parameters.GetParameter(_context, "BoardingInterval", "30", "30");

            if (!int.TryParse(interval, out int autoInt))
            {
                autoInt = 0;
            }

            ViewBag.Service = autoInt;

            // Either "Netzwerk" or "Konnektor", as switched by BoardingType.
            ViewBag.BoardingType = await Parameters.GetParameter(_context, "BoardingType", "Netzwerk", "Netzwerk");

            // These flags are only passed to the view.
            ViewBag.BroadView = true;
            ViewBag.Kartenterminals = true;
            ViewBag.Boarding = true;

            return View(boardingList);
        }

        /// <summary>
        /// Deletes the selected Boarding entries that belong to the user's Mandanten, together with
        /// the Kartenterminal rows created from them. Returns JSON whose errormessage is null on
        /// success. IDs outside the user's Mandanten are ignored without a message, and an empty
        /// result changes nothing and also reports no error.
        /// </summary>
        public async Task<JsonResult> Delete(List<int> BoardingIds)
        {
            string? errormessage = null;

            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Boarding.Read"))
            {
                return Json(new { errormessage = "Keine Berechtigung." });
            }

            try
            {
                var mids = JsonSerializer.Deserialize<List<int>>(User.FindFirst("mids").Value);
                // Filtering on Subnet.MandantId limits deletion to the caller's Mandanten.
                var boardingList = await _context.Boarding.Where(b => BoardingIds.Contains(b.BoardingId) && mids.Contains(b.Subnet.MandantId)).ToListAsync();
                // The IDs that actually matched are used for the proxy check and for the
                // Kartenterminal cleanup.
                var ids = boardingList.Select(b => b.BoardingId).ToList();

                if (boardingList.Count > 0)
                {
                    // If any of these entries is still referenced by a proxy definition, nothing
                    // is deleted, and the user is told to remove the proxy entries first.
                    var exist = await _context.ProxyKartenterminal.AnyAsync(p => ids.Contains(p.BoardingId));

                    if (exist)
                    {
                        errormessage = "Es ist mindestens noch ein zu löschendes Kartenterminal in den Kartenterminal Proxy Definitionen vorhanden. Bitte löschen Sie zuerst die entsprechenden Proxy-Einträge!";
                    }
                    else
                    {
                        // The WireGuard peer allocation helper receives the entries before they
                        // are removed from the context.
                        await WireGuardPeerBelegung.FreigebenAsync(_context, boardingList);

                        _context.Boarding.RemoveRange(boardingList);
                        await _context.SaveChangesAsync();

                        // Linked Kartenterminal rows are found by the collected BoardingIds after
                        // the first save and removed in a second save.
                        var ktList = await _context.Kartenterminal.Where(b => ids.Contains(b.BoardingId)).ToListAsync();

                        if (ktList.Count > 0)
                        {
                            _context.Kartenterminal.RemoveRange(ktList);
                            await _context.SaveChangesAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is returned as the JSON error text instead of as an HTTP error.
                errormessage = e.Message;
            }

            return Json(new
            {
                errormessage
            });
        }

        /// <summary>
        /// Queries the terminal's own web API with the given password, stores the serial number,
        /// interface and version on the Boarding entry, and sets its licence flag. The Cherry API
        /// is used when the manufacturer is unset, unknown or Cherry, and the Worldline API when it
        /// is Worldline. Any other manufacturer skips both queries and ends with the
        /// no-serial-number message. The JSON contains the values read plus an HTML dot for the
        /// licence column; an unknown BoardingId returns all fields null.
        /// </summary>
        public async Task<JsonResult> SubmitLicence(int BoardingId, string Password)
        {
            string? errormessage = null;
            string? serialNumber = null;
            string? supplier = null;
            string? licensed = null;
            string? activerInterface = null;
            // Starting manufacturer value, stored only when neither API branch runs.
            string? hersteller = "Unknown";
            string? macAddress = null;
            string? version = null;

            if (Password != null)
            {
                // This lookup is not limited to the user's Mandanten.
                var boarding = await _context.Boarding.Where(b => b.BoardingId == BoardingId).FirstOrDefaultAsync();

                if (boarding != null)
                {
                    try
                    {
                        if (boarding.Hersteller == null || boarding.Hersteller == MACAddress.getProviderUnknown() || boarding.Hersteller == MACAddress.getProviderCherry())
                        {
                            // Device query with a 5000 ms timeout, using the user name stored on
                            // the entry.
                            var response = await CherryKTAttributes.getDeviceInfo(boarding.IpAdresse, boarding.Benutzer, Password, 5000);

                            if (response.error == null)
                            {
                                serialNumber = response.deviceSerialNumber;
                                macAddress = response.ethernetMacAddress;
                                activerInterface = response.activeInterface;
                                // The version is the firmware version, a colon, and the first
                                // ';'-separated part of the hardware version. Example: fw "1.2"
                                // and hw "A;B" give "1.2:A".
                                version = response.fwVersion + ":" + response.hwVersion.Split(';')[0];
                                hersteller = MACAddress.getProviderCherry();
                            }
                            else
                            {
                                errormessage = response.error;
                            }
                        }
                        else if (boarding.Hersteller == MACAddress.getProviderWorldline())
                        {
                            var response = await OrgaKTAttributes.getDeviceInfo(boarding.IpAdresse, boarding.Benutzer, Password, 5000);

                            if (response.errormessage == null)
                            {
                                serialNumber = response.vendor_serialNumber;
                                macAddress = response.net_lan_macAddr;
                                // Worldline terminals are always recorded with the ethernet
                                // interface.
                                activerInterface = "ethernet";
                                version = response.sys_firmwareVersion + ":" + response.vendor_hardwareVersion;
                                hersteller = MACAddress.getProviderWorldline();
                            }
                            else
                            {
                                errormessage = response.errormessage;
                            }
                        }

                        // Values are written only when the device query succeeded. Otherwise the
                        // stored password is cleared, and the licence cell shows a red dot with
                        // "PIN?".
                        if (errormessage == null)
                        {
                            boarding.Passwort = Password;
                            boarding.Hersteller = hersteller;
                            boarding.ActiveInterface = activerInterface;
                            boarding.Hersteller = hersteller;
                            supplier = hersteller;
                            boarding.SerialNumber = serialNumber;
                            boarding.Version = version;

                            if (macAddress != null)
                            {
                                // When the "Freies Kartenterminal" package reports both values
                                // above 0, every terminal counts as licensed. Otherwise the MAC
                                // address itself must be licensed.
                                var (maxKTs, currentKTs) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Freies Kartenterminal");
                                bool tiNics = maxKTs > 0 && currentKTs > 0;

                                if ((tiNics || await LizenzServer.Data.JWTLizenz.KtIsLicensed(_configuration, _context, macAddress)) == true)
                                {
                                    // HTML for the licence column is built here, and the client
                                    // receives it as a string.
                                    licensed = "<div class=\"green-dot\"></div>";
                                    boarding.licensed = true;
                                }
                                else
                                {
                                    licensed = "<div class=\"red-dot\"></div>";
                                    boarding.licensed = false;
                                    // A licence failure still keeps the password and device data.
                                    // The message names the serial number when one was read,
                                    // otherwise the MAC address.
                                    errormessage = serialNumber == null ? "Lizenz für die MAC-Adresse " + macAddress + " ungültig." : "Lizenz für die Seriennummer " + serialNumber + " ungültig.";
                                }
                            }
                            else
                            {
                                // Reached when the API returned no MAC address, or when neither
                                // API branch ran.
                                errormessage = "Es konnte keine Seriennummer ermittelt werden.";
                            }
                        }
                        else
                        {
                            boarding.Passwort = null;
                            licensed = "<div class=\"red-dot\"></div><span>PIN?</span>";
                        }

                        // Saved on success and on failure alike, so a rejected PIN also persists
                        // the cleared password.
                        _context.Boarding.Update(boarding);
                        await _context.SaveChangesAsync();
                    }
                    catch (Exception e)
                    {
                        // Exceptions from the device query or the save are returned as error text.
                        errormessage = e.Message;
                    }
                }
            }
            else
            {
                // Without a password, no lookup or device query takes place.
                errormessage = "Es wurde keine Passwort angegeben.";
            }

            return Json(new { serialNumber, supplier, activeInterface = activerInterface, version, errormessage, licensed });
        }

        /// <summary>
        /// With Switch true, copies a licensed Boarding entry into the Kartenterminal table; with
        /// Switch false, removes its Kartenterminal rows. AlreadyImported is then set to the
        /// success flag and saved. Only entries in the user's Mandanten are found, and an unknown
        /// entry returns success false with no message.
        /// </summary>
        public async Task<JsonResult> Import(int BoardingId, bool Switch)
        {
            string errormessage = null;
            bool success = false;

            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Boarding.Read"))
            {
                return Json(new { success, errormessage = "Keine Berechtigung." });
            }

            var mids = JsonSerializer.Deserialize<List<int>>(User.FindFirst("mids").Value);
            // Subnet and Mandant are loaded because the new Kartenterminal row takes its MandantId
            // from the subnet.
            var boarding = await _context.Boarding.Include(b => b.Subnet).Include(m => m.Subnet.Mandant).Where(b => b.BoardingId == BoardingId && mids.Contains(b.Subnet.MandantId)).FirstOrDefaultAsync();

            if (boarding != null)
            {
                try
                {
                    if (boarding.licensed == true)
                    {
                        // Existing Kartenterminal rows of this entry decide between adding a new
                        // row and only confirming the import.
                        var kts = await _context.Kartenterminal.Where(kt => kt.BoardingId == boarding.BoardingId).ToListAsync();

                        if (Switch == true)
                        {
                            // Counts all Kartenterminal rows in the database, not only those of
                            // the user's Mandanten.
                            var anzKts = await _context.Kartenterminal.CountAsync();

                            var (maxKTs, currentKTs) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Freies Kartenterminal");

                            // Falls back to the "Kartenterminal" package when the free package
                            // reports 0 and 0.
                            if (maxKTs == 0 && currentKTs == 0)
                            {
                                (maxKTs, currentKTs) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Kartenterminal");
                            }

                            var importKT = true;

                            // currentKTs is the hard limit that blocks the import. Reaching only
                            // maxKTs still imports but returns a warning. Example: with maxKTs 8
                            // and currentKTs 10, 9 existing rows give the warning and the import
                            // goes ahead, while 10 rows block it.
                            if (anzKts >= currentKTs)
                            {
                                errormessage = "Maximale Anzahl der Kartenterminals gemäß Lizenz erreicht. Es können keine Kartenterminals mehr importiert werden. Bitte erweitern Sie das entsprechende Lizenzpaket.";
                                importKT = false;
                            }
                            else if (anzKts >= maxKTs)
                            {
                                errormessage = "Maximale Anzahl der Kartenterminals gemäß Lizenz erreicht. Bitte erweitern Sie das entsprechende Lizenzpaket.";
                            }

                            // A blocked import adds nothing and leaves success false.
                            if (kts.Count == 0 & importKT == true)
                            {
                                // The new row copies the Boarding data and starts the reachability
                                // counters from the current online state. Erreichbar is 1 when
                                // FirstOnline is later than FirstNotOnline, NichtErreichbar is 1
                                // when it is earlier, and both are 0 when the two are equal.
                                _context.Kartenterminal.Add(new Kartenterminal
                                {
                                    BoardingId = boarding.BoardingId,
                                    SICCTName = boarding.SICCTName,
                                    IpAdresse = boarding.IpAdresse,
                                    MacAdresse = boarding.MacAdresse,
                                    ActiveInterface = boarding.ActiveInterface,
                                    MandantId = boarding.Subnet.MandantId,
                                    SerialNumber = boarding.SerialNumber,
                                    Hersteller = boarding.Hersteller,
                                    Benutzer = boarding.Benutzer,
                                    Passwort = boarding.Passwort,
                                    Erreichbar = DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) > 0 ? 1 : 0,
                                    NichtErreichbar = DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) < 0 ? 1 : 0,
                                    ErreichbarkeitStartzeit = DateTime.Now,
                                    Version = boarding.Version
                                });

                                // The added row is saved together with the Boarding update below,
                                // in one SaveChangesAsync.
                                success = true;
                            }
                            else if (kts.Count > 0 & importKT == true)
                            {
                                // Already imported: nothing is added, but the import still counts
                                // as successful.
                                success = true;
                            }
                        }
                        else
                        {
                            // Switching off leaves success false, so AlreadyImported becomes
                            // false, and the removal is saved below.
                            if (kts.Count > 0)
                            {
                                _context.Kartenterminal.RemoveRange(kts);
                            }
                        }

                        // success is false after a blocked import or a switch-off, so both store
                        // AlreadyImported as false.
                        boarding.AlreadyImported = success;

                        _context.Boarding.Update(boarding);
                        await _context.SaveChangesAsync();
                    }
                    else
                    {
                        // Unlicensed entries can be neither imported nor removed here;
                        // SubmitLicence must set licensed first.
                        errormessage = "Kartenterminal ist nicht lizensiert! Bitte nutzen Sie zuerst die Lizenzabfrage.";
                    }
                }
                catch (Exception e)
                {
                    // The JSON always reports failure after an exception, even if rows were added
                    // to the context.
                    errormessage = e.Message;
                    success = false;
                }
            }

            return Json(new { success, errormessage });
        }

        /// <summary>
        /// Checks whether a card terminal answers at the given IP address inside one of the user's
        /// subnets, and returns its data as a ready-made HTML table row. It first sends a unicast
        /// discovery query. If there is no reply, it tries the Cherry web API and then the
        /// Worldline status API to learn the MAC address. The provider derived from that MAC
        /// address then decides which API is queried again for the row's contents. The JSON also
        /// returns the password used, which is the subnet's standard admin PIN when none was given.
        /// </summary>
        public async Task<IActionResult> AdressePruefen(string ipAddress, string password)
        {
            string message = "Es wurde das unten aufgelistete Kartenterminal gefunden.";
            string row = null;
            bool success = true;

            // An invalid address returns success true with only the hint message and no row.
            if (!Network.IsIpAddress(ipAddress))
            {
                message = "Geben Sie eine gültige IP-Adresse für das Kartenterminal ein.";
            }
            else
            {
                var mids = JsonSerializer.Deserialize<List<int>>(User.FindFirst("mids").Value);
                var subnets = await _context.Subnet.Where(m => mids.Contains(m.MandantId))
                                             .ToListAsync();

                // Uses the first subnet of the user's Mandanten whose CIDR contains the address.
                Subnet? existingSubnet = subnets.FirstOrDefault(subnet => Network.IsIpInSubnet(subnet.CIDR, ipAddress));

                if (existingSubnet != null)
                {
                    //Settings

                    var myPort = 4742;

                    // Discovery settings come from parameters, each falling back to the default
                    // shown: local port 4742, terminal port 4742, discovery timeout 300 and API
                    // timeout 1000.
                    var myPortString = await Parameters.GetParameter(_context, "TMSDiscoveryPort", myPort.ToString(), myPort.ToString());

                    if (myPortString != null)
                    {
                        myPort = int.Parse(myPortString);
                    }

                    var kttcpport = 4742;
                    var kttcpportString = await Parameters.GetParameter(_context, "KTDiscoveryPort", kttcpport.ToString(), kttcpport.ToString());

                    if (kttcpportString != null)
                    {
                        kttcpport = int.Parse(kttcpportString);
                    }


                    var timeout = 300;
                    var timeoutString = await Parameters.GetParameter(_context, "KTDiscoveryTimeout", timeout.ToString(), timeout.ToString());

                    if (timeoutString != null)
                    {
                        timeout = int.Parse(timeoutString);
                    }

                    var apitimeout = 1000;
                    var apitimeoutString = await Parameters.GetParameter(_context, "KTBoardingAPITimeout", apitimeout.ToString(), apitimeout.ToString());

                    if (apitimeoutString != null)
                    {
                        apitimeout = int.Parse(apitimeoutString);
                    }

                    // All subnet addresses are needed only to pick this server's own address in
                    // the subnet when the subnet has no OwnIpAddress.
                    IPSegment subnet = new IPSegment(existingSubnet.CIDR);
                    List<IPAddress> addresses = subnet.getAllAddresses();

                    IPAddress myIpAddress;

                    if (existingSubnet.OwnIpAddress == null)
                    {
                        myIpAddress = Network.GetOwnIpAddress(addresses); // local ip address from our subnet
                    }
                    else
                    {
                        myIpAddress = IPAddress.Parse(existingSubnet.OwnIpAddress);
                    }

                    // Admin user name for the API calls, "admin" by default.
                    string benutzer = await Parameters.GetParameter(_context, "StandardKtAdminUser", "admin", "admin");

                    if (password == null)
                    {
                        // Without a password from the client, the subnet's standard admin PIN is
                        // used for all API calls and is returned in the JSON.
                        password = existingSubnet.StandardAdminPin;
                    }

                    // subnet was found
                    TerminalManagementsystem.CTAPIBibliothek.CTBroadcasting.Open(myPort); // start client for connection to KT
                    // Opens the local discovery client on myPort and sends one unicast query to
                    // the terminal. null means no discovery answer arrived.
                    CardterminalBCResponse? ctResponse = CTBroadcasting.SendAndReceiveUniCast(myIpAddress, myPort, ipAddress, kttcpport, timeout);

                    if (ctResponse == null)
                    {
                        // The Cherry query is tried first. Its MAC address is taken from the
                        // interface it reports as active: ethernet, usbRndis, or otherwise the USB
                        // host address.
                        var response = await TerminalManagementsystem.Services.CherryKTAttributes.getDeviceInfo(ipAddress, benutzer, password, apitimeout);

                        if (response.error == null)
                        {
                            ctResponse = new CardterminalBCResponse()
                            {
                                ipAddress = ipAddress,
                                macAddress = response.activeInterface == "ethernet" ? response.ethernetMacAddress.ToUpper() : response.activeInterface == "usbRndis" ? response.usbMacAddress.ToUpper() : response.usbHostMacAddress.ToUpper(),
                                sicctTerminalname = response.deviceName,
                                tcpPort = kttcpport
                            };
                        }
                        else // worldline
                        {
                            // Worldline fallback. Here the SICCT port comes from the device
                            // instead of from the KTDiscoveryPort parameter.
                            var responseOrga = await OrgaKTAttributes.getDeviceStatus(ipAddress, benutzer, password, apitimeout);

                            if (responseOrga.errormessage == null)
                            {
                                ctResponse = new CardterminalBCResponse()
                                {
                                    ipAddress = ipAddress,
                                    macAddress = responseOrga.net_lan_macAddr.ToUpper(),
                                    sicctTerminalname = responseOrga.sys_terminalName,
                                    tcpPort = responseOrga.sicct_udpPort
                                };
                            }
                        }
                    }

                    if (ctResponse != null)
                    {
                        // The provider is derived from the MAC address alone. Cherry and unknown
                        // providers are queried through the Cherry API and Worldline through its
                        // status API. Any other provider leaves row null, with the found message
                        // and success true.
                        if (MACAddress.GetProvider(ctResponse.macAddress) == MACAddress.getProviderCherry() || MACAddress.GetProvider(ctResponse.macAddress) == MACAddress.getProviderUnknown())
                        {
                            // A second query provides the serial number and versions for the row.
                            var ktexist = await CherryKTAttributes.getDeviceInfo(ipAddress, benutzer, password, apitimeout);

                            if (ktexist.error != null)
                            {
                                success = false;
                                message = "Kein Kartenterminal mit einer bekannten API gefunden.";
                            }
                            else
                            {
                                // Row columns: IP, name, serial number, MAC, version as
                                // firmware:hardware, subnet CIDR, interface, provider. Export and
                                // SubmitLicence use the same firmware:hardware version format.
                                row = "<tr>";
                                row += $"<td>{ipAddress}</td>";
                                row += $"<td>{ktexist?.deviceName}</td>";
                                row += $"<td>{ktexist?.deviceSerialNumber}</td>";
                                row += $"<td>{ktexist?.ethernetMacAddress.ToUpper()}</td>";
                                row += $"<td>{ktexist?.fwVersion}:{ktexist?.hwVersion.Split(';')[0]}</td>";
                                row += $"<td>{existingSubnet?.CIDR}</td>";
                                row += $"<td>{ktexist?.activeInterface}</td>";
                                row += $"<td>{MACAddress.getProviderCherry()}</td>";
                                row += $"</tr>";
                            }
                        }
                        else if (MACAddress.GetProvider(ctResponse.macAddress) == MACAddress.getProviderWorldline())
                        {
                            var ktexist = await OrgaKTAttributes.getDeviceStatus(ipAddress, benutzer, password, apitimeout);

                            if (ktexist.errormessage != null)
                            {
                                success = false;
                                message = "Kein Kartenterminal mit einer bekannten API gefunden.";
                            }
                            else
                            {
                                row = "<tr>";
                                row += $"<td>{ipAddress}</td>";
                                row += $"<td>{ktexist?.sys_terminalName}</td>";
                                row += $"<td>{ktexist?.vendor_serialNumber}</td>";
                                row += $"<td>{ktexist?.net_lan_macAddr.ToUpper()}</td>";
                                row += $"<td>{ktexist?.sys_firmwareVersion}:{ktexist?.vendor_hardwareVersion}</td>";
                                row += $"<td>{existingSubnet?.CIDR}</td>";
                                // Worldline terminals are always listed with the ethernet
                                // interface.
                                row += $"<td>ethernet</td>";
                                row += $"<td>{MACAddress.getProviderWorldline()}</td>";
                                row += $"</tr>";
                            }
                        }
                    }
                    else
                    {
                        // Neither discovery nor API answered: success stays true and row stays
                        // null; only the message changes.
                        message = "Kein Kartenterminal mit einer bekannten API gefunden.";
                    }
                }   // ip-address fits to a subnet
                else
                {
                    message = "Es existiert keine Subnetz-Definition zu dieser IP-Adresse mit Ihrer Berechtigung. Bitte definieren Sie zunächst ein entsprechendes Subnetz.";
                }
            }

            return Json(new { success, message, row, password });
        }

        /// <summary>
        /// Creates or updates the Boarding entry for a terminal found by AdressePruefen. It also
        /// links the entry to a stored WireGuard terminal configuration when one names its IP
        /// address. The subnet is found by CIDR alone and sets SubnetId. The licence flag comes
        /// either from the free package or from the MAC licence.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> AddToBoardingList(string ipAddress, string sicctName, string serialNumber, string macAddress, string version, string subnet, string activeInterface, string hersteller, string password)
        {
            try
            {
                var searchSubnet = await _context.Subnet.Where(s => s.CIDR == subnet).FirstOrDefaultAsync();

                if (searchSubnet == null)
                {
                    return Json(new { success = false, message = $"Subnetz {subnet} nicht gefunden." });
                }

                bool licenced = false;

                // Licence rule here: any non-zero value in the "Freies Kartenterminal" package
                // counts as licensed. Only when both values are 0 is the MAC address checked.
                var (maxKTs, currentKTs) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Freies Kartenterminal");

                if (maxKTs == 0 && currentKTs == 0)
                {
                    licenced = await LizenzServer.Data.JWTLizenz.KtIsLicensed(_configuration, _context, macAddress);
                }
                else
                {
                    licenced = true;
                }

                // && binds tighter than ||, so an entry matches when both IP and MAC equal the
                // input, or when the serial number alone does.
                var boarding = await _context.Boarding.Where(kt => kt.IpAdresse == ipAddress && kt.MacAdresse == macAddress || kt.SerialNumber == serialNumber).FirstOrDefaultAsync();

                if (boarding != null)
                {
                    boarding.SerialNumber = serialNumber;
                    boarding.IpAdresse = ipAddress;
                    boarding.Passwort = password;
                    boarding.SICCTName = sicctName;
                    boarding.licensed = licenced;
                    boarding.Version = version;
                    boarding.SubnetId = searchSubnet.SubnetId;
                    boarding.MacAdresse = macAddress;
                    // An existing network MAC address is kept; only an empty one takes the given
                    // MAC.
                    boarding.NetworkMacAdresse = boarding.NetworkMacAdresse ?? macAddress;
                    boarding.ActiveInterface = activeInterface;
                    // Together these two steps mark an entry that was last recorded offline as
                    // online from now. An entry that is already online keeps its FirstOnline.
                    boarding.FirstOnline = DateTime.Compare(boarding.FirstNotOnline, boarding.FirstOnline) > 0 ? DateTime.Now : boarding.FirstOnline;
                    boarding.FirstOnline = DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) < 0 ? DateTime.Now : boarding.FirstOnline;

                    _context.Boarding.Update(boarding);
                    await _context.SaveChangesAsync();

                    // Imported entries copy the new data into their Kartenterminal row, so both
                    // tables hold the same values.
                    if (boarding.AlreadyImported == true)
                    {
                        var kte = await _context.Kartenterminal.Where(kt => kt.BoardingId == boarding.BoardingId).FirstOrDefaultAsync();

                        if (kte != null)
                        {
                            kte.SerialNumber = serialNumber;
                            kte.IpAdresse = boarding.IpAdresse;
                            kte.Passwort = boarding.Passwort;
                            kte.SICCTName = boarding.SICCTName;
                            kte.MacAdresse = macAddress;
                            kte.ActiveInterface = activeInterface;
                            kte.Version = boarding.Version;

                            _context.Kartenterminal.Update(kte);
                            await _context.SaveChangesAsync();
                        }
                    }
                }
                else
                {
                    // FirstNotOnline is set to the smallest SQL Server datetime, so the new entry
                    // compares as online. The manufacturer falls back to the one derived from the
                    // MAC address.
                    boarding = new Boarding()
                    {
                        SerialNumber = serialNumber,
                        IpAdresse = ipAddress,
                        FirstOnline = DateTime.Now,
                        FirstNotOnline = SqlDateTime.MinValue.Value,
                        SICCTName = sicctName,
                        SubnetId = searchSubnet.SubnetId,
                        MacAdresse = macAddress,
                        NetworkMacAdresse = macAddress,
                        Hersteller = hersteller ?? MACAddress.GetProvider(macAddress),
                        Benutzer = await Parameters.GetParameter(_context, "StandardKtAdminUser", "admin", "admin"),
                        Passwort = password,
                        ActiveInterface = activeInterface,
                        AlreadyImported = false,
                        BoardedByUdp = false,
                        Version = version,
                        licensed = licenced
                    };

                    _context.Boarding.Add(boarding);
                    await _context.SaveChangesAsync();
                }

                var cidr = $"{ipAddress}/32";

                if (!string.IsNullOrEmpty(cidr))
                {
                    // Only entries without a WireGuard link look for one. A stored terminal
                    // configuration whose raw text contains "Address = <ip>" is linked and marked
                    // as taken.
                    if (boarding.WireguardKartenterminalId == null)
                    {
                        var ip = $"Address = {ipAddress}";
                        // Plain text search on the raw configuration; the first match is used.
                        var wg = await _context.WireGuardKartenterminal.Where(c => c.RawConfigContent.Contains(ip)).FirstOrDefaultAsync();

                        if (wg != null) // Kartenterminal, das bereits WG-Konfiguration in der Datenbank ist, hinzufügen
                        {
                            if (boarding.WireguardKartenterminalId != wg.WireGuardKartenterminalId)
                            {
                                boarding.WireguardKartenterminalId = wg.WireGuardKartenterminalId;
                                wg.Taken = true;

                                _context.WireGuardKartenterminal.Update(wg);
                                _context.Boarding.Update(boarding);

                                // Logged only when a new link is made.
                                Log.Information($"BoardingBackGroundController => KT mit WG-Konfiguration über manuelle Suche gefunden: {boarding.SICCTName}, {boarding.IpAdresse} ");

                                await _context.SaveChangesAsync();
                            }

                            // The owning WireGuard configuration gets ActivStatusSince set once,
                            // while it is still null.
                            var wgc = await _context.WireguardConfiguration.Where(w => w.WireguardConfigurationId == wg.WireguardConfigurationId).FirstOrDefaultAsync();

                            if (wgc != null)
                            {
                                if (wgc.ActivStatusSince == null)
                                {
                                    wgc.ActivStatusSince = DateTime.Now;

                                    _context.WireguardConfiguration.Update(wgc);
                                    await _context.SaveChangesAsync();
                                }
                            }
                        }
                    }
                }
                return Json(new { success = true, message = "Das Kartenterminal wurde erfolgreich in die Boarding-Liste übernommen." });
            }
            catch (Exception)
            {
                // Any failure returns success false with a fixed message; the exception text is
                // not passed on.
                return Json(new { success = false, message = "Fehler beim Hinzufügen des Kartenterminals zur Boarding-Liste. Alle Änderungen wurden zurückgesetzt." });
            }
        }

        /// <summary>
        /// Turns automatic boarding on or off through the sign of the BoardingInterval parameter. A
        /// positive value is the active interval; zero or a negative value means off, while keeping
        /// the absolute value. Example: 45 switched off becomes -45 and switched on again becomes
        /// 45, and 0 switched on becomes 30. Non-numeric values are left unchanged, and the action
        /// always returns 200 after the permission check.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Service(bool Switch)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Boarding.Read"))
                return Forbid();

            // Read without a default, so a missing parameter fails TryParse and nothing is
            // changed.
            var interval = await Parameters.GetParameter(_context, "BoardingInterval");

            if (Switch == true)
            {
                if (int.TryParse(interval, out int autoInt))
                {
                    if (autoInt == 0)
                    {
                        await Parameters.SetParameter(_context, "BoardingInterval", "30");
                    }
                    else if (autoInt < 0)
                    {
                        await Parameters.SetParameter(_context, "BoardingInterval", (autoInt * -1).ToString());
                    }
                }
            }
            else
            {
                if (int.TryParse(interval, out int autoInt))
                {
                    if (autoInt > 0)
                    {
                        await Parameters.SetParameter(_context, "BoardingInterval", (autoInt * -1).ToString());
                    }
                }
            }

            return Ok();
        }

        /// <summary>
        /// Switches the BoardingType parameter between "Netzwerk" and "Konnektor". It changes only
        /// when the current value is the opposite one, so repeated or unknown requests do nothing.
        /// Returns 200 in every case after the permission check.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> BoardingType(string Switch)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Boarding.Read"))
                return Forbid();

            var value = await Parameters.GetParameter(_context, "BoardingType");

            if (Switch == "boardingTypeKonnektor" && value == "Netzwerk")
            {
                await Parameters.SetParameter(_context, "BoardingType", "Konnektor");
            }
            else if (Switch == "boardingTypeNetwork" && value == "Konnektor")
            {
                await Parameters.SetParameter(_context, "BoardingType", "Netzwerk");
            }

            return Ok();
        }

        /// <summary>
        /// Writes the selected entries of the user's Mandanten as a semicolon-separated CSV in
        /// UTF-16 with a byte order mark, packed in a zip. The columns follow those the user has
        /// made visible on the Boarding page. An empty selection returns 200 with no file, and an
        /// exception returns 500 with its message.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Export([FromBody] List<int> BoardingIds)
        {
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Boarding.Read"))
            {
                return Forbid();
            }

            try
            {
                var mids = JsonSerializer.Deserialize<List<int>>(User.FindFirst("mids").Value);
                var boardingList = await _context.Boarding.Include(b => b.Subnet).Include(b => b.Subnet.Mandant).Where(b => BoardingIds.Contains(b.BoardingId) && mids.Contains(b.Subnet.MandantId)).ToListAsync();

                if (boardingList.Count > 0)
                {
                    var sb = new StringBuilder();

                    // The user's visible columns, in their saved order.
                    List<PageColumnVisibility> ps = await _context.PageColumnVisibility
                                                                       .Where(p => p.Benutzer == this.User.Identity.Name && p.SeitenName == "Boarding" && p.Sichtbar == true)
                                                                       .OrderBy(p => p.PageColumnOrderId).ToListAsync();

                    // SICCT name and serial number always come first, whatever the visibility
                    // settings.
                    var othercolumns = new List<string> { "SICCT Name", "Seriennummer" };
                    var columns = new List<string>();
                    columns.AddRange(othercolumns);

                    // The IP address goes right after the network MAC column, otherwise after the
                    // Ethernet MAC column, otherwise straight after the two fixed columns.
                    // Example: visible [Netzwerk MAC-Adresse, Version] gives SICCT
                    // Name;Seriennummer;Netzwerk MAC-Adresse;IP-Adresse;Version;Importiert.
                    var networkMacBool = ps.Any(p => p.Spaltenbezeichnung == "Netzwerk MAC-Adresse");

                    if (networkMacBool)
                    {
                        var networkMacIndex = ps.FindIndex(p => p.Spaltenbezeichnung == "Netzwerk MAC-Adresse");
                        // The inserted entry exists only in memory and only provides the column
                        // name.
                        ps.Insert(networkMacIndex + 1, new PageColumnVisibility { Spaltenbezeichnung = "IP-Adresse" });
                    }
                    else if (ps.Any(p => p.Spaltenbezeichnung == "Ethernet MAC-Adresse"))
                    {
                        var macIndex = ps.FindIndex(p => p.Spaltenbezeichnung == "Ethernet MAC-Adresse");
                        ps.Insert(macIndex + 1, new PageColumnVisibility { Spaltenbezeichnung = "IP-Adresse" });
                    }
                    else
                    {
                        columns.Add("IP-Adresse");
                    }

                    if (ps.Count > 0)
                    {
                        columns.AddRange(ps.Select(p => p.Spaltenbezeichnung).ToList());
                    }

                    // "Importiert" is always the last column.
                    columns.Add("Importiert");

                    sb.AppendLine(string.Join(";", columns));

                    // Rows are ordered by IP address through IPComparer, independent of the sort
                    // currently shown in the list.
                    foreach (var boarding in boardingList.OrderBy(b => b.IpAdresse, new IPComparer()))
                    {
                        var values = columns.Select(column =>
                        {
                            // Column names are mapped to values by their German header text. A
                            // visible column without a case here gives an empty cell.
                            switch (column)
                            {
                                case "SICCT Name":
                                    return boarding.SICCTName;
                                case "Seriennummer":
                                    return boarding.SerialNumber;
                                case "Ethernet MAC-Adresse":
                                    return boarding.MacAdresse;
                                case "Netzwerk MAC-Adresse":
                                    return boarding.NetworkMacAdresse;
                                case "IP-Adresse":
                                    return boarding.IpAdresse;
                                case "Aktive Schnittstelle":
                                    return boarding.ActiveInterface;
                                case "Subnetz":
                                    return boarding.Subnet.CIDR;
                                case "Version":
                                    return boarding.Version;
                                case "Hersteller":
                                    return boarding.Hersteller;
                                case "Mandant":
                                    return boarding.Subnet.Mandant.Mandantenname;
                                case "Lizenz":
                                    return boarding.licensed ? "Ja" : "Nein";
                                case "Via UDP?":
                                    return boarding.BoardedByUdp ? "Ja" : "Nein";
                                case "Online-Status":
                                    return DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) > 0 ? "Online" : "Offline";
                                case "Online-Status seit":
                                    // Dates use the pattern dd.MM.yyyy HH:mm:ss, with the
                                    // timestamp of the current state.
                                    return DateTime.Compare(boarding.FirstOnline, boarding.FirstNotOnline) > 0 ? boarding.FirstOnline.ToString("dd.MM.yyyy HH:mm:ss") : boarding.FirstNotOnline.ToString("dd.MM.yyyy HH:mm:ss");
                                case "Konnektor (Bezeichnung)":
                                    return boarding.Konnektor;
                                case "Verbindungsstatus zum Konnektor":
                                    return DateTime.Compare(boarding.FirstConnected, boarding.FirstNotConnected) > 0 ? "Verbunden" : "Getrennt";
                                case "Verbindungsstatus zum Konnektor seit":
                                    return DateTime.Compare(boarding.FirstConnected, boarding.FirstNotConnected) > 0 ? boarding.FirstConnected.ToString("dd.MM.yyyy HH:mm:ss") : boarding.FirstNotConnected.ToString("dd.MM.yyyy HH:mm:ss");
                                case "Importiert":
                                    return boarding.AlreadyImported ? "Ja" : "Nein";
                                default:
                                    return string.Empty;
                            }
                        });
                        sb.AppendLine(string.Join(";", values));
                    }

                    // The file name carries the local export time to the minute.
                    var filename = $"Boarding-Liste-{DateTime.Now:yyyy-MM-dd-HHmm}.csv";
                    // Encoding.Unicode is UTF-16 little endian; its preamble puts the byte order
                    // mark in front of the text.
                    var bytes = Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(sb.ToString())).ToArray();

                    // Create a zip archive
                    using (var memoryStream = new MemoryStream())
                    {
                        // leaveOpen true keeps the memory stream usable after the archive is
                        // disposed. The archive must be disposed first so its central directory is
                        // written before ToArray.
                        using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                        {
                            var csvEntry = archive.CreateEntry(filename);

                            using (var entryStream = csvEntry.Open())
                            {
                                await entryStream.WriteAsync(bytes, 0, bytes.Length);
                            }
                        }

                        var zipBytes = memoryStream.ToArray();
                        var zipFilename = filename.Replace(".csv", ".zip");
                        var cd = "attachment; filename=\"" + zipFilename + "\"";
                        // The zip file name is sent in this header because File is called without
                        // a download name.
                        Response.Headers.Add("Content-Disposition", cd);

                        return File(zipBytes, "application/zip");
                    }
                }
                else
                {
                    // No matching entries: 200 without a body.
                    return Ok();
                }
            }
            catch (Exception ex)
            {
                // Errors from the query or from zipping come back as status 500 with the exception
                // message.
                return StatusCode(500, ex.Message);
            }
        }
    }
}
