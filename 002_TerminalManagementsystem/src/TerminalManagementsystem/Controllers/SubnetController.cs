/*
 * Serves the subnet administration page through JSON actions that return ready-made HTML fragments
 * instead of views. Every action first reads the user's "mids" claim, deserializes it as a JSON
 * list of integers and uses it to limit which Subnet and Mandant rows the user may see or change.
 * ShowSubnetList renders the stored table. AddSubnetToList, EditSubnetInList and
 * ImportSubnetsFromList produce editable rows whose hidden input holds "added" or "edit".
 * SubmitSubnetList reads pipe-separated datasets whose sixth field is checked for "deleted",
 * "added" or "edit", stages the changes on TMSContext, saves them in one call and returns the
 * result table, where rejected entries carry a " =>reason%%%" marker inside their text.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Models;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// Only authenticated users reach these actions. Each action also needs the "mids" claim:
    /// FindFirst returns null when it is absent, and reading .Value then throws.
    /// </summary>
    [Authorize]
    public class SubnetController : Controller
    {
        /// <summary>
        /// Database context injected per request. Every query, every staged add, update and remove,
        /// and the single SaveChangesAsync in SubmitSubnetList run through this one instance.
        /// </summary>
        private readonly TMSContext _context;
        private IConfiguration _configuration;

        public SubnetController(TMSContext context, IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
        }

        /// <summary>
        /// Builds two HTML datalist elements as one string, which ShowSubnetList, SubmitSubnetList
        /// and ImportSubnetsFromList append after their table. Input fields with list="adapterlist"
        /// then suggest the IP addresses of the machine's active adapters, sorted by adapter name
        /// and labelled "name (description)". Fields with list="subnetlist" suggest the subnets
        /// stored in WireguardConfiguration rows, sorted by configuration name.
        /// </summary>
        private async Task<string> alladaptersDatalist()
        {
            var adapters = Network.GetAllActiveAdapters();
            var datalist = "<datalist id=\"adapterlist\">";
            foreach (var adapter in adapters.OrderBy(n => n.AdapterName))
            {
                datalist += $"<option value=\"{adapter.IpAddress}\">{adapter.AdapterName} ({adapter.Description})</option>";
            }
            datalist += "</datalist>";

            // Distinct applies to the Name and Subnet pair. Two configurations with the same name
            // and subnet give one option, but one subnet stored under two names gives two options.
            // Rows with a null Subnet are left out.
            var wgConfigs = await _context.WireguardConfiguration.Where(wg => wg.Subnet != null).Select(wg => new { wg.Name, wg.Subnet }).Distinct().ToListAsync();
            datalist += "<datalist id=\"subnetlist\">";
            foreach (var wgConfig in wgConfigs.OrderBy(wg => wg.Name))
            {
                datalist += $"<option value=\"{wgConfig.Subnet}\">{wgConfig.Subnet} ({wgConfig.Name})</option>";
            }
            datalist += "</datalist>";

            return datalist;
        }

        /// <summary>
        /// Returns {errormessage, content}, where content is the subnet table of all Mandants in
        /// the claim plus the datalists. Any exception only fills errormessage with its message.
        /// content then keeps whatever HTML had been built before the failure, or null if the
        /// failure came first.
        /// </summary>
        public async Task<JsonResult> ShowSubnetList()
        {
            string errormessage = null;
            string content = null;

            try
            {
                // The claim holds a JSON array such as "[3,7]", which becomes the list {3, 7}.
                // Contains on this list then limits the query to subnets whose MandantId is 3 or
                // 7.
                string c = User.FindFirst("mids").Value;
                List<int> mids = System.Text.Json.JsonSerializer.Deserialize<List<int>>(c);
                // Mandant is loaded with the query because both the sort below and the Mandant
                // column read Mandantenname.
                List<Subnet> subnets = await _context.Subnet.Include(s => s.Mandant)
                    .Where(s => mids.Contains(s.MandantId)).ToListAsync();
                content = "<table class=\"table table-bordered text-center\">";
                content += "<thead class=\"table-header align-middle sticky-top\">";
                content += "<tr><th>Subnetz</th><th>Plattform IP-Adresse</th><th>Mandant</th><th>Standard-PIN</th><th>Aktiv?</th><th>Aktion</th></tr>";
                content += "</thead><tbody>";

                // Sorts in memory: first by Mandant name, then by CIDR using IPComparer instead of
                // the default string order.
                foreach (var subnet in subnets.OrderBy(s => s.Mandant.Mandantenname).ThenBy(s => s.CIDR, new IPComparer()).ToList())
                {
                    // data-id carries the SubnetId. The text columns are HTML-encoded before they
                    // are inserted.
                    content += $"<tr><td class=\"cidr\" data-id=\"{subnet.SubnetId}\">{System.Net.WebUtility.HtmlEncode(subnet.CIDR)}</td><td class=\"ipaddress\">{System.Net.WebUtility.HtmlEncode(subnet.OwnIpAddress)}</td><td class=\"Mandant\">{System.Net.WebUtility.HtmlEncode(subnet.Mandant.Mandantenname)}</td><td class=\"standardadminpin\">{System.Net.WebUtility.HtmlEncode(subnet.StandardAdminPin)}</td>";
                    // Active is shown as a green check or a red cross icon, not as an editable
                    // checkbox, because this row is read-only.
                    content += "<td class=\"active\" style=\"vertical-align:middle;\"><i class=\"fa " + (subnet.Active ? "fa-check text-success" : "fa-times text-danger") + "\"></i></td>";
                    // The edit, proof and delete buttons are told apart by their CSS classes
                    // (edit, proof, DeleteSubnet/delete). They carry no ids, so the row's cells
                    // identify the subnet.
                    content += "<td class=\"text-nowrap text-end\"><button class=\"btn btn-sm btn-outline-secondary edit me-2\" title=\"Subnet editieren\" style=\"font-size: 1.2em\"><i class=\"fa fa-edit\"></i></button>";
                    content += "<button class=\"btn btn-sm btn-outline-success proof me-3\" title=\"Subnet prüfen\" style=\"font-size: 1.2em\"><i class=\"fa fa-check\"></i></button>";
                    content += "<button class=\"DeleteSubnet btn btn-sm btn-outline-danger delete\" title=\"Subnet entfernen\" style=\"font-size: 1.2em\"><i class=\"fa fa-trash-can\"></i></button></td> </tr>";
                }
                content += "</tbody></table>";

                content += await alladaptersDatalist();
            }
            catch (Exception exc)
            {
                errormessage = exc.Message;
            }

            return Json(new { errormessage = errormessage, content = content });
        }

        /// <summary>
        /// Returns {errormessage, content}, where content holds a select of every subnet that has
        /// boarding statistics and a table of the statistic rows of one chosen subnet, newest
        /// first. When subnetid is null, the first subnet in IPComparer order is chosen. When
        /// subnetid matches no listed subnet, no option is selected and the table body stays empty.
        /// When the allowed Mandants have no statistics at all, only the German error text is
        /// returned.
        /// </summary>
        public async Task<JsonResult> GetSubnetStatistik(int? subnetid)
        {
            string errormessage = null;
            string content = null;

            // The claim is read before the try block, so an exception here is not turned into
            // errormessage.
            var c = User.FindFirst("mids").Value;
            var mids = System.Text.Json.JsonSerializer.Deserialize<List<int>>(c);
            // All allowed statistics are loaded once, newest first. The subnet list and the
            // per-subnet table below are then both filtered in memory from this one result.
            var boardingStatistiken = await _context.BoardingStatistik.Include(b => b.Subnet)
                .Where(b => mids.Contains(b.Subnet.MandantId))
                .OrderByDescending(b => b.BoardingTimestamp).ToListAsync();

            if (boardingStatistiken.Any())
            {
                try
                {
                    // A tracked query hands back the same Subnet instance for every statistic of
                    // one subnet, so Distinct by reference leaves one entry per subnet. For
                    // example, five statistics over two subnets give two options.
                    var subnets = boardingStatistiken.Select(b => b.Subnet).Distinct().OrderBy(s => s.CIDR, new IPComparer()).ToList();

                    content = "<div class=\"row\">";
                        content += "<div class=\"col-1\">";
                            content += "<label>Subnetz</label>";
                        content += "</div>";
                        content += "<div class=\"col-2\">";
                            content += "<select class=\"subnets form-select\">";
                            // First cannot fail here, because this branch runs only when at least
                            // one statistic exists, and each statistic brings its subnet.
                            if (subnetid == null)
                                subnetid = subnets.First().SubnetId;

                            foreach (var subnet in subnets)
                            {
                                if (subnet.SubnetId == subnetid)
                                {
                                    content += $"<option value=\"{subnet.SubnetId}\" selected>{subnet.CIDR}</option>";
                                }
                                else
                                {
                                    content += $"<option value=\"{subnet.SubnetId}\">{subnet.CIDR}</option>";
                                }
                            }
                            content += "</select>";
                        content += "</div>";
                    content += "</div><hr/>";

                    content += "<table class=\"table table-bordered text-center\">";
                    content += "<thead class=\"table-header align-middle sticky-top\">";
                    content += "<tr>";
                    // Column headers come from AttributeGetter.DisplayName with the property names
                    // given as strings. Renaming a BoardingStatistik property therefore also needs
                    // these strings changed.
                    content += "<th>" + AttributeGetter.DisplayName<BoardingStatistik>("BoardingTimestamp") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<BoardingStatistik>("BoardingDurationInMs") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<BoardingStatistik>("AnzNetzAdressen") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<BoardingStatistik>("AnzPings") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<BoardingStatistik>("AnzUdps") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<BoardingStatistik>("AnzKtsGef") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<BoardingStatistik>("AnzKtsNGef") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<BoardingStatistik>("AnzKtsNeu") + "</th>";
                    content += "<th>" + AttributeGetter.DisplayName<BoardingStatistik>("AnzKtsGel") + "</th>";
                    content += "</tr>";
                    content += "</thead><tbody>";

                    // Filtering keeps the descending timestamp order of the query, so the newest
                    // boarding is the first row.
                    foreach (var boardingStatistik in boardingStatistiken.Where(s => s.SubnetId == subnetid))
                    {
                        content += "<tr>";
                        // The timestamp is written in day.month.year order with a 24-hour clock.
                        content += $"<td>{boardingStatistik.BoardingTimestamp.ToString("dd.MM.yyyy HH:mm:ss")}</td>";
                        content += $"<td>{boardingStatistik.BoardingDurationInMs}ms</td>";
                        content += $"<td>{boardingStatistik.AnzNetzAdressen}</td>";
                        content += $"<td>{boardingStatistik.AnzPings}</td>";
                        content += $"<td>{boardingStatistik.AnzUdps}</td>";
                        content += $"<td>{boardingStatistik.AnzKtsGef}</td>";
                        content += $"<td>{boardingStatistik.AnzKtsNGef}</td>";
                        content += $"<td>{boardingStatistik.AnzKtsNeu}</td>";
                        content += $"<td>{boardingStatistik.AnzKtsGel}</td>";
                        content += "</tr>";
                    }
                    content += "</tbody></table>";
                }
                catch (Exception exc)
                {
                    // GetBaseException gives the innermost exception, whose message is usually
                    // more specific than that of a wrapping exception.
                    errormessage = exc.GetBaseException().Message;
                }
            }
            else
            {
                // Reached only when no statistic exists for any allowed Mandant; content stays
                // null.
                errormessage = "Es wurde kein Subnet-Statistikeintrag gefunden.";
            }
            return Json(new { errormessage = errormessage, content = content });
        }

        /// <summary>
        /// Returns {row}: one empty editable table row for a new subnet. Its Mandant select lists
        /// the allowed Mandants by name, the PIN field is prefilled from the StandardKtAdminPin
        /// parameter, and Active is checked. row stays null when the user has no allowed Mandant or
        /// when any exception occurs, because the catch is empty.
        /// </summary>
        public async Task<JsonResult> AddSubnetToList()
        {
            string row = null;

            try
            {
                string c = User.FindFirst("mids").Value;
                List<int> mids = System.Text.Json.JsonSerializer.Deserialize<List<int>>(c);
                List<Mandant> mandantList = await _context.Mandant.Where(s => mids.Contains(s.MandantId)).OrderBy(s => s.Mandantenname).ToListAsync();
                if (mandantList.Count > 0)
                {
                    // list="subnetlist" and list="adapterlist" link these inputs to the datalists
                    // that alladaptersDatalist appended to the page.
                    row = "<tr><td><input type=\"text\" class=\"cidr form-control\" placeholder=\"Subnetz?\" list=\"subnetlist\"/></td>";
                    row += "<td><input type=\"text\" class=\"ipaddress form-control\" placeholder=\"IP-Adresse?\" list=\"adapterlist\"/></td>";
                    row += "<td><Select class=\"Mandant form-select\" />";
                    foreach (var mandant in mandantList)
                    {
                        // Option values are Mandant names, not ids. SubmitSubnetList looks the
                        // Mandant up again by this name.
                        row += $"<option value=\"{mandant.Mandantenname}\">{mandant.Mandantenname}</option>";
                    }
                    row += "</select></td>";
                    // The PIN default is read through Parameters.GetParameter under the name
                    // StandardKtAdminPin, with the further arguments as fallbacks.
                    row += "<td><input type=\"text\" class=\"form-control standardadminpin\" placeholder=\"Admin-PIN?\" value=\"" + await Parameters.GetParameter(_context, "StandardKtAdminPin", "12345678", "12345678") + "\"/></td>";
                    row += "<td class=\"active\" style=\"vertical-align:middle;\"><input type=\"checkbox\" style=\"margin-left:auto; margin-right:auto;\" checked/></td>";
                    row += "<td class=\"text-nowrap text-end\">";
                    // The hidden input value "added" is the type marker that SubmitSubnetList
                    // later finds in the sixth field of the dataset.
                    row += "<button class=\"btn btn-sm btn-outline-success proof me-3\" title=\"Subnet prüfen\" style=\"font-size: 1.2em\"><i class=\"fa fa-check\"></i></button><input type=\"hidden\" value=\"added\"/>";
                    row += "<button class=\"DeleteSubnet btn btn-sm btn-outline-danger delete\" title=\"Subnet entfernen\" style=\"font-size: 1.2em\"><i class=\"fa fa-trash-can\"></i></button></td> </tr>";
                }
            }
            catch (Exception)
            {}

            return Json(new { row = row });
        }

        /// <summary>
        /// Rebuilds an editable row from the cell values of a displayed row. The parameter
        /// mandantid is compared against Mandantenname, not against an id. standardadminpin falls
        /// back to the stored parameter, and only active == true checks the box. row stays null
        /// when the user has no allowed Mandant or on any exception.
        /// </summary>
        public async Task<JsonResult> EditSubnetInList(string subnet, string ipaddress, string mandantid, string standardadminpin, bool? active)
        {
            string row = null;
            string adapterlist = string.Empty;

            try
            {
                string c = User.FindFirst("mids").Value;
                List<int> mids = System.Text.Json.JsonSerializer.Deserialize<List<int>>(c);
                List<Mandant> mandantList = await _context.Mandant.Where(s => mids.Contains(s.MandantId)).OrderBy(s => s.Mandantenname).ToListAsync();
                if (mandantList.Count > 0)
                {
                    // A row counts as an edit of a stored subnet unless its subnet text carries
                    // the rejection marker handled below.
                    string changeType = "edit";

                    if (subnet != null)
                    {
                        int pos = subnet.IndexOf("=&gt;");
                        if (pos > -1)
                        {
                            // A marked subnet was never saved, so the row becomes an "added" row.
                            // Its CIDR stays editable and the adapter suggestions are switched on.
                            subnet = subnet.Substring(0, pos).Trim();

                            // row is still null here. In C#, concatenating a string onto null
                            // yields just that string.
                            row += "<tr><td><input type=\"text\" class=\"cidr form-control\" value=\"" + subnet + "\" placeholder=\"Subnetz?\" value=\"\" list=\"subnetlist\"/></td>";
                            changeType = "added";
                            adapterlist = "list=\"adapterlist\"";
                        }
                        else
                        {
                            // Stored subnets keep the CIDR as a plain, non-editable cell, because
                            // SubmitSubnetList finds the subnet to edit by its CIDR.
                            row = "<tr><td class=\"cidr\">" + subnet + "</td>";
                        }
                    }
                    if (ipaddress != null)
                    {
                        // A marker on the IP address is stripped the same way, but it does not
                        // change the row type.
                        int pos = ipaddress.IndexOf("=&gt;");
                        if (pos > -1)
                        {
                            ipaddress = ipaddress.Substring(0, pos).Trim();
                        }
                    }
                    // adapterlist is empty for edit rows, so only added rows get the adapter
                    // suggestions.
                    row += $"<td><input type=\"text\" class=\"ipaddress form-control\" value=\"{ipaddress}\" placeholder=\"IP-Adresse?\" {adapterlist}/></td>";
                    row += "<td><Select class=\"Mandant form-select\" />";
                    foreach (var mandant in mandantList)
                    {
                        // The option whose name equals the passed Mandant text is preselected. If
                        // nothing matches, the browser shows the first option.
                        if (mandant.Mandantenname == mandantid)
                        {
                            row += $"<option value=\"{mandant.Mandantenname}\" selected>{mandant.Mandantenname}</option>";
                        }
                        else
                        {
                            row += $"<option value=\"{mandant.Mandantenname}\">{mandant.Mandantenname}</option>";
                        }
                    }
                    row += "</select></td>";
                    // A passed PIN is kept as it is, including an empty string; only null falls
                    // back to the stored StandardKtAdminPin parameter.
                    row += "<td><input type=\"text\" class=\"form-control standardadminpin\" placeholder=\"Admin-PIN?\" value=\"" + (standardadminpin != null ? standardadminpin : await Parameters.GetParameter(_context, "StandardKtAdminPin", "12345678", "12345678")) + "\"/></td>";
                    // active is nullable, and both null and false leave the checkbox unchecked.
                    row += "<td  class=\"active\" style=\"vertical-align:middle;\"><input type=\"checkbox\" style=\"margin-left:auto; margin-right:auto;\" " + (active == true ? "checked" : "") + "/></td>";
                    row += "<td class=\"text-nowrap text-end\">";
                    // The computed type ("edit" or "added") goes into the hidden input that
                    // SubmitSubnetList reads as the sixth field.
                    row += "<button class=\"btn btn-sm btn-outline-success proof me-3\" title=\"Subnet prüfen\" style=\"font-size: 1.2em\"><i class=\"fa fa-check\"></i></button><input type=\"hidden\" value=\"" + changeType + "\"/>";
                    row += "<button class=\"DeleteSubnet btn btn-sm btn-outline-danger delete\" title=\"Subnet entfernen\" style=\"font-size: 1.2em\"><i class=\"fa fa-trash-can\"></i></button></td> </tr>";
                }
            }
            catch (Exception)
            {}
            return Json(new { row = row });
        }

        /// <summary>
        /// Processes datasets of the form "cidr|ip|mandantname|pin|active|type" in order and stages
        /// deletions, additions and edits. It then saves everything in one call and returns
        /// {errormessage, content}. Only subnetsToShow is rendered, so deleted subnets and datasets
        /// with fewer than six fields do not appear in the result. A rejected entry is rendered
        /// with its reason appended to the CIDR or IP text, so it can be corrected and sent again.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SubmitSubnetList(List<string> datasets)
        {
            string errormessage = null;
            string content = null;

            try
            {
                string c = User.FindFirst("mids").Value;
                List<int> mids = System.Text.Json.JsonSerializer.Deserialize<List<int>>(c);
                // All subnets of all Mandants are loaded, not only the allowed ones. The duplicate
                // and overlap checks below therefore run against every stored subnet, while the
                // delete and edit lookups add the mids filter themselves.
                List<Subnet> subnets = await _context.Subnet
                    .Include(s => s.Mandant)
                    .OrderBy(s => s.Mandant.Mandantenname)
                    .ToListAsync();

                // Collects both the saved entries and the rejected ones with markers, in dataset
                // order, for the result table.
                var subnetsToShow = new List<Subnet>();
                foreach (string dataset in datasets)
                {
                    // Split on '|' means a pipe inside any value shifts the following fields. A
                    // dataset with six or more fields is processed; anything shorter is skipped
                    // silently.
                    string[] fields = dataset.Split('|');
                    if (fields.Length > 5)
                    {
                        // The type field is matched with Contains and checked first, so any
                        // dataset whose type contains "deleted" is treated as a deletion whatever
                        // else it says.
                        if (fields[5].Contains("deleted"))
                        {
                            //Prüfen, ob zu löschender Subnet-Eintrag vorhanden ist
                            var subnet = subnets.Where(s => s.CIDR == fields[0]).Where(s => s.Mandant.Mandantenname == fields[2]).Where(s => mids.Contains(s.MandantId)).FirstOrDefault();
                            if (subnet != null)
                            {
                                //Prüfen, ob mindestens eine IP-Addresse im Subnet von einem Kartenterminalproxy verwendet wird
                                var segments = new IPSegment(subnet.CIDR);
                                var ipAddresses = segments.getAllAddressesInString();
                                // Deletion is refused when any ProxyKartenterminal's boarding
                                // address lies in the subnet. The break ends the whole loop, but
                                // the changes already staged for earlier datasets are still saved
                                // below.
                                var result = await _context.ProxyKartenterminal.Include(p => p.Boarding).Where(p => ipAddresses.Contains(p.Boarding.IpAdresse)).AnyAsync();

                                if (result == true)
                                {
                                    errormessage = $"Es ist mindestens noch ein Kartenterminal aus dem zu löschenden Subnet {subnet.CIDR} in den Kartenterminal Proxy Definitionen vorhanden. Bitte löschen Sie zuerst die entsprechenden Proxy-Einträge!";
                                    break;
                                }
                                else
                                {
                                    //Prüfen, ob mindestens eine IP-Adresse im Subnet von einem Kartenterminal verwendet wird
                                    var kts = await _context.Kartenterminal.Where(kt => ipAddresses.Contains(kt.IpAdresse)).ToListAsync();
                                    if (kts.Count > 0)
                                    {
                                        _context.Kartenterminal.RemoveRange(kts);
                                    }
                                }

                                _context.Subnet.Remove(subnet);
                                // Removing the subnet from the in-memory list keeps later datasets
                                // of the same request from being checked for duplicates or
                                // overlaps against it.
                                subnets.Remove(subnet);
                            }
                        }
                        else if (fields[0].Length == 0 || fields[2].Length == 0)
                        {
                            var subnetToShow = new Subnet();
                            // Unlike the other markers, no space is inserted before "=>" here.
                            subnetToShow.CIDR = (fields[0].Length == 0 ? "=>leer%%%" : (fields[0] + "=>leer%%%"));
                            subnetToShow.OwnIpAddress = fields[1];
                            subnetToShow.StandardAdminPin = fields[3];
                            // Only the exact text "true" sets Active; anything else, including
                            // "True", gives false.
                            subnetToShow.Active = fields[4] == "true" ? true : false;
                            subnetToShow.MandantId = 0;
                            subnetToShow.Mandant = new Mandant { MandantId = 0, Mandantenname = fields[2] };

                            // The name is looked up without the mids filter. When it is not found,
                            // the placeholder Mandant with id 0 keeps the typed name for display.
                            if (fields[2].Length > 0)
                            {
                                var mandant = await _context.Mandant.Where(m => m.Mandantenname == fields[2]).FirstOrDefaultAsync();
                                subnetToShow.MandantId = (mandant == null ? 0 : mandant.MandantId);
                                subnetToShow.Mandant = mandant ?? subnetToShow.Mandant;
                            }

                            subnetsToShow.Add(subnetToShow);
                        }
                        else if (fields[5].Contains("added"))
                        {
                            var mandant = await _context.Mandant.Where(m => m.Mandantenname == fields[2] && mids.Contains(m.MandantId)).FirstOrDefaultAsync();
                            if (mandant != null)
                            {
                                if (Network.IsCIDR(fields[0]))
                                {
                                    // The platform IP address is optional. An empty field is
                                    // stored as null, and a non-empty one must pass
                                    // Network.IsIpAddress.
                                    if (fields[1].Length == 0 || Network.IsIpAddress(fields[1]))
                                    {
                                        // The duplicate test is an exact string comparison against
                                        // every stored subnet, so text that differs only in
                                        // spacing or letter case is not caught here.
                                        if (subnets.Where(s => s.CIDR == fields[0]).Any())
                                        {
                                            //ein Subnetz kann nicht zweimal hinzugefügt werden
                                            var subnetToShow = new Subnet() { CIDR = (fields[0] + " =>doppelt%%%"), OwnIpAddress = (fields[1].Length == 0 ? null : fields[1]), MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                            subnetsToShow.Add(subnetToShow);
                                        }
                                        else
                                        {
                                            //ein Subnetz kann nicht eingetragen werden, wenn sich eines mit einem bereits bestehenden Eintrag ganz oder nur teilweise überschneidet
                                            bool result = false;
                                            string message = null;
                                            // The loop stops at the first stored subnet for which
                                            // Network.CompareSubnets reports a conflict, and that
                                            // subnet's CIDR becomes the reason text.
                                            foreach (var sub in subnets)
                                            {
                                                result = Network.CompareSubnets(sub.CIDR, fields[0]);
                                                if (result == true)
                                                {
                                                    message = $"Überschneidung mit {sub.CIDR}";
                                                    break;
                                                }
                                            }

                                            if (result == true)
                                            {
                                                var subnetToShow = new Subnet() { CIDR = (fields[0] + " =>" + message + "%%%"), OwnIpAddress = (fields[1].Length == 0 ? null : fields[1]), MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                                subnetsToShow.Add(subnetToShow);
                                            }
                                            else
                                            {
                                                // Only this branch stages an insert for a new
                                                // subnet.
                                                var subnetAdd = new Subnet() { CIDR = fields[0], OwnIpAddress = (fields[1].Length == 0 ? null : fields[1]), MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                                _context.Add(subnetAdd);
                                                subnetsToShow.Add(subnetAdd);
                                                // Adding the new subnet to the in-memory list makes
                                                // later datasets of the same request check against
                                                // it, so two conflicting new rows cannot both be
                                                // saved.
                                                subnets.Add(subnetAdd);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An invalid platform IP address is flagged on the IP
                                        // text, while the CIDR stays unmarked.
                                        var subnetToShow = new Subnet() { CIDR = fields[0], OwnIpAddress = fields[1] + " =>ungültig%%%", MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                        subnetsToShow.Add(subnetToShow);
                                    }
                                }
                                else
                                {
                                    // An invalid CIDR is flagged before any IP, duplicate or
                                    // overlap check runs.
                                    var subnetToShow = new Subnet() { CIDR = fields[0] + " =>ungültig%%%", OwnIpAddress = fields[1], MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                    subnetsToShow.Add(subnetToShow);
                                }
                            }
                        }
                        else if (fields[5].Contains("edit"))
                        {
                            var mandant = await _context.Mandant.Where(m => m.Mandantenname == fields[2] && mids.Contains(m.MandantId)).FirstOrDefaultAsync();
                            if (mandant != null)
                            {
                                if (Network.IsCIDR(fields[0]))
                                {
                                    if (fields[1].Length == 0 || Network.IsIpAddress(fields[1]))
                                    {
                                        // One match is expected, because it is the stored subnet
                                        // being edited. Only more than one stored subnet with this
                                        // exact CIDR counts as a duplicate.
                                        if (subnets.Where(s => s.CIDR == fields[0]).Count() > 1)
                                        {
                                            //ein Subnetz kann nicht eingetragen werden, wenn das Subnetz doppelt vorhanden wäre
                                            var subnetToShow = new Subnet() { CIDR = (fields[0] + " =>doppelt%%%"), OwnIpAddress = (fields[1].Length == 0 ? null : fields[1]), MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                            subnetsToShow.Add(subnetToShow);
                                        }
                                        else
                                        {
                                            // The subnet to edit is found by its CIDR, which edit
                                            // rows keep read-only, restricted to the user's
                                            // Mandants.
                                            var subnetEdit = subnets.Where(s => s.CIDR == fields[0]).Where(s => mids.Contains(s.MandantId)).FirstOrDefault();
                                            if (subnetEdit != null)
                                            {
                                                //ein Subnetz kann nicht eingetragen werden, wenn sich eines mit einem bereits bestehenden Eintrag ganz oder nur teilweise überschneidet
                                                bool result = false;
                                                string message = null;
                                                foreach (var sub in subnets)
                                                {
                                                    // The edited subnet is skipped so that it is not
                                                    // reported as overlapping with itself.
                                                    if (sub != subnetEdit)
                                                    {
                                                        result = Network.CompareSubnets(sub.CIDR, fields[0]);
                                                        if (result == true)
                                                        {
                                                            message = $"Überschneidung mit {sub.CIDR}";
                                                            break;
                                                        }
                                                    }
                                                }

                                                if (result == true)
                                                {
                                                    var subnetToShow = new Subnet() { CIDR = (fields[0] + " =>" + message + "%%%"), OwnIpAddress = (fields[1].Length == 0 ? null : fields[1]), MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                                    subnetsToShow.Add(subnetToShow);
                                                }
                                                else
                                                {
                                                    // Fields are changed on the tracked entity and
                                                    // marked modified. The write happens at the single
                                                    // SaveChangesAsync below.
                                                    subnetEdit.CIDR = fields[0];
                                                    subnetEdit.OwnIpAddress = (fields[1].Length == 0 ? null : fields[1]);
                                                    subnetEdit.MandantId = mandant.MandantId;
                                                    subnetEdit.StandardAdminPin = fields[3];
                                                    subnetEdit.Active = fields[4] == "true" ? true : false;
                                                    _context.Update(subnetEdit);
                                                    subnets.Add(subnetEdit);
                                                    subnetsToShow.Add(subnetEdit);
                                                }
                                            }
                                            else
                                            {
                                                // No allowed subnet has this CIDR, so the entry is
                                                // returned with an "ungültig" marker on its Mandant
                                                // name and nothing is saved.
                                                var mandantUndef = new Mandant { MandantId = 0, Mandantenname = fields[2] + " =>ungültig%%%" };
                                                var subnetToShow = new Subnet() { CIDR = fields[0], OwnIpAddress = fields[1], MandantId = 0, Mandant = mandantUndef, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                                subnetsToShow.Add(subnetToShow);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var subnetToShow = new Subnet() { CIDR = fields[0], OwnIpAddress = fields[1] + " =>ungültig%%%", MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                        subnetsToShow.Add(subnetToShow);
                                    }
                                }
                                else
                                {
                                    var subnetToShow = new Subnet() { CIDR = fields[0] + " =>ungültig%%%", OwnIpAddress = fields[1], MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                    subnetsToShow.Add(subnetToShow);
                                }
                            }
                        }
                        else
                        {
                            // Datasets whose type is none of the known words are only shown again
                            // when their Mandant name exists. Nothing is staged for them.
                            var mandant = await _context.Mandant.Where(m => m.Mandantenname == fields[2]).FirstOrDefaultAsync();
                            if (mandant != null)
                            {
                                var subnetToShow = new Subnet() { CIDR = fields[0], OwnIpAddress = fields[1], MandantId = mandant.MandantId, Mandant = mandant, StandardAdminPin = fields[3], Active = fields[4] == "true" ? true : false };
                                subnetsToShow.Add(subnetToShow);
                            }
                        }
                    }
                }

                // One save commits all staged inserts, updates and removals. If it throws,
                // errormessage is set and content is still null, because content is only assigned
                // after this call.
                await _context.SaveChangesAsync();
                
                content = "<table class=\"table table-bordered text-center\">";
                content += "<thead class=\"table-header align-middle sticky-top\">";
                content += "<tr><th>Subnetz</th><th>Plattform IP-Adresse</th><th>Mandant</th><th>Standard-PIN</th><th>Aktiv?</th><th>Aktion</th></tr>";
                content += "</thead><tbody>";
                foreach (var subnet in subnetsToShow)
                {
                    // A row counts as rejected when its CIDR or IP address carries "%%%" or an
                    // encoded "=&gt;".
                    if (subnet.CIDR.Contains("%%%") || subnet.CIDR.Contains("=&gt;") || (subnet.OwnIpAddress != null && (subnet.OwnIpAddress.Contains("%%%") || subnet.OwnIpAddress.Contains("=&gt;"))))
                    {
                        content += $"<tr><td class=\"cidr\">{subnet.CIDR.Replace("%%%", "")}</td><td class=\"ipaddress\">{(subnet.OwnIpAddress != null ? subnet.OwnIpAddress.Replace("%%%", "") : subnet.OwnIpAddress)}</td><td class=\"Mandant\">{subnet.Mandant.Mandantenname}</td><td class=\"standardadminpin\">{System.Net.WebUtility.HtmlEncode(subnet.StandardAdminPin)}</td>";
                    }
                    else
                    {
                        // Saved rows are rendered like those of ShowSubnetList, but without the
                        // data-id attribute.
                        content += $"<tr><td class=\"cidr\">{subnet.CIDR}</td><td class=\"ipaddress\">{subnet.OwnIpAddress}</td><td class=\"Mandant\">{subnet.Mandant.Mandantenname}</td><td class=\"standardadminpin\">{System.Net.WebUtility.HtmlEncode(subnet.StandardAdminPin)}</td>";
                    }
                    content += "<td class=\"active\" style=\"vertical-align:middle;\"><i class=\"fa " + (subnet.Active ? "fa-check text-success" : "fa-times text-danger") + "\"></i></td>";
                    content += "<td class=\"text-nowrap text-end\"><button class=\"btn btn-sm btn-outline-secondary edit me-2\" title=\"Subnet editieren\" style=\"font-size: 1.2em\"><i class=\"fa fa-edit\"></i></button>";
                    // In this table the proof button's title reads "hinzufügen" instead of
                    // "prüfen"; only the title differs.
                    content += "<button class=\"btn btn-sm btn-outline-success proof me-3\" title=\"Subnet hinzufügen\" style=\"font-size: 1.2em\"><i class=\"fa fa-check\"></i></button>";
                    content += "<button class=\"DeleteSubnet btn btn-sm btn-outline-danger delete\" title=\"Subnet entfernen\" style=\"font-size: 1.2em\"><i class=\"fa fa-trash-can\"></i></button></td></tr>";
                }
                content += "</tbody></table>";

                // The datalists are appended again because this content replaces the whole table
                // area, including the datalists rendered earlier.
                content += await alladaptersDatalist();
            }
            catch (Exception exc)
            {
                errormessage = exc.Message;
            }

            return Json(new { errormessage = errormessage, content = content });
        }

        /// <summary>
        /// Reads an uploaded CSV with lines of the form "cidr;ip;mandantname;pin" and merges them
        /// in memory with the user's stored subnets. Nothing is saved here. The returned table
        /// shows new subnets as editable "added" rows, matched ones as editable "edit" rows with
        /// Active cleared, and all others read-only, ready to be sent to SubmitSubnetList. Any
        /// failure while processing becomes errormessage.
        /// </summary>
        public async Task<IActionResult> ImportSubnetsFromList(IFormFile file)
        {
            string errormessage = null;
            string content = null;

            // The upload is accepted when its content type mentions "csv", or when it is
            // "vnd.ms-excel" and the file name ends in ".csv" in any letter case.
            if (file.ContentType.Contains("csv") || (file.ContentType.Contains("vnd.ms-excel") && Path.GetExtension(file.FileName).Equals(".csv", StringComparison.OrdinalIgnoreCase)))
            {
                //CSV File
                try
                {
                    // The buffer is sized from the upload length, and the position is reset after
                    // copying before the bytes are read out.
                    using (MemoryStream mStream = new MemoryStream((int)file.Length))
                    {
                        await file.CopyToAsync(mStream);
                        mStream.Position = 0;
                        string csvDatei = System.Text.Encoding.UTF8.GetString(mStream.ToArray());
                        // Splitting on all three line-ending styles handles Windows, Unix and old
                        // Mac files. The empty lines this creates fail the length check below.
                        string[] lines = csvDatei.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

                        string c = User.FindFirst("mids").Value;
                        List<int> mids = System.Text.Json.JsonSerializer.Deserialize<List<int>>(c);
                        List<Subnet> subnets = await _context.Subnet
                        .Include(s => s.Mandant)
                        .Where(s => mids.Contains(s.MandantId))
                        .ToListAsync();

                        List<Mandant> mandanten = await _context.Mandant.Where(m => mids.Contains(m.MandantId)).ToListAsync();

                        // Default PIN for lines that leave the fourth field empty.
                        var standardadminpin = await Parameters.GetParameter(_context, "StandardKtAdminPin"); 
                        var updateSubnets = new List<string>();
                        var newSubnets = new List<string>();

                        for (int i = 0; i < lines.Length; i++)
                        {
                            string[] fields = lines[i].Split(';');
                            // Lines whose first field is shorter than two characters are skipped;
                            // this also skips empty lines.
                            if (fields.Count() > 0 && fields[0].Length >= 2)
                            {
                                //Subnet
                                var subnetname = fields[0];

                                //OwnIpAddress
                                var ipaddress = "";

                                if (fields.Length > 1 && !String.IsNullOrEmpty(fields[1]))
                                {
                                    ipaddress = fields[1];
                                }

                                //MandantId
                                var mandantid = mids[0];

                                if (fields.Length > 2 && !String.IsNullOrEmpty(fields[2]))
                                {
                                    string mandantName = fields[2];
                                    var id = mandanten.Where(m => m.Mandantenname == mandantName).Select(m => m.MandantId).FirstOrDefault();
                                    mandantid = id == null || id == 0 ? mandantid : (int)id;
                                }

                                // First throws when the chosen id is not among the loaded
                                // Mandants, which ends the import with errormessage.
                                var mandant = mandanten.Where(m => m.MandantId == mandantid).First();

                                //StandardAdminPin
                                var standardadminpinfromfile = standardadminpin;
                                if (fields.Length > 3 && !String.IsNullOrEmpty(fields[3]))
                                {
                                    standardadminpinfromfile = fields[3];
                                }

                                // The CIDR is matched against the stored subnets ignoring letter
                                // case. A later line with the same CIDR finds the entry added by
                                // an earlier line and updates it.
                                var subnet = subnets.Where(kt => kt.CIDR.ToLower() == fields[0].ToLower()).FirstOrDefault();

                                if (subnet == null)
                                {
                                    // A new subnet is added only to the in-memory list; it is not
                                    // attached to the context.
                                    subnets.Add(new Subnet { CIDR = subnetname, OwnIpAddress = ipaddress, MandantId = mandantid, Mandant = mandant, StandardAdminPin = standardadminpinfromfile });
                                    newSubnets.Add(subnetname);
                                }
                                else
                                {
                                    subnet.OwnIpAddress = ipaddress;
                                    subnet.MandantId = mandantid;
                                    subnet.Mandant = mandant;
                                    subnet.StandardAdminPin = standardadminpinfromfile;
                                    // A matched subnet is set inactive, so the user has to check
                                    // Active again before submitting.
                                    subnet.Active = false;   
                                    updateSubnets.Add(subnet.CIDR);
                                }
                            }
                        }

                        content = "<table class=\"table table-bordered text-center\">";
                        content += "<thead class=\"table-header align-middle sticky-top\">";
                        content += "<tr><th>Subnetz</th><th>Plattform IP-Adresse</th><th>Mandant</th><th>Standard-PIN</th><th>Aktiv?</th><th>Aktion</th></tr>";
                        content += "</thead><tbody>";
                        foreach (var subnet in subnets.OrderBy(s => s.Mandant.Mandantenname).ThenBy(s => s.CIDR, new IPComparer()).ToList())
                        {
                            // New and updated rows are recognized by their CIDR text. newSubnets
                            // holds the text as it appeared in the file, and updateSubnets holds
                            // the stored CIDR.
                            if (newSubnets.Contains(subnet.CIDR))
                            {
                                content += $"<tr><td><input type=\"text\" class=\"cidr form-control\" value=\"{subnet.CIDR}\" placeholder=\"Subnetz?\" /></td>";
                                content += $"<td><input type=\"text\" class=\"ipaddress form-control\" value=\"{subnet.OwnIpAddress}\" placeholder=\"IP-Adresse?\" value=\"\"/></td>";
                                content += "<td><Select class=\"Mandant form-select\" />";
                                foreach (var mandant in mandanten)
                                {
                                    if (mandant.MandantId == subnet.MandantId)
                                    {
                                        content += $"<option value=\"{mandant.Mandantenname}\" selected>{mandant.Mandantenname}</option>";
                                    }
                                    else
                                    {
                                        content += $"<option value=\"{mandant.Mandantenname}\">{mandant.Mandantenname}</option>";
                                    }
                                }
                                content += "</select></td>";
                                content += "<td><input type=\"text\" class=\"form-control standardadminpin\" placeholder=\"Admin-PIN?\" value=\"" + subnet.StandardAdminPin + "\"/></td>";
                                content += "<td  class=\"active\" style=\"vertical-align:middle;\"><input type=\"checkbox\" style=\"margin-left:auto; margin-right:auto;\" " + (subnet.Active ? "checked" : "") + "/></td>";
                                content += "<td class=\"text-nowrap text-end\">";
                                // The hidden "added" makes SubmitSubnetList validate these rows as
                                // new subnets, including the duplicate and overlap checks.
                                content += "<button class=\"btn btn-sm btn-outline-success proof me-3\" title=\"Subnet prüfen\" style=\"font-size: 1.2em\"><i class=\"fa fa-check\"></i></button><input type=\"hidden\" value=\"added\"/>";
                                content += "<button class=\"DeleteSubnet btn btn-sm btn-outline-danger delete\" title=\"Subnet entfernen\" style=\"font-size: 1.2em\"><i class=\"fa fa-trash-can\"></i></button></td> </tr>";
                            }
                            else if (updateSubnets.Contains(subnet.CIDR))
                            {
                                content += $"<tr><td><input type=\"text\" class=\"cidr form-control\" value=\"{subnet.CIDR}\" placeholder=\"Subnetz?\" /></td>";
                                content += $"<td><input type=\"text\" class=\"ipaddress form-control\" value=\"{subnet.OwnIpAddress}\" placeholder=\"IP-Adresse?\" value=\"\"/></td>";
                                content += "<td><Select class=\"Mandant form-select\" />";
                                foreach (var mandant in mandanten)
                                {
                                    if (mandant.MandantId == subnet.MandantId)
                                    {
                                        content += $"<option value=\"{mandant.Mandantenname}\" selected>{mandant.Mandantenname}</option>";
                                    }
                                    else
                                    {
                                        content += $"<option value=\"{mandant.Mandantenname}\">{mandant.Mandantenname}</option>";
                                    }
                                }
                                content += "</select></td>";
                                content += "<td><input type=\"text\" class=\"form-control standardadminpin\" placeholder=\"Admin-PIN?\" value=\"" + subnet.StandardAdminPin + "\"/></td>";
                                content += "<td  class=\"active\" style=\"vertical-align:middle;\"><input type=\"checkbox\" style=\"margin-left:auto; margin-right:auto;\" " + (subnet.Active ? "checked" : "") + "/></td>";
                                content += "<td class=\"text-nowrap text-end\">";
                                // The hidden "edit" makes SubmitSubnetList update the stored
                                // subnet that has this CIDR.
                                content += "<button class=\"btn btn-sm btn-outline-success proof me-3\" title=\"Subnet prüfen\" style=\"font-size: 1.2em\"><i class=\"fa fa-check\"></i></button><input type=\"hidden\" value=\"edit\"/>";
                                content += "<button class=\"DeleteSubnet btn btn-sm btn-outline-danger delete\" title=\"Subnet entfernen\" style=\"font-size: 1.2em\"><i class=\"fa fa-trash-can\"></i></button></td> </tr>";
                            }
                            else
                            {
                                // Untouched subnets stay read-only, though Active is shown here as
                                // a checkbox instead of the icon used elsewhere.
                                content += $"<tr><td class=\"cidr\">{subnet.CIDR}</td><td class=\"ipaddress\">{subnet.OwnIpAddress}</td><td class=\"Mandant\">{subnet.Mandant.Mandantenname}</td><td class=\"standardadminpin\">{System.Net.WebUtility.HtmlEncode(subnet.StandardAdminPin)}</td>";
                                content += "<td  class=\"active\" style=\"vertical-align:middle;\"><input type=\"checkbox\" style=\"margin-left:auto; margin-right:auto;\" " + (subnet.Active ? "checked" : "") + "/></td>";
                                content += "<td class=\"text-nowrap text-end\"><button class=\"btn btn-sm btn-outline-secondary edit me-2\" title=\"Subnet editieren\" style=\"font-size: 1.2em\"><i class=\"fa fa-edit\"></i></button>";
                                content += "<button class=\"btn btn-sm btn-outline-success proof me-3\" title=\"Subnet prüfen\" style=\"font-size: 1.2em\"><i class=\"fa fa-check\"></i></button>";
                                content += "<button class=\"DeleteSubnet btn btn-sm btn-outline-danger delete\" title=\"Subnet entfernen\" style=\"font-size: 1.2em\"><i class=\"fa fa-trash-can\"></i></button></td> </tr>";
                            }
                        }
                        content += "</tbody></table>";

                        content += await alladaptersDatalist();
                    }
                }
                catch (Exception exc)
                {
                    errormessage = exc.Message;
                }
            }
            else
            {
                // Any other file type is rejected without being read.
                errormessage = $"Die Importdatei \"{file.FileName}\" hat nicht das richtige Format.";
            }

            return new JsonResult(new
            {
                errormessage = errormessage,
                content = content
            });
        }

        /// <summary>
        /// Checks a subnet and an optional platform IP address with the Network helpers and returns
        /// {errormessage, message}. message is a small description list echoing both values when
        /// they are valid. Nothing is read from or written to the database, and a null subnet is an
        /// error of its own.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> ProofSubnet(string subnet, string ipaddress)
        {
            string error = null;
            string content = null;

            if (subnet != null)
            {
                try
                {
                    // The CIDR check comes first, so an invalid subnet is reported even when the
                    // IP address is invalid too.
                    if (!Network.IsCIDR(subnet))
                    {
                        error = $"Das Subnet \"{subnet}\" besitzt kein CIDR-Format.";
                    }
                    else if (ipaddress != null && !Network.IsIpAddress(ipaddress))
                    {
                        error = $"Die Plattform IP-Adresse \"{ipaddress}\" hat ein ungültiges Format.";
                    }
                    else
                    {
                        content = "<dl class=\"row\">";
                        content += "<dt class=\"col-sm-4\">Subnet-CIDR</dt>";
                        content += "<dd class=\"col-sm-8\">" + subnet + "</dd>";
                        if (ipaddress != null)
                        {
                            content += "<dt class=\"col-sm-4\">Plattform IP-Addresse</dt>";
                            content += "<dd class=\"col-sm-8\">" + ipaddress + "</dd>";
                        }
                        content += "</dl>";
                    }
                }
                catch (Exception exc)
                {
                    error = exc.GetBaseException().Message;
                }
            }
            else
            {
                error = "Subnet-CIDR wurde nicht angegeben";
            }

            return Json(new { errormessage = error, message = content });
        }

        /// <summary>
        /// Fills in whichever of subnet and IP address is missing by using the
        /// WireguardConfiguration rows, and returns both as {subnet, ipaddress}. When neither
        /// branch applies, or when a lookup fails or finds nothing, the values are returned as they
        /// were sent, because the catch blocks are empty.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetSubnetFromAdapter(string subnet, string ipaddress)
        {
            if (subnet == null && ipaddress != null)
            {
                try
                {
                    // Passende Wireguard-Konfiguration suchen
                    var wireguardConfig = _context.WireguardConfiguration
                        .AsEnumerable()
                        .FirstOrDefault(wg => wg.Details.Address.Contains(ipaddress));

                    if (wireguardConfig != null)
                    {
                        // The subnet of the first matching configuration is used, and it can be
                        // null when that configuration has no subnet.
                        subnet = wireguardConfig.Subnet;
                    }
                }
                catch (Exception)
                {}
            }
            else if (subnet != null && Network.IsCIDR(subnet))
            {
                try
                {
                    // Passende Wireguard-Konfiguration suchen
                    var wireguardConfig = _context.WireguardConfiguration
                        .AsEnumerable()
                        .FirstOrDefault(wg => wg.Subnet == subnet);

                    if (wireguardConfig != null)
                    {
                        // The platform IP address comes from the configuration's Address through
                        // Network.GetIpAddressFromCidr.
                        ipaddress = Network.GetIpAddressFromCidr(wireguardConfig.Details.Address);
                    }
                }
                catch (Exception)
                {}
            }
            return Json(new { subnet = subnet, ipaddress = ipaddress });
        }
    }
}
