/*
 * Serves the administration area: editing stored parameters, showing and fetching licences, and
 * creating, listing, inspecting, importing and deleting backups. Page actions fill ViewBag or
 * ViewData from the database context and the current user's granted function list, then return a
 * view. AJAX actions return JSON objects whose message and errormessage fields carry German texts
 * or HTML fragments for the client to show. Licence actions first authenticate through LizenzApi
 * with the supplied credentials, run one or more requests on that same instance, then fetch and
 * store the new licence file via StoredLicence. Backup actions check a Backup.* grant, read the
 * backup settings and work through the backup store; an import reads and version-checks the
 * manifest in one pass, then reopens the source to import it.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using LizenzServer.Data;
using LizenzServer.Models;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using Microsoft.AspNetCore.Authorization;
using System.Text.Json;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// Authorize only demands an authenticated user; finer rights such as Administration.Change or
    /// the Backup.* grants are checked inside some actions by looking them up in the user's granted
    /// function list.
    /// </summary>
    [Authorize]
    public class AdministrationController : Controller
    {
        /// <summary>
        /// Database context used for parameters, licence storage, the usage counts of licence
        /// packages, and backup export and import.
        /// </summary>
        private readonly TMSContext _context;
        /// <summary>
        /// Configuration read for the Installation fallback name, for JWT licence validation and by
        /// each LizenzApi instance.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Extension that marks an uploaded backup as raw JSON rather than an archive;
        /// OpenBackupAsync compares it case-insensitively, so "x.JSON" also counts.
        /// </summary>
        private const string PlainExtension = ".json";
        /// <summary>
        /// Factory handed to every new LizenzApi instance so that it can create its HTTP clients.
        /// </summary>
        public IHttpClientFactory _clientFactory { get; }

        /// <summary>
        /// ShowParameter renders no editor for these names and ChangeParameter refuses to update
        /// them; the match is case-sensitive. ShowParameter tests integer defaults first, so a
        /// listed name whose default parses as an integer still gets a number input, although
        /// ChangeParameter still skips the save.
        /// </summary>
        public static readonly IReadOnlyList<string> NotToBeChanged = new string[] { "StandardUser", "Lizenz", "MonitoringServiceProcessStatus", "BoardingType", "BackupSettings" };

        public AdministrationController(TMSContext context, IHttpClientFactory clientFactory, IConfiguration configuration)
        {
            _context = context;
            _clientFactory = clientFactory;
            _configuration = configuration;
        }

        /// <summary>
        /// Loads the granted function names for the user through MasterData; every grant check in
        /// this controller is a plain Contains lookup on this list, such as "Backup.Read". The name
        /// is null when there is no identity.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string? user)
        {
            MasterData dta = new MasterData(_context);
            var berechtigung = await dta.getGrantedFunctionList(user);
            return berechtigung;
        }

        /// <summary>
        /// Renders the parameter list sorted by name, leaving out parameters that
        /// ParameterBeschreibungDictionary reports as internally managed.
        /// </summary>
        public async Task<IActionResult> Parameter()
        {
            // Runs before the query, so whatever GetParameter does to the KonnektorCertRenewed
            // entry is already visible in the list read below.
            await Parameters.GetParameter(_context, "KonnektorCertRenewed", "true", "true");
            // Sorting happens in the database, while the internally-managed filter runs in memory
            // after ToListAsync, so IsInternallyManaged never has to be translated into SQL.
            var parameter = (await _context.Parameter
                .OrderBy(p => p.Parametername)
                .ToListAsync())
                .Where(p => !ParameterBeschreibungDictionary.IsInternallyManaged(p.Parametername))
                .ToList();
            // Berechtigung feeds the menu rights; the other flags mark the active menu entries for
            // the layout.
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            ViewBag.Administration = true;
            ViewBag.Parameter = true;
            ViewBag.BroadView = true;
            return View(parameter);
        }

        /// <summary>
        /// Builds the HTML editor for one parameter, chosen in this order: a number input for
        /// integer defaults, nothing for NotToBeChanged names, a select for boolean defaults, a
        /// card-type select for CardTypesForManagedCards, else a textarea. An unknown name leaves
        /// showcontent null.
        /// </summary>
        public async Task<JsonResult> ShowParameter(string Parameter)
        {
            string result = null;
            var isNotToBeChanged = false;
            // Lowercase literals compared with the lowercased default and current value; their
            // order is also the option order of the boolean select.
            var isBoolean = new List<string> { "true", "false" };
            // Pairs of display text and stored value; combined choices are stored
            // semicolon-separated, so "SMCB + HBA" is saved as "SMCB;HBA".
            var cardTypesForChoice = new List<(string, string)>
            {
              ("SMCB", "SMCB"),
              ("HBA", "HBA"),
              ("SMCKT", "SMCKT"),
              ("SMCB + HBA", "SMCB;HBA"),
              ("SMCB + SMCKT", "SMCB;SMCKT"),
              ("HBA + SMCKT", "HBA;SMCKT"),
              ("SMCB + HBA + SMCKT", "SMCB;HBA;SMCKT"),
            };
            // Exact name lookup run synchronously; FirstOrDefault gives null when no parameter has
            // this name.
            var paramter = _context.Parameter.Where(p => p.Parametername == Parameter).FirstOrDefault();
            if (paramter != null)
            {
                result = "<div class=\"row\">";
                result += "<div class=\"col-2\"></div>";
                result += "<div class=\"col-8\">";
                // Only whether the default parses as an integer matters, not its value: a default
                // "30" selects a number input, "true" does not.
                if (int.TryParse(paramter.ParameterDefault, out int defaultValue))
                {
                    // The range is taken from the first parenthesised text in the description; for
                    // a description "Intervall (1-60)" the two indexes enclose "1-60".
                    int startIndex = paramter.Parameterbeschreibung.IndexOf("(");
                    int endIndex = paramter.Parameterbeschreibung.IndexOf(")");
                    if (startIndex != -1 && endIndex != -1)
                    {
                        string rangeText = paramter.Parameterbeschreibung.Substring(startIndex + 1, endIndex - startIndex - 1);
                        // Splitting on hyphens must give exactly two parts: "1-60" yields min 1
                        // and max 60, while "-5-10" gives three parts and falls back to the plain
                        // number input.
                        string[] parts = rangeText.Split("-");
                        if (parts.Count() == 2)
                        {
                            // Min and max go into the input as text; the current value is
                            // HTML-encoded, and the oninput script strips everything but digits
                            // and hyphens and drops any hyphen not in first place.
                            result += $"<label>Parameterwert ({parts[0]}-{parts[1]})</label>" +
                                $"<input type=\"number\" id=\"Parameterwert\" min=\"{parts[0]}\" max=\"{parts[1]}\" class=\"form-control\" value=\"{System.Net.WebUtility.HtmlEncode(paramter.Parameterwert)}\" " +
                                $"oninput=\"this.value = this.value.replace(/[^0-9\\-]/g, '').replace(/(?!^)-/g, '');\" />";
                        }
                        else
                        {
                            result += $"<label>Parameterwert (Zahl)</label>" +
                                $"<input type=\"number\" id=\"Parameterwert\" class=\"form-control\" value=\"{System.Net.WebUtility.HtmlEncode(paramter.Parameterwert)}\" " +
                                $"oninput=\"this.value = this.value.replace(/[^0-9\\-]/g, '').replace(/(?!^)-/g, '');\" />";
                        }
                    }
                    else
                    {
                        // No parentheses in the description, so the same number input is rendered
                        // without min and max.
                        result += $"<label>Parameterwert (Zahl)</label>" +
                                $"<input type=\"number\" id=\"Parameterwert\" class=\"form-control\" value=\"{System.Net.WebUtility.HtmlEncode(paramter.Parameterwert)}\" " +
                                $"oninput=\"this.value = this.value.replace(/[^0-9\\-]/g, '').replace(/(?!^)-/g, '');\" />";
                    }
                }
                else if (NotToBeChanged.Contains(paramter.Parametername))
                {

                    // No markup is added, so showcontent holds only the surrounding row divs and
                    // the client learns through nottobechange that the value is fixed.
                    isNotToBeChanged = true;
                }
                else if (isBoolean.Contains(paramter.ParameterDefault.ToLower()))
                {
                    result += $"<label>Parameterwert (Auswahl Boolescher Wert)</label>" +
                            $"<select id=\"Parameterwert\" class=\"form-select\">";
                    foreach (var sel in isBoolean)
                    {
                        // Options use the German labels as values; ChangeParameter maps "Aktiv"
                        // back to "true" and "Inaktiv" to "false".
                        string selam = sel == "true" ? "Aktiv" : "Inaktiv";
                        // The stored value is compared lowercased, so "True" preselects Aktiv; a
                        // value that is neither leaves no option marked selected.
                        if (sel == paramter.Parameterwert.ToLower())
                        {
                            result += $"<option value=\"{selam}\" selected>{selam}</option>";
                        }
                        else
                        {
                            result += $"<option value=\"{selam}\">{selam}</option>";
                        }
                    }
                    result += "</select>";
                }
                else if (paramter.Parametername == "CardTypesForManagedCards")
                {
                    result += $"<label>Parameterwert (Auswahl)</label>" +
                            $"<select id=\"Parameterwert\" class=\"form-select\">";
                    foreach (var sel in cardTypesForChoice)
                    {

                        // Exact, case-sensitive comparison with the stored string: "SMCB;HBA"
                        // preselects "SMCB + HBA", but "HBA;SMCB" matches no option.
                        if (sel.Item2 == paramter.Parameterwert)
                        {
                            result += $"<option value=\"{sel.Item2}\" selected>{sel.Item1}</option>";
                        }
                        else
                        {
                            result += $"<option value=\"{sel.Item2}\">{sel.Item1}</option>";
                        }
                    }
                    result += "</select>";
                }
                else
                {
                    // Any other parameter is edited as free text, its value HTML-encoded inside
                    // the textarea.
                    result += $"<label>Parameterwert (Text)</label>" +
                                $"<textarea type=\"text\" id=\"Parameterwert\" class=\"form-control\" cols=\"2\">{System.Net.WebUtility.HtmlEncode(paramter.Parameterwert)}</textarea>";
                }
                result += "</div></div>";

            }
            // nottobechange is true only when the NotToBeChanged branch was taken.
            return Json(new { showcontent = result, nottobechange = isNotToBeChanged });
        }

        /// <summary>
        /// Saves a new value for one parameter once the user holds Administration.Change, and
        /// echoes the value back as parameterwert.
        /// </summary>
        public async Task<JsonResult> ChangeParameter(string Parameter, string Wert)
        {
            // Without the grant only errormessage is returned and no data is touched.
            string errormessage = await MissingChangeGrant();
            if (errormessage != null) return Json(new { errormessage = errormessage });
            var paramter = _context.Parameter.Where(p => p.Parametername == Parameter).FirstOrDefault();
            // Unknown names and NotToBeChanged names skip the update but still get a response
            // echoing Wert as it was sent.
            if (paramter != null && !NotToBeChanged.Contains(Parameter))
            {
                // A null value resets the parameter to its default, and the default is what gets
                // echoed.
                if (Wert == null)
                {
                    paramter.Parameterwert = paramter.ParameterDefault;
                    Wert = paramter.ParameterDefault;
                }
                else if (Wert == "Aktiv" || Wert == "Inaktiv")
                {
                    string setWert = Wert == "Aktiv" ? "true" : "false";
                    paramter.Parameterwert = setWert;
                }
                else
                {
                    // Clamping applies only when both the default and the new value parse as
                    // integers; any other value is stored exactly as given.
                    if (int.TryParse(paramter.ParameterDefault, out int defaultValue) && int.TryParse(Wert, out int intWert))
                    {
                        // Same range parsing as in ShowParameter: first parentheses in the
                        // description, split on hyphens into exactly two parts.
                        int startIndex = paramter.Parameterbeschreibung.IndexOf("(");
                        int endIndex = paramter.Parameterbeschreibung.IndexOf(")");
                        if (startIndex != -1 && endIndex != -1)
                        {
                            string rangeText = paramter.Parameterbeschreibung.Substring(startIndex + 1, endIndex - startIndex - 1);
                            string[] parts = rangeText.Split("-");
                            if (parts.Count() == 2)
                            {
                                // Values outside the range are clamped: with "1-60", 0 becomes 1,
                                // 75 becomes 60, and 30 stays 30.
                                int minValue = int.Parse(parts[0]);
                                int maxValue = int.Parse(parts[1]);
                                if (minValue > intWert)
                                {
                                    intWert = minValue;
                                }
                                else if (maxValue < intWert)
                                {
                                    intWert = maxValue;
                                }
                                // Writing the parsed number back also normalises it, so with range
                                // "1-60" an input "007" is stored and echoed as "7".
                                Wert = intWert.ToString();
                            }
                        }
                    }
                    paramter.Parameterwert = Wert;
                }
                // Update marks the whole entity as modified before SaveChangesAsync writes it.
                _context.Parameter.Update(paramter);
                await _context.SaveChangesAsync();
            }
            return Json(new { parameterwert = Wert });
        }

        /// <summary>
        /// Counts current usage for a licence package category; Lizenzverwaltung shows it as
        /// AktuelleAnzahl for each package.
        /// </summary>
        private async Task<int> AktuelleAnzahl(string Kategorie)
        {
            int result = 0;
            // Contains rather than equality, so both "Kartenterminal" and "Freies Kartenterminal"
            // count all card terminals.
            if (Kategorie.Contains("Kartenterminal"))
            {
                result = await _context.Kartenterminal.CountAsync();
            }
            else if (Kategorie == "Mandant")
            {
                // Mandant rows with ParentMandantId 0 are top level; any other parent id marks a
                // sub-Mandant.
                result = await _context.Mandant.Where(m => m.ParentMandantId == 0).CountAsync();
            }
            else if (Kategorie == "Submandant")
            {
                result = await _context.Mandant.Where(m => m.ParentMandantId != 0).CountAsync();
            }
            else if (Kategorie == "Administrator")
            {
                // Users whose role name contains "Admin" count as administrators; the Benutzer
                // branch counts all the others.
                result = await _context.Benutzer.Include(r => r.Rolle)
                    .Where(r => r.Rolle!.Rollenname.Contains("Admin")).CountAsync();
            }
            else if (Kategorie == "Benutzer")
            {
                result = await _context.Benutzer.Include(r => r.Rolle)
                    .Where(r => !r.Rolle!.Rollenname.Contains("Admin")).CountAsync();
            }
            else if (Kategorie == "Konnektor")
            {
                result = await _context.Konnektor.CountAsync();
            }
            else if (Kategorie == "Monitoring")
            {
                // Monitoring is always reported as one.
                result = 1;
            }
            // Any category not handled above yields 0.
            return result;
        }

        /// <summary>
        /// Shows the stored licence either as packages for this installation, when Lizenztyp is
        /// null or "Pakete", or as the licensed card-terminal list, optionally filtered. ViewData
        /// flags tell the view whether free or bound card-terminal licences exist and their
        /// maximum.
        /// </summary>
        public async Task<IActionResult> Lizenzverwaltung(string? Lizenztyp, string? filter)
        {
            LizenzServer.Models.JWTLizenzView lizenzView = new JWTLizenzView();
            (LizenzDatei? lizenzDatei, lizenzView.Lizenzname, string? Error) = await StoredLicence.GetStoredLicence(_context);
            // Default used when no licence is stored or reading it returned an error.
            ViewData["FreieLizenz"] = false;
            if (lizenzDatei != null && Error == null)
            {
                // Exceptions during validation are swallowed; the view then gets whatever was
                // filled in up to that point together with the default flags.
                try
                {
                    ViewData["FreieLizenz"] = false;
                    ViewData["KartenterminalLizenz"] = false;
                    ViewData["KartenterminalAnzahl"] = 0;

                    if (Lizenztyp == null || Lizenztyp == "Pakete")
                    {
                        (var jWTInstallationen, var lizenzDatum) = JWTLizenz.ConfirmJWTLizenz(_configuration, lizenzDatei.PackageToken);
                        lizenzView.Gueltigkeit = lizenzDatum;
                        if (jWTInstallationen != null)
                        {
                            // The installation name comes from the environment variable when it is
                            // set and non-empty, else from configuration; if both are missing no
                            // installation is shown.
                            var ih = Environment.GetEnvironmentVariable("Installation");
                            var ic = _configuration["Installation"];
                            var installation = !string.IsNullOrEmpty(ih) ? ih : ic;
                            if (installation != null)
                            {
                                // Only installations whose name matches exactly are added; should
                                // several match, each gets an entry and its packages go to the
                                // entry appended just before them.
                                foreach (var installationen in jWTInstallationen.OrderBy(i => i.Installationsname))
                                {
                                    if (installationen.Installationsname == installation)
                                    {
                                        lizenzView.JWTInstallationen.Add(new JWTInstallationView
                                        {
                                            InstallationsDatum = installationen.InstallationsDatum,
                                            Installationsname = installationen.Installationsname,
                                            InstallationsOrt = installationen.InstallationsOrt
                                        });
                                        foreach (var paket in installationen.Pakete.OrderBy(p => p.Paketname))
                                        {
                                            // Packages are added to the last entry appended;
                                            // AktuelleAnzahl runs one database count per package.
                                            lizenzView.JWTInstallationen[lizenzView.JWTInstallationen.Count - 1].Pakete.Add(new JWTPaketView { 
                                                Paketname = paket.Paketname, PaketTypname = paket.PaketTypname, AktuelleAnzahl = await AktuelleAnzahl(paket.PaketKategorie),
                                                MinAnzahl = paket.MinAnzahl, MaxAnzahl = paket.MaxAnzahl
                                            });
                                            // A package with positive min and max sets the flags,
                                            // and a later one overwrites KartenterminalAnzahl: a
                                            // free package with max 20 followed by a card-terminal
                                            // package with max 5 leaves 5.
                                            if (paket.MinAnzahl > 0 && paket.MaxAnzahl > 0
                                                && paket.PaketKategorie == "Freies Kartenterminal")
                                            {
                                                ViewData["FreieLizenz"] = true;
                                                ViewData["KartenterminalAnzahl"] = paket.MaxAnzahl;
                                            }
                                            else if (paket.MinAnzahl > 0 && paket.MaxAnzahl > 0
                                                && paket.PaketKategorie == "Kartenterminal")
                                            {
                                                ViewData["KartenterminalLizenz"] = true;
                                                ViewData["KartenterminalAnzahl"] = paket.MaxAnzahl;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        (lizenzView.JWTKTPakete, lizenzView.Gueltigkeit) = JWTLizenz.ConfirmJWTKTLizenz(_configuration, lizenzDatei.CardterminalToken);
                        // The filter matches a case-sensitive substring of the serial number or
                        // the MAC address.
                        if (filter != null)
                        {
                            lizenzView.JWTKTPakete = lizenzView.JWTKTPakete
                                .Where(kt => kt.Seriennummer.Contains(filter) || kt.MACAdresse.Contains(filter)).ToList();
                        }
                        lizenzView.JWTKTPakete = lizenzView.JWTKTPakete.OrderBy(kt => kt.Seriennummer).ToList();

                        // These limits come from PackageLicenseParameter, not from the token; the
                        // count shown prefers the card-terminal maximum and falls back to the free
                        // one, so kmax 0 and max 15 gives 15.
                        var (min, max) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Freies Kartenterminal");
                        var (kmin, kmax) = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Kartenterminal");
                        ViewData["FreieLizenz"] = min > 0 && max > 0;
                        ViewData["KartenterminalLizenz"] = kmin > 0 && kmax > 0;
                        ViewData["KartenterminalAnzahl"] = kmax > 0 ? kmax : max;
                    }
                }
                catch (Exception) { }
            }
            ViewBag.Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            ViewBag.Administration = true;
            ViewBag.Lizenzverwaltung = true;
            // Defaults to "Pakete" so the view selects the package tab when no type was requested.
            ViewBag.Switch = Lizenztyp != null ? Lizenztyp : "Pakete";
            ViewBag.Filter = filter;
            return View(lizenzView);
        }

        /// <summary>
        /// Returns table rows for at most ten unlicensed boarding terminals ordered by MAC address;
        /// content stays null when there are none.
        /// </summary>
        public async Task<JsonResult> ShowNotLicencedKTsAsTable()
        {
            string errormessage = null;
            string content = null;
            try
            {
                int anzahl = 10;
                var boardingKTList = await _context.Boarding.Where(kt => !kt.licensed).OrderBy(kt => kt.MacAdresse).Take(anzahl).ToListAsync();
                if (boardingKTList.Count > 0)
                {
                    foreach (Boarding kt in boardingKTList)
                    {
                        content += "<tr>";
                        content += "<td>" + kt.SICCTName + "</td>";
                        content += "<td>" + kt.MacAdresse + "</td>";
                        // Each checkbox carries the MAC address in data-id for the client to
                        // collect the chosen terminals.
                        content += "<td class=\"notmarkable\"> <input type=\"checkbox\" class=\"nicht_lizenziert\" checked=\"false\" data-id=\"" + kt.MacAdresse + "\" /></td>";
                        content += "</tr>";
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures come back as the exception message rather than failing the request.
                errormessage = ex.Message;
            }
            return Json(new { content = content, errormessage = errormessage });
        }

        /// <summary>
        /// Returns a select whose options are the MAC addresses of all unlicensed boarding
        /// terminals in sorted order; content stays null when there are none.
        /// </summary>
        public async Task<JsonResult> ShowNotLicencedKTs()
        {
            string errormessage = null;
            string content = null;
            try
            {
                // Projecting to the MAC address in the query loads only the addresses, sorted by
                // the database.
                var boardingKTList = await _context.Boarding.Where(kt => !kt.licensed).Select(kt => kt.MacAdresse).OrderBy(kt => kt).ToListAsync();
                if (boardingKTList.Count > 0)
                {
                    content = "<select class=\"form-select newmac\">";
                    foreach (string kt in boardingKTList)
                    {
                        content += $"<option value=\"{kt}\">{kt}</option>";
                    }
                    content += "</select>";
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return Json(new { content = content, errormessage = errormessage });
        }

        /// <summary>
        /// Requests licences through the licence API for one MAC address or a list of them,
        /// optionally raises the number of free card terminals, and then downloads and stores the
        /// new licence file when no step failed.
        /// </summary>
        public async Task<JsonResult> GetLicence(string Benutzer, string Passwort, List<string>? macAddresses, string? macAddress, int? licextention)
        {
            string? content = null;
            string? errormessage = null;
            List<string> errors = new List<string>();
            // Missing credentials stop before any API call is made.
            if (Benutzer == null)
            {
                errormessage = "Bitte geben Sie eine Benutzerkennung an.";
            }
            else if (Passwort == null)
            {
                errormessage = "Bitte geben Sie ein Passwort an.";
            }
            else
            {
                LizenzApi lzapi = new LizenzApi(_clientFactory, _configuration);
                // getAuthTokenAsync returns an error text or null; every later request in this
                // method goes through this same authenticated instance.
                errormessage = await lzapi.getAuthTokenAsync(Benutzer, Passwort);
                if (errormessage == null)
                {
                    // A single macAddress takes precedence, and macAddresses is then ignored.
                    if (macAddress != null)
                    {
                        (TmsApi.Models.MacAddressesResponse? reg, string? error) = await lzapi.LicenceKtAsync(macAddress);
                        if (reg != null && error == null)
                        {
                            content = reg.Message;
                        }
                        else if (error != null)
                        {
                            errors.Add(error);
                        }
                    }
                    else
                    {
                        if (macAddresses != null && macAddresses.Count > 0)
                        {
                            foreach (var macaddr in macAddresses)
                            {
                                (TmsApi.Models.MacAddressesResponse? reg, string? error) = await lzapi.LicenceKtAsync(macaddr);
                                // Responses carrying error code 411 are skipped, so such addresses
                                // add neither content nor an error.
                                if (reg != null && reg.Error?.Errorcode != 411)
                                {
                                    if (reg != null && error == null)
                                    {
                                        content += macaddr + " => " + reg.Message + "<br/>";
                                    }
                                    else if (error != null)
                                    {
                                        errors.Add(macaddr + " => " + error);
                                        // The first failing address ends the loop: later addresses
                                        // are not requested, and earlier successes stay in
                                        // content.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // licextention is the requested total of free card terminals and is sent only
                    // when it exceeds the current maximum: with max 10, 15 is requested, while 10
                    // adds an error instead.
                    if (licextention != null)
                    {
                        var (min, max) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration!, _context, "Freies Kartenterminal");
                        if (licextention > max)
                        {
                            string? error = null;
                            (TmsApi.Models.KTLicenceMaxAccountResponse? reg, error) = await lzapi.KTLicenceExtendAsync(licextention.Value);
                            if (reg != null && error == null)
                            {
                                content += reg.Message;
                            }
                            else if (error != null)
                            {
                                errors.Add(error);
                            }
                        }
                        else
                        {
                            errors.Add("<br/>Die beantragte Anzahl an freien Kartenterminal entspricht schon der Anzahl an freien Kartenterminals der aktuellen Lizenz.");
                        }
                    }
                    // The licence file is fetched only when no step above failed; otherwise the
                    // collected errors are returned and nothing is stored.
                    if (errors.Count == 0)
                    {
                        (var licenceFile, var error) = await lzapi.getLicenceFileAsync();
                        if (licenceFile != null && error == null)
                        {
                            // StoreLicence returns an error text or null; on success a
                            // confirmation naming the licence is appended to content.
                            errormessage = await StoredLicence.StoreLicence(_context, licenceFile.LicenceFile, licenceFile.LicenceName);
                            if (errormessage == null)
                            {
                                content += "<br/>Lizenz \"" + licenceFile.LicenceName + "\" wurde abgefragt und erfolgreich gespeichert.";
                            }
                        }
                        else
                        {
                            errors.Add(error);
                        }
                        licenceFile = null;
                    }
                }
                lzapi = null;
            }
            // Collected errors replace any errormessage, joined with <br> for display.
            if (errors.Count > 0)
            {
                errormessage = String.Join("<br>", errors);
            }
            return Json(new { message = content, errormessage = errormessage });
        }

        /// <summary>
        /// Accepts an uploaded licence only with an octet-stream content type and a .lic extension,
        /// deserializes it as JSON, checks both tokens and stores it under the file name without
        /// extension.
        /// </summary>
        public async Task<IActionResult> ImportLicence(IFormFile file)
        {
            string? error = null;
            string? message = null;
            if (file.ContentType.Contains("octet-stream") && Path.GetExtension(file.FileName).ToLower() == ".lic")
            {
                try
                {
                    // The whole upload is buffered in memory, sized from file.Length, and decoded
                    // as UTF-8 JSON.
                    using (var mStream = new MemoryStream((int)file.Length))
                    {
                        await file.CopyToAsync(mStream);
                        mStream.Position = 0;
                        string jsonLicenceFile = System.Text.Encoding.UTF8.GetString(mStream.ToArray());
                        // Malformed JSON throws here and is reported by the catch below together
                        // with the exception message.
                        LizenzDatei lizenzdatei = JsonSerializer.Deserialize<LizenzDatei>(jsonLicenceFile)!;
                        (var jWTInstallationen, var gueltigkeit) = JWTLizenz.ConfirmJWTLizenz(_configuration!, lizenzdatei.PackageToken);
                        (var jWTKTPaket, gueltigkeit) = JWTLizenz.ConfirmJWTKTLizenz(_configuration!, lizenzdatei.CardterminalToken);
                        // gueltigkeit was reassigned by the card-terminal token check, so that
                        // token's result alone decides whether the file is stored; the package
                        // token's date is discarded.
                        if (gueltigkeit != null)
                        {
                            error = await StoredLicence.StoreLicence(_context, lizenzdatei, Path.GetFileNameWithoutExtension(file.FileName));
                            if (error == null)
                            {
                                // The expiry is shown as day, month and four-digit year separated
                                // by dots.
                                message = "Die Lizenzdatei " + file.FileName + " wurde erfolgreich eingestellt und ist gültig bis " + gueltigkeit.Value.ToString("dd.MM.yyyy");
                            }
                        }
                        else
                        {
                            error = "Die Lizenzdatei \"" + file.FileName + "\" kann nicht gelesen werden.";
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = "Die Lizenzdatei \"" + file.FileName + "\" kann nicht gelesen werden: " + ex.Message;
                }
            }
            else
            {
                // A wrong content type or extension rejects the file without reading it.
                error = "Die Lizenzdatei \"" + file.FileName + "\" hat nicht das richtige Format.";
            }

            return new JsonResult(new { errormessage = error, message = message });
        }

        /// <summary>
        /// Moves a card-terminal licence from a defective terminal's MAC address to a new one
        /// through the licence API, then fetches and stores the refreshed licence file.
        /// </summary>
        public async Task<JsonResult> KTLicenceSwap(string Benutzer, string Passwort, string OldMac, string NewMac)
        {
            string? message = null;
            string? errormessage = null;
            // Inputs are checked in order user, password, old MAC, new MAC, and only the first
            // missing one is reported.
            if (Benutzer == null)
            {
                errormessage = "Bitte geben Sie eine Benutzerkennung an.";
            }
            else if (Passwort == null)
            {
                errormessage = "Bitte geben Sie ein Passwort an.";
            }
            else if (OldMac == null)
            {
                errormessage = "Bitte geben Sie die MAC-Adresse des defekten Kartenterminals an.";
            }
            else if (NewMac == null)
            {
                errormessage = "Bitte geben Sie die MAC-Adresse des neuen Kartenterminals an.";
            }
            else
            {
                LizenzApi lzapi = new LizenzApi(_clientFactory, _configuration);
                errormessage = await lzapi.getAuthTokenAsync(Benutzer, Passwort);
                if (errormessage == null)
                {
                    (TmsApi.Models.MacAddressesResponse? reg, errormessage) = await lzapi.KTLicenceSwapAsync(OldMac, NewMac);
                    if (reg != null && errormessage == null)
                    {
                        message = reg.Message;
                        (TmsApi.Models.GetLicenceFileResponse? licenceFile, errormessage) = await lzapi.getLicenceFileAsync();
                        if (licenceFile != null && errormessage == null)
                        {
                            errormessage = await StoredLicence.StoreLicence(_context, licenceFile.LicenceFile, licenceFile.LicenceName);
                            if (errormessage == null)
                            {
                                message += "<br/>Lizenz \"" + licenceFile.LicenceName + "\" wurde abgefragt und erfolgreich gespeichert.";
                            }
                        }
                    }
                }
            }
            return Json(new { message = message, errormessage = errormessage });
        }

        /// <summary>Einstellungsseite der zyklischen Datensicherung.</summary>
        public async Task<IActionResult> Backup()
        {
             // Without Backup.Read the user is redirected to the home page instead of getting an
             // error.
             List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Backup.Read")) {
                return RedirectToAction(nameof(HomeController.Index), "Home");
            }

            // The settings are read once and used for the form, for the preselected features and
            // for the store whose file list becomes the model.
            TerminalManagementsystem.Data.BackupScheduleSettings einstellungen = await TerminalManagementsystem.Data.BackupParameters.ReadAsync(_context);
            ViewBag.Berechtigung = berechtigungen;
            ViewBag.Administration = true;
            ViewBag.Backup = true;
            ViewBag.Einstellungen = einstellungen;
            ViewBag.Gruppen = TerminalManagementsystem.Data.BackupFeatures.Groups;
            // KeysOf maps the stored table list back to the feature keys to preselect in the form.
            ViewBag.Ausgewaehlt = TerminalManagementsystem.Data.BackupFeatures.KeysOf(einstellungen.Tables);
            // The model is the list of backup files the store finds in the configured directory.
            return View(TerminalManagementsystem.Data.BackupParameters.Store(einstellungen).List());
        }

        /// <summary>Speichert Intervall, Aufbewahrung und Funktionsbereiche.</summary>
        [HttpPost]
        public async Task<JsonResult> SaveBackupSettings(bool Active, int IntervalInHours, int Keep, string Features)
        {
            // The grant is checked first, but keys are parsed either way; later checks run only
            // while errormessage is still null, so the first failure is the one reported.
            string errormessage = await MissingBackupGrant("Change");
            string message = null;
            // Features is a semicolon list; empty entries and surrounding spaces are dropped and
            // duplicates removed case-insensitively, so "a; A;;b" gives a and b.
            List<string> keys = (Features ?? string.Empty)
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // Validate returns an error text or null for the interval and retention values.
            if (errormessage == null) errormessage = TerminalManagementsystem.Data.BackupParameters.Validate(IntervalInHours, Keep);
            if (errormessage == null)
            {
                List<string> known = TerminalManagementsystem.Data.BackupFeatures.All.Select(feature => feature.Key).ToList();
                // Any key not among the known features is named in the error, and nothing is
                // saved.
                List<string> fehlend = keys.Where(key => !known.Contains(key, StringComparer.OrdinalIgnoreCase)).ToList();
                if (fehlend.Count > 0) errormessage = "Die Auswahl enthält unbekannte Bereiche: " + string.Join(", ", fehlend) + ".";
            }
            if (errormessage == null)
            {
                try
                {
                    // TablesOf turns the chosen feature keys into table names, and these table
                    // names are what gets stored.
                    await TerminalManagementsystem.Data.BackupParameters.WriteAsync(_context, Active, IntervalInHours, Keep,
                        TerminalManagementsystem.Data.BackupFeatures.TablesOf(keys));
                    message = "Die Backup-Einstellungen wurden gespeichert.";
                    // The structured log records who saved the settings and the new values.
                    Serilog.Log.Information("Backup => {Benutzer} hat die Backup-Einstellungen gespeichert: zyklisch {Zyklisch}, alle {Intervall} Stunden, {Anzahl} Backups aufbewahren",
                        User?.Identity?.Name, Active, IntervalInHours, Keep);
                }
                catch (Exception ex)
                {
                    errormessage = "Die Backup-Einstellungen konnten nicht gespeichert werden: " + ex.Message;
                    // The user sees the top-level exception message, while the log records the
                    // innermost one.
                    Serilog.Log.Error("Backup => Die Backup-Einstellungen konnten nicht gespeichert werden: {Fehler}", ex.GetBaseException().Message);
                }
            }
            return Json(new { message = message, errormessage = errormessage });
        }

        /// <summary>Erstellt sofort ein Backup im im Einstellungsdialog gewaehlten Verzeichnis.</summary>
        [HttpPost]
        public async Task<JsonResult> CreateBackup()
        {
            // Creating needs Backup.Create; everything else happens only when the grant is
            // present.
            string errormessage = await MissingBackupGrant("Create");
            string message = null;
            if (errormessage == null)
            {
                try
                {
                    var options = TerminalManagementsystem.Data.BackupParameters.Options();
                    TerminalManagementsystem.Data.BackupScheduleSettings einstellungen = await TerminalManagementsystem.Data.BackupParameters.ReadAsync(_context);
                    // The configured directory is validated before anything is written; a failure
                    // returns at once with only the validation text.
                    string validation = TerminalManagementsystem.Data.BackupParameters.ValidateDirectory(einstellungen.Directory);
                    if (validation != null) return Json(new { message = (string)null, errormessage = validation });
                    // Select decides from the settings what the context will export, and the
                    // exporter writes that into the stream the store supplies.
                    var auswahl = TerminalManagementsystem.Data.BackupParameters.Select(_context, einstellungen);
                    var exporter = new BRIRENEX.Backup.Json.JsonBackupExporter(options);
                    // The store owns the target file: it hands a stream and a cancellation token
                    // to the export callback and returns the file whose name and length are
                    // reported.
                    BRIRENEX.Backup.Storage.BackupFile datei = await TerminalManagementsystem.Data.BackupParameters.Store(einstellungen)
                        .WriteAsync((stream, token) => exporter.ExportAsync(_context, auswahl, stream, token));
                    message = $"Das Backup \"{datei.Name}\" wurde im Verzeichnis \"{einstellungen.Directory}\" erstellt.";
                    Serilog.Log.Information("Backup => {Benutzer} hat das Backup {Name} mit {Laenge} Bytes im Verzeichnis {Verzeichnis} erstellt",
                        User?.Identity?.Name, datei.Name, datei.Length, einstellungen.Directory);
                }
                catch (Exception ex)
                {
                    errormessage = "Das Backup konnte nicht erstellt werden: " + ex.Message;
                    Serilog.Log.Error("Backup => Das Backup konnte nicht erstellt werden: {Fehler}", ex.GetBaseException().Message);
                }
            }
            return Json(new { message = message, errormessage = errormessage });
        }

        /// <summary>Loescht ein Backup aus dem Backup-Verzeichnis. Die Datei muss dort liegen.</summary>
        [HttpPost]
        public async Task<JsonResult> DeleteBackup(string Name)
        {
            // Deleting needs Backup.Delete.
            string errormessage = await MissingBackupGrant("Delete");
            string message = null;
            if (errormessage == null)
            {
                TerminalManagementsystem.Data.BackupScheduleSettings einstellungen = await TerminalManagementsystem.Data.BackupParameters.ReadAsync(_context);
                // Name must exactly match a file the store lists for the configured directory; a
                // path or unknown name matches nothing, so only listed files can be deleted.
                BRIRENEX.Backup.Storage.BackupFile datei = TerminalManagementsystem.Data.BackupParameters.Store(einstellungen)
                    .List().FirstOrDefault(f => f.Name == Name);
                if (datei == null)
                {
                    errormessage = $"Das Backup \"{Name}\" wurde im Verzeichnis \"{einstellungen.Directory}\" nicht gefunden.";
                }
                else
                {
                    try
                    {
                        // Deletes by the path the store reported, not by the name sent in the
                        // request.
                        System.IO.File.Delete(datei.Path);
                        message = $"Das Backup \"{datei.Name}\" wurde gelöscht.";
                        Serilog.Log.Information("Backup => {Benutzer} hat das Backup {Name} gelöscht", User?.Identity?.Name, datei.Name);
                    }
                    catch (Exception ex)
                    {
                        errormessage = $"Das Backup \"{datei.Name}\" konnte nicht gelöscht werden: " + ex.Message;
                        Serilog.Log.Error("Backup => Das Backup {Name} konnte nicht gelöscht werden: {Fehler}",
                            datei.Name, ex.GetBaseException().Message);
                    }
                }
            }
            return Json(new { message = message, errormessage = errormessage });
        }

        /// <summary>Laedt ein Backup aus dem Backup-Verzeichnis auf den PC.</summary>
        public async Task<IActionResult> DownloadBackup(string Name)
        {
            // A missing Backup.Read redirects to the home page, as on the Backup page.
            string missing = await MissingBackupGrant("Read");
            if (missing != null) return RedirectToAction(nameof(HomeController.Index), "Home");
            TerminalManagementsystem.Data.BackupScheduleSettings einstellungen = await TerminalManagementsystem.Data.BackupParameters.ReadAsync(_context);
            BRIRENEX.Backup.Storage.BackupFile datei = TerminalManagementsystem.Data.BackupParameters.Store(einstellungen)
                .List().FirstOrDefault(f => f.Name == Name);
            // A name the store does not list gives 404.
            if (datei == null) return NotFound();
            // Sent as application/zip with the backup's name as the download name.
            return PhysicalFile(datei.Path, "application/zip", datei.Name);
        }

        /// <summary>Liest Kopf und Bilanz des Backups — aus der hochgeladenen Datei oder aus dem Backup-Verzeichnis —
        /// und sagt, welche Bereiche zu diesem Stand passen, ohne etwas einzuspielen.</summary>
        [HttpPost]
        public async Task<JsonResult> InspectBackup(IFormFile file, string Name)
        {
            // Inspecting needs Backup.Change, the same grant as importing.
            string missing = await MissingBackupGrant("Change");
            if (missing != null)
                return Json(new { errormessage = missing });

            try
            {
                // ReadBackupAsync opens, reads and closes the source and checks groups and
                // version; nothing is imported here.
                var (bezeichnung, manifest, gruppen) = await ReadBackupAsync(file, Name);
                // Offer limits the feature groups to what the manifest's tables can supply.
                var ausgewaehlt = TerminalManagementsystem.Data.BackupFeatures.Offer(gruppen, manifest.Tables.Select(table => table.Name));
                // Row counts per table name, looked up case-insensitively.
                var zeilen = manifest.Tables.ToDictionary(table => table.Name, table => table.Rows, StringComparer.OrdinalIgnoreCase);
                TerminalManagementsystem.Data.BackupScheduleSettings einstellungen = await TerminalManagementsystem.Data.BackupParameters.ReadAsync(_context);
                // Each feature's rows add up the counts of its tables, with tables missing from
                // the manifest counting 0, so tables with 120 and 30 rows give 150.
                // carriesParameters marks the case in which ImportBackup requires a valid
                // Directory.
                return Json(new
                {
                    name = bezeichnung,
                    createdAt = manifest.CreatedAt.ToLocalTime().ToString("dd.MM.yyyy HH:mm"),
                    carriesParameters = manifest.Tables.Any(table => string.Equals(table.Name, "Parameter", StringComparison.OrdinalIgnoreCase)),
                    directory = einstellungen.Directory,
                    groups = ausgewaehlt.Select(gruppe => new
                    {
                        titel = gruppe.Titel,
                        features = gruppe.Features.Select(feature => new
                        {
                            key = feature.Key,
                            titel = feature.Titel,
                            tables = feature.Tables,
                            rows = feature.Tables.Sum(table => zeilen.TryGetValue(table, out long anzahl) ? anzahl : 0L),
                        }),
                    }),
                    errormessage = (string)null,
                });
            }
            catch (TerminalManagementsystem.Data.BackupFileException ex)
            {
                // BackupFileException texts are shown as they are; other exceptions get a generic
                // prefix.
                return Json(new { errormessage = ex.Message });
            }
            catch (Exception ex)
            {
                return Json(new { errormessage = "Das Backup konnte nicht gelesen werden: " + ex.Message });
            }
        }

        /// <summary>Importiert gewaehlte Bereiche. Mit hochgeladener Datei ohne Speichern; ohne Datei das Backup
        /// aus dem Backup-Verzeichnis per Name.</summary>
        [HttpPost]
        public async Task<JsonResult> ImportBackup(IFormFile file, string Name, string Features, string Directory)
        {
            // Importing needs Backup.Change.
            string errormessage = await MissingBackupGrant("Change");
            string message = null;
            // Name for messages until the backup is read: the upload's name, else the stored name,
            // else empty.
            string bezeichnung = file?.FileName ?? Name ?? string.Empty;
            if (errormessage == null)
            {
                try
                {
                        // The backup is read and checked first, then opened a second time below
                        // for the import, because reading the manifest disposes its stream.
                        var (name, manifest, gruppen) = await ReadBackupAsync(file, Name);
                        bezeichnung = name;
                        IReadOnlyList<string> tabellen = null;
                        // Without Features every table in the backup is imported and tabellen
                        // stays null; with Features the keys are limited to the offered groups and
                        // turned into tables, and an empty result aborts.
                        if (Features != null)
                        {
                            tabellen = TerminalManagementsystem.Data.BackupFeatures.TablesOf(
                                TerminalManagementsystem.Data.BackupFeatures.Offer(gruppen, manifest.Tables.Select(table => table.Name)),
                                Features.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
                            if (tabellen.Count == 0) throw new InvalidOperationException("Es wurde kein Bereich zum Einspielen ausgewählt.");
                        }
                        // Parameters come along when Parameter is in the chosen tables or, when
                        // everything is imported, in the manifest.
                        bool parameterKommenMit = tabellen is null
                            ? manifest.Tables.Any(table => string.Equals(table.Name, "Parameter", StringComparison.OrdinalIgnoreCase))
                            : tabellen.Contains("Parameter", StringComparer.OrdinalIgnoreCase);
                        if (parameterKommenMit)
                        {
                            // When parameters come along, the client's Directory is validated
                            // before the import and written after it, so the imported parameters
                            // end up with that directory.
                            string validation = TerminalManagementsystem.Data.BackupParameters.ValidateDirectory(Directory);
                            if (validation != null) return Json(new { message = (string)null, errormessage = validation });
                        }
                        var (quelle, stream) = await OpenBackupAsync(file, Name);
                        bezeichnung = quelle;
                        // A separate reference lets the finally block dispose the stream whether
                        // the import succeeds or throws.
                        Stream pruefStream = stream;
                        BRIRENEX.Backup.Model.ImportReport bericht;
                        try
                        {
                            var importer = new BRIRENEX.Backup.Json.JsonBackupImporter(TerminalManagementsystem.Data.BackupParameters.Options());
                            // The request's abort token cancels the import if the client
                            // disconnects.
                            bericht = await importer.ImportAsync(_context, stream, tabellen, HttpContext.RequestAborted);
                        }
                        finally
                        {
                            if (pruefStream != null)
                            {
                                await pruefStream.DisposeAsync();
                            }
                        }
                        // Written only after a successful import; when the import throws, this
                        // step does not run.
                        if (parameterKommenMit) await TerminalManagementsystem.Data.BackupParameters.WriteDirectoryAsync(_context, Directory);
                        // Totals for the message: tables with 40 and 2 rows give 42 records in 2
                        // tables.
                        long zeilen = bericht.Rows.Values.Sum();
                        message = $"Das Backup \"{bezeichnung}\" vom {bericht.CreatedAt.ToLocalTime():dd.MM.yyyy HH:mm} wurde eingespielt: {zeilen} Datensätze in {bericht.Rows.Count} Tabellen.";
                        Serilog.Log.Information("Backup => {Benutzer} hat das Backup {Name} vom {Zeitpunkt:dd.MM.yyyy HH:mm} eingespielt: {Datensaetze} Datensätze in {Tabellen} Tabellen",
                            User?.Identity?.Name, bezeichnung, bericht.CreatedAt.ToLocalTime(), zeilen, bericht.Rows.Count);
                }
                catch (TerminalManagementsystem.Data.BackupFileException ex)
                {
                    errormessage = ex.Message;
                    // Rejected files are logged as warnings, other failures as errors.
                    Serilog.Log.Warning("Backup => Das Backup {Name} wurde abgelehnt: {Fehler}", bezeichnung, ex.Message);
                }
                catch (Exception ex)
                {
                    errormessage = "Das Backup \"" + bezeichnung + "\" konnte nicht eingespielt werden: " + ex.Message;
                    Serilog.Log.Error("Backup => Das Backup {Name} konnte nicht eingespielt werden: {Fehler}",
                        bezeichnung, ex.GetBaseException().Message);
                }
            }
            return Json(new { message = message, errormessage = errormessage });
        }

        /// <summary>Oeffnet das einzuspielende Backup und liest Kopf und Manifest. Eine unlesbare Datei wird als
        /// ungueltig abgewiesen.</summary>
        private async Task<(string, BRIRENEX.Backup.Model.BackupManifest, IReadOnlyList<TerminalManagementsystem.Data.BackupFeatureGroup>)> ReadBackupAsync(IFormFile file, string name)
        {
            // OpenBackupAsync supplies the display name and a stream positioned at the start of
            // the JSON.
            var (bezeichnung, stream) = await OpenBackupAsync(file, name);
            Stream oeffnung = stream;
            BRIRENEX.Backup.Model.BackupManifest manifest;
            try
            {
                // Only the manifest is read; the finally block disposes the stream either way.
                manifest = await BRIRENEX.Backup.Json.JsonBackupImporter.ReadManifestAsync(stream, HttpContext.RequestAborted);
            }
            catch (Exception ex) when (ex is System.Text.Json.JsonException or KeyNotFoundException)
            {
                // JSON and missing-key errors mean a malformed backup and become an invalid-file
                // error; other exceptions pass through.
                throw TerminalManagementsystem.Data.BackupFileException.Invalid(bezeichnung);
            }
            finally
            {
                if (oeffnung != null) await oeffnung.DisposeAsync();
            }
            // Feature groups and version come from the manifest metadata; no groups at all means
            // the file is rejected as invalid.
            var gruppen = TerminalManagementsystem.Data.BackupFeatures.GroupsOf(manifest.Metadata);
            string version = TerminalManagementsystem.Data.BackupFeatures.VersionOf(manifest.Metadata);
            string minimum = await TerminalManagementsystem.Data.BackupParameters.MinimumVersionAsync(_context);
            if (gruppen.Count == 0) throw TerminalManagementsystem.Data.BackupFileException.Invalid(bezeichnung);
            // Check compares the backup's version with the minimum from the parameters: Unknown is
            // rejected as invalid, TooOld reports both versions, and any other verdict passes.
            switch (TerminalManagementsystem.Data.BackupParameters.Check(version, minimum))
            {
                case TerminalManagementsystem.Data.BackupVersionVerdict.Unknown:
                    throw TerminalManagementsystem.Data.BackupFileException.Invalid(bezeichnung);
                case TerminalManagementsystem.Data.BackupVersionVerdict.TooOld:
                    throw TerminalManagementsystem.Data.BackupFileException.TooOld(version, minimum);
            }
            return (bezeichnung, manifest, gruppen);
        }

        /// <summary>Oeffnet das einzuspielende Backup. Eine hochgeladene Datei wird als ZIP oder — bei Endung .json —
        /// als unveraenderte JSON-Datei gelesen; eine Datei aus dem Backup-Verzeichnis wird per Name geoeffnet.</summary>
        private async Task<(string name, Stream stream)> OpenBackupAsync(IFormFile file, string name)
        {
            // An upload with content wins; an empty or missing upload falls back to the stored
            // backup given by name.
            if (file is { Length: > 0 })
            {
                // await using disposes the upload stream when the method returns, so its data is
                // first copied or unpacked into a new stream.
                await using Stream geladen = file.OpenReadStream();
                if (Path.GetExtension(file.FileName).Equals(PlainExtension, StringComparison.OrdinalIgnoreCase))
                {
                    // Als JSON gespeichert wurde, wird unveraendert gelesen; sonst das ZIP entpacken.
                    var plain = new MemoryStream();
                    // The copy is rewound so that readers start at the beginning; the caller owns
                    // and disposes it.
                    await geladen.CopyToAsync(plain, HttpContext.RequestAborted);
                    plain.Position = 0;
                    return (file.FileName, plain);
                }
                // Every other upload is unpacked as an archive, and an InvalidOperationException
                // from unpacking marks it as an invalid backup file.
                try { return (file.FileName, await BRIRENEX.Backup.Storage.BackupArchive.UnpackAsync(geladen, HttpContext.RequestAborted)); }
                catch (InvalidOperationException) { throw TerminalManagementsystem.Data.BackupFileException.Invalid(file.FileName); }
            }
            // Neither an upload nor a name: the callers' generic catch shows this message.
            if (string.IsNullOrWhiteSpace(name)) throw new InvalidOperationException("Es wurde keine Backup-Datei angegeben.");
            TerminalManagementsystem.Data.BackupScheduleSettings einstellungen = await TerminalManagementsystem.Data.BackupParameters.ReadAsync(_context);
            var store = TerminalManagementsystem.Data.BackupParameters.Store(einstellungen);
            // Exact name match against the store's list, the same rule as in DeleteBackup.
            BRIRENEX.Backup.Storage.BackupFile datei = store.List().FirstOrDefault(candidate => candidate.Name == name);
            if (datei == null) throw new InvalidOperationException($"Das Backup \"{name}\" wurde im Verzeichnis \"{einstellungen.Directory}\" nicht gefunden.");
            return (datei.Name, await store.OpenAsync(datei, HttpContext.RequestAborted));
        }

        /// <summary>Liefert eine Fehlermeldung, wenn das Recht "Administration.Change" fehlt.</summary>
        private async Task<string> MissingChangeGrant()
        {
            // The grant list is loaded again on each call.
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            return berechtigungen.Contains("Administration.Change") ? null : "Für diese Funktion fehlt die Berechtigung \"Administration ändern\".";
        }

        /// <summary>Prueft das angegebene Backup-Recht und liefert bei Fehlen eine Fehlermeldung.</summary>
        private async Task<string> MissingBackupGrant(string recht)
        {
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (berechtigungen.Contains("Backup." + recht)) return null;
            // Known rights map to German display names; any other right is shown as "Backup " plus
            // its name, so "Restore" becomes "Backup Restore".
            string bezeichnung = recht switch
            {
                "Read" => "Backup lesen",
                "Create" => "Backup anlegen",
                "Change" => "Backup ändern",
                "Delete" => "Backup löschen",
                _ => "Backup " + recht,
            };
            return "Für diese Funktion fehlt die Berechtigung \"" + bezeichnung + "\".";
        }
    }
}
