/*
 * Serves the pages and JSON endpoints for connector groups: listing groups with their members,
 * creating, renaming and deleting groups, and adding or removing single connectors. A group is a
 * Gruppe row with Gruppentyp "Konnektor", and membership is a KonnektorGruppe row that links a
 * GruppeId to a KonnektorId. Most actions first check the "Konnektoren.Read" grant through
 * getBerechtigungen, which asks MasterData for the user's granted functions. Changing actions then
 * redirect to Index, or return JSON with a redirectUrl or a new member count. The message or
 * errorMessage they carry ends up in ViewData through PrepareAndDisplayView.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Konnektor.Models;

#nullable disable
namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// Only authenticated users reach any action; the finer "Konnektoren.Read" grant is checked
    /// inside each action.
    /// </summary>
    [Authorize]
    public class KonnektorgruppeController : Controller
    {
        /// <summary>
        /// One context per request; every query and save in this controller goes through it.
        /// </summary>
        private readonly TMSContext _context;
        private Microsoft.Extensions.Configuration.IConfiguration _configuration;

        public KonnektorgruppeController(TMSContext context, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
        }

        /// <summary>
        /// Builds a new MasterData on the shared context on each call and returns the granted
        /// function names for the user, who is null when there is no identity.
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            MasterData MasterDataManager = new MasterData(_context);
            List<string> groups = await MasterDataManager.getGrantedFunctionList(user);
            return groups;
        }

        /// <summary>
        /// A null grant list counts as no grant, so callers can redirect or fail with a single
        /// check.
        /// </summary>
        private async Task<bool> hatKonnektorBerechtigung()
        {
            List<string> Berechtigung = await getBerechtigungen(User?.Identity?.Name);
            return Berechtigung != null && Berechtigung.Contains("Konnektoren.Read");
        }

        /// <summary>
        /// Builds one view model per group: first the groups with members, then the empty groups.
        /// It also picks the connector list for the page, optionally filtered by the user's mark,
        /// and fills the mark dropdown.
        /// </summary>
        private async Task<IActionResult> PrepareAndDisplayView(int? carterminalId, string message = null, string errorMessage = null, string Markstore = null, bool FromMenu = false)
        {
            // Grouping membership rows by their Gruppe gives one entry per group that has at least
            // one member; groups with no KonnektorGruppe row are missing here and are added below.
            var konnektorGruppen = await _context.KonnektorGruppe
                .Include(g => g.Konnektor)
                .Include(g => g.Gruppe)
                .Where(g => g.Gruppe.Gruppentyp == "Konnektor")
                .GroupBy(g => g.Gruppe)
                .ToListAsync();

            List<KonnektorGruppeView> views = new List<KonnektorGruppeView>();

            foreach (var group in konnektorGruppen)
            {
                views.Add(new KonnektorGruppeView
                {
                    Gruppenname = group.Key.Gruppenname,
                    Beschreibung = group.Key.Beschreibung,
                    Konnektors = group.Select(g => g.Konnektor).ToList()
                });
            }

            var usedGroupnames = views.Select(v => v.Gruppenname).ToList();

            // Holds one GruppeId per membership row, duplicates included. Example: members in
            // groups 3, 3 and 5 give [3,3,5], so a Konnektor group 7 with no member is the only
            // one that lands in unusedGroups.
            List<int> groupids = await _context.KonnektorGruppe
                .Include(g => g.Gruppe)
                .Where(g => g.Gruppe.Gruppentyp == "Konnektor")
                .Select(g => g.GruppeId)
                .ToListAsync();

            var unusedGroups = await _context.Gruppe
                .Where(g => !groupids.Contains(g.GruppeId) && g.Gruppentyp == "Konnektor")
                .ToListAsync();

            // Setzt auch eine leere KonnektorGruppe, damit die angelegte (leere) Gruppe auch angezeigt wird
            if (unusedGroups.Count >= 0)
            {
                // Empty groups get an empty connector list so the view can show them with zero
                // members.
                foreach (var group in unusedGroups)
                    views.Add(new KonnektorGruppeView
                    {
                        Gruppenname = group.Gruppenname,
                        Beschreibung = group.Beschreibung,
                        Konnektors = new List<BRIRENEX.Konnektor.Models.Konnektor>()
                    });
            }

            // The user's marks serve two purposes: filtering the connector list and filling the
            // mark dropdown.
            var marks = await _context.KonnektorMark.Where(m => m.Benutzer == User.Identity.Name).ToListAsync();
            // When the page is opened from the menu without a chosen mark, the last choice is
            // restored from the cookie written below, as "name|on". Example: "M1|on" splits into
            // ["M1","on"], so Markstore becomes "M1".
            if (Markstore == null && marks.Count > 0 && FromMenu)
            {
                var Konnektormarkview = Cookies.Get(Request, "TMSKonnektorMarkstore");
                if (Konnektormarkview != null)
                {
                    string[] values = Konnektormarkview.Split('|');
                    var ischanged = values[1];

                    if (ischanged == "on")
                    {
                        Markstore = values[0];
                    }
                }
            }
            // "Alle" means no filter. Example: marks (M1,4), (M1,4) and (M2,9) with Markstore "M1"
            // give ids [4], so only connector 4 is listed.
            if (Markstore != null && Markstore != "Alle")
            {
                List<int> konnektorenIds = marks.Where(m => m.MarkName == Markstore)
                                            .Select(m => m.KonnektorId)
                                            .Distinct()
                                            .ToList();


                ViewData["KonnektorenList"] = await GetAlleKonnektoren(konnektorenIds);
            }
            else
            {
                ViewData["KonnektorenList"] = await GetAlleKonnektoren();
            }

            // Saves the current mark as "name|on" for the next menu visit. No mark and "Alle" both
            // write null.
            Cookies.Set(Response, "TMSKonnektorMarkstore", Markstore == null || Markstore == "Alle" ? null : Markstore + "|on");

            List<string> marknames = marks.Select(m => m.MarkName).Distinct().ToList();
            // Distinct mark names, ordered by NumberComparer, with the current Markstore
            // preselected.
            ViewData["MarkList"] = new SelectList(marknames.OrderBy(m => m, new NumberComparer()), Markstore);

            ViewData["ErrorMessage"] = errorMessage;
            ViewData["Message"] = message;
            ViewBag.Konnektoren = true;
            ViewBag.KonnektorGruppen = true;
            // The final sort merges populated and empty groups into one order by name.
            views = views.OrderBy(v => v.Gruppenname, new AlphaNumericComparer()).ToList();
            return View("Index", views);
        }

        /// <summary>
        /// The order matters: license first (to Home), then grant (to Login), then the page.
        /// </summary>
        public async Task<IActionResult> Index(int? carterminalId, string? errorMessage, string? message, string? Markstore, bool FromMenu = false)
        {
            // Reads two license counts for the "Konnektor" package; when both are zero the page is
            // not offered.
            var (Anzahl_Geraeteverwaltung, Anzahl_Update) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");

            if (Anzahl_Geraeteverwaltung == 0 && Anzahl_Update == 0)
            {
                return RedirectToAction("Index", "Home");
            }

            List<string> Berechtigung = await getBerechtigungen(User?.Identity?.Name);

            if (! Berechtigung.Contains("Konnektoren.Read")) 
                { 
                return RedirectToAction("Login", "Benutzer");
            } 

            // The full grant list goes to the view, so it can decide which controls to show.
            ViewBag.Berechtigung = Berechtigung; 

            var result = await PrepareAndDisplayView(carterminalId, message, errorMessage, Markstore, FromMenu);
            return result;
        }

        /// <summary>
        /// A null list returns all connectors. A list, even an empty one, returns only the
        /// connectors with those ids, so an empty list returns none.
        /// </summary>
        private async Task<List<BRIRENEX.Konnektor.Models.Konnektor>?> GetAlleKonnektoren(List<int>? konnektorenIds = null)
        {
            if (konnektorenIds != null)
            {
                return await _context.Konnektor.Where(k => konnektorenIds.Contains(k.KonnektorId)).ToListAsync();
            }

            return await _context.Konnektor.ToListAsync();
        }

        /// <summary>
        /// Returns JSON whose redirectUrl leads to Index with either message or errorMessage.
        /// Description and name are saved in separate SaveChangesAsync calls, so a saved
        /// description stays saved even when the rename then fails. Groups are found by name only,
        /// whatever their Gruppentyp.
        /// </summary>
        public async Task<IActionResult> ChangeGroupName(string oldGroupName, string newGroupName, string oldDescription, string newDescription)
        {
            if (!await hatKonnektorBerechtigung())
                return Json(new { success = false, redirectUrl = Url.Action("Login", "Benutzer") });
            string? Message = null;
            string? ErrorMessage = null;
            bool descriptionChanged = false;

            // The description is updated before the rename because both lookups use oldGroupName;
            // renaming first would make this lookup miss.
            if (oldDescription != newDescription)
            {
                var kong = await _context.Gruppe
                    .Where(g => g.Gruppenname == oldGroupName)
                    .FirstOrDefaultAsync();

                if (kong is not null)
                {
                    kong.Beschreibung = newDescription;
                    _context.Gruppe.Update(kong);
                    await _context.SaveChangesAsync();
                    Message = $"Beschreibung \"{oldDescription}\" zu \"{newDescription}\" geändert.";
                    descriptionChanged = true;
                }
                else
                {
                    ErrorMessage = "Gruppen \"" + oldGroupName + "\" existiert nicht.";
                }
            }

            // Errors are appended with +=. Concatenating onto a null string yields just the
            // appended text, so the first error starts clean and later ones follow it directly.
            if (newGroupName != null)
            {
                if (oldGroupName == newGroupName)
                {
                    // An unchanged name is only an error when the description didn't change
                    // either; an unchanged name with a new description counts as success.
                    if (!descriptionChanged)
                    {
                        ErrorMessage += "Es wurden keine Änderungen vorgenommen, da Gruppenname und Beschreibung unverändert sind.";
                    }
                }
                else
                {
                    // The check spans all Gruppe rows of every type, so one name cannot exist in
                    // both the Konnektor and the Kartenterminal category.
                    bool isInUse = await _context.Gruppe
                        .AnyAsync(g => g.Gruppenname == newGroupName);

                    if (isInUse)
                    {
                        ErrorMessage += "Gruppenname ist bereits in Nutzung.";
                    }
                    else
                    {
                        var kong = await _context.Gruppe
                            .Where(g => g.Gruppenname == oldGroupName)
                            .FirstOrDefaultAsync();

                        if (kong is not null)
                        {
                            kong.Gruppenname = newGroupName;
                            _context.Gruppe.Update(kong);
                            await _context.SaveChangesAsync();

                            // A non-null Message means the description step succeeded, so the text
                            // reports both changes.
                            if (Message == null)
                            {
                                Message = $"Gruppenname \"{oldGroupName}\" zu \"{newGroupName}\" geändert.";
                            }
                            else
                            {
                                Message = $"Gruppenname \"{oldGroupName}\" zu \"{newGroupName}\" und Beschreibung \"{oldDescription}\" zu \"{newDescription}\" geändert.";
                            }
                        }
                        else
                        {
                            ErrorMessage += "Gruppenname \"" + oldGroupName + "\" existiert nicht.";
                        }
                    }
                }
            }
            else
            {
                ErrorMessage += "Der neue Gruppenname \"" + newGroupName + "\" darf nicht leer sein.";
            }
            // Any error text gives success false, even next to a saved change. Example: new
            // description saved and new name taken ends in an errorMessage redirect while the
            // description stays changed.
            if (ErrorMessage != null)
            {
                return Json(new { success = false, redirectUrl = Url.Action("Index", new { errorMessage = ErrorMessage }) });

            }
            else
            {
                return Json(new { success = true, redirectUrl = Url.Action("Index", new { message = Message }) });
            }
        }

        /// <summary>
        /// On success the JSON carries the connector's name, Bezeichnung, IP address and the
        /// group's new member count, so the page can add a row without reloading. Otherwise it
        /// carries only success false and a message.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> AddKonnektor(string Gruppenname, string konnektorId)
        {
            if (!await hatKonnektorBerechtigung())
                return Json(new { success = false, message = "Keine Berechtigung." });
            string? Message = null;
            bool? Success = false ;
            // Stays -1 unless a membership is inserted.
            int count = -1;

            if (!string.IsNullOrEmpty(konnektorId) && !string.IsNullOrEmpty(Gruppenname))
            {
                int KonnektorId = int.Parse(konnektorId);
                var g = await _context.Gruppe.FirstOrDefaultAsync(g => g.Gruppenname == Gruppenname);
                Gruppe ZielGruppe = g;
                var konnektor = await _context.Konnektor.FirstOrDefaultAsync(g => g.KonnektorId == KonnektorId);


                try
                {
                    // Prevents a second membership row for the same connector and group pair.
                    bool alreadyExists = await _context.KonnektorGruppe
                    .AnyAsync(kg => kg.KonnektorId == KonnektorId && kg.GruppeId == ZielGruppe.GruppeId);

                    if (!alreadyExists && ZielGruppe != null)
                    {
                        var konnektorGruppe = new KonnektorGruppe
                        {
                            KonnektorId = KonnektorId,
                            GruppeId = ZielGruppe.GruppeId
                        };

                        _context.KonnektorGruppe.Add(konnektorGruppe);
                        await _context.SaveChangesAsync();

                        Message = $"Konnektor \"{konnektor.Konnektorname}\" zur Gruppe \"{Gruppenname}\" hinzugefügt.";
                        Success = true;

                        var kartenterminalMQTT = new KartenterminalProtokoll(_context);
                        // Counted after the save, so the new membership is included.
                        count = await _context.KonnektorGruppe
                            .CountAsync(kg => kg.GruppeId == ZielGruppe.GruppeId);

                        return Json(new { success = Success, konnektorname = konnektor.Konnektorname, bezeichnung = konnektor.Bezeichnung, ipaddress = konnektor.IPAddress, message = Message, anzahlkonnektoren = count });
                    }
                    else
                    {
                        Message = $"Konnektor \"{konnektor.Konnektorname}\" schon in Gruppe \"{Gruppenname}\" vorhanden.";
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the lookup or the save becomes the JSON message, with
                    // success still false.
                    Message = e.Message;
                }
                
            }

            // Reached for empty inputs, with message null, and for an existing membership or a
            // caught exception.
            return Json(new { success = Success, message = Message });
        }

        /// <summary>
        /// Returns an HTML fragment for the delete confirmation dialog: warnings about event
        /// actions and scripts that use the group, then the question. An empty name gives an empty
        /// 200 response.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> DisplayDelGroup(string gruppenname)
        {
            if (string.IsNullOrEmpty(gruppenname))
            {
                return Ok();
            }
            var g = await _context.Gruppe.FirstOrDefaultAsync(g => g.Gruppenname == gruppenname && g.Gruppentyp == "Konnektor");
            Gruppe group = g;
            if (group != null)
            {

                StringBuilder dropdownHtml = new StringBuilder();

                // Any Ereignisaktion referencing the group adds the warning about event actions.
                var ereignisaktionBenutzt = await _context.Ereignisaktion
                    .Where(e => e.GruppeId == group.GruppeId)
                    .AnyAsync();
                if (ereignisaktionBenutzt)
                {
                    dropdownHtml.AppendLine("<p>Mindestens eine Ereignisaktion verwendet diese Gruppe. Wenn Sie diese Gruppe löschen, werden alle Ereignisaktionen, die diese Gruppe verwenden, ebenfalls gelöscht.</p>");
                    dropdownHtml.AppendLine("<p></p>");
                }

                var konfigurationen = await _context.Konfiguration.Where(g => g.GruppeId == group.GruppeId).ToListAsync();
                List<Konfiguration> konf = konfigurationen;

                if (konf.Count > 0)
                {
                    // A break follows either warning, so at most one script warning is added. For
                    // each script, "running" is tested before "scheduled".
                    foreach (var k in konf)
                    {
                        if (k.InExecution)
                        {
                            dropdownHtml.AppendLine("<p>Mindestens ein erstelltes Skript verwendet diese Gruppe und ist in der Ausführung. Wenn Sie diese Gruppe löschen, werden alle Skripte, die diese Gruppe verwenden, in der Ausführung angehalten.</p>");
                            dropdownHtml.AppendLine("<p></p>");
                            break;
                        }
                        // Scheduled means NextExecution is set and either no LastExecution exists
                        // or NextExecution is later. Example: Next 10:00 and Last 09:00 counts;
                        // Next 08:00 and Last 09:00 doesn't.
                        if ((k.NextExecution != null && k.LastExecution != null && DateTime.Compare((DateTime)k.NextExecution, (DateTime)k.LastExecution) > 0) || (k.NextExecution != null && k.LastExecution is null))
                        {
                            dropdownHtml.AppendLine("<p>Mindestens ein erstelltes Skript verwendet diese Gruppe und ist für eine Ausführung vorgesehen. Wenn Sie diese Gruppe löschen, werden alle Skripte, die diese Gruppe verwenden, aus der Ausführungsliste genommen.</p>");
                            dropdownHtml.AppendLine("<p></p>");
                            break;
                        }
                    }
                }

                // The name is HTML-encoded because it is inserted into markup returned to the
                // page.
                dropdownHtml.AppendFormat("<p><label for=\"Konnektorgruppe\"> Möchten Sie Konnektorgruppe \"{0}\" löschen? </label></p>", System.Net.WebUtility.HtmlEncode(gruppenname));

                return Ok(dropdownHtml.ToString());
            }
            else
            {
                return Ok("Konnektorgruppe \"" + System.Net.WebUtility.HtmlEncode(gruppenname) + "\" existiert nicht.");
            }
        }

        /// <summary>
        /// Detaches the group's scripts, removes the group and its memberships, and commits them
        /// together in one SaveChangesAsync. An unknown group redirects to Index with the text as a
        /// normal message.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> DelGroup(string gruppenname)
        {
            if (!await hatKonnektorBerechtigung())
                return RedirectToAction("Login", "Benutzer");
            var g = await _context.Gruppe.FirstOrDefaultAsync(g => g.Gruppenname == gruppenname && g.Gruppentyp == "Konnektor");
            Gruppe group = g;
            if (group == null)
            {
                string message1 = "Konnektorgruppe \"" + gruppenname + "\" existiert nicht.";
                return RedirectToAction("Index", new { message = message1 });

            }

            var konfigurationen = await _context.Konfiguration.Where(g => g.GruppeId == group.GruppeId).ToListAsync();
            List<Konfiguration> konf = konfigurationen;
            if (konf.Count > 0)
            {
                foreach (var k in konf)
                {
                    // Scripts are kept but lose their group reference.
                    k.GruppeId = null;
                }
                _context.Konfiguration.UpdateRange(konf);
            }

            _context.Gruppe.Remove(group);
            // Querying by group.GruppeId still works after Remove, because Remove only marks the
            // entity and the delete runs at SaveChangesAsync. ToListAsync returns an empty list
            // rather than null, so a group without members removes nothing.
            var kl = await _context.KonnektorGruppe.Where(g => g.GruppeId == group.GruppeId).ToListAsync();
            List<KonnektorGruppe> konlist = kl;

            if (konlist != null)
            {
                _context.KonnektorGruppe.RemoveRange(konlist);
            }

            string? message = "Konnektorgruppe \"" + gruppenname + "\" wurde entfernt.";

            await _context.SaveChangesAsync();
            return RedirectToAction("Index", new { message });
        }

        /// <summary>
        /// Empty inputs give an empty 200 response. An unknown group or connector gives JSON with
        /// success false and a null message. A missing membership redirects to Index instead of
        /// returning JSON.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> DeleteKonnektor(string gruppenname, string konnektorId)
        {
            if (!await hatKonnektorBerechtigung())
                return Json(new { success = false, message = "Keine Berechtigung." });
            bool? Success = false;
            string? message = null;
            if (string.IsNullOrEmpty(gruppenname) || string.IsNullOrEmpty(konnektorId))
            {
                return Ok();
            }
            int KonnektorId = int.Parse(konnektorId);

            var g = await _context.Gruppe.FirstOrDefaultAsync(g => g.Gruppenname == gruppenname && g.Gruppentyp == "Konnektor");
            Gruppe group = g;

            var gk = await _context.Konnektor.FirstOrDefaultAsync(k => k.KonnektorId == KonnektorId);
            BRIRENEX.Konnektor.Models.Konnektor konnektor = gk;


            if (group != null && konnektor != null)
            {
                var k = await _context.KonnektorGruppe.FirstOrDefaultAsync(kg => kg.GruppeId == group.GruppeId && KonnektorId == kg.KonnektorId);
                KonnektorGruppe kong = k;
                if (kong == null)
                {
                    message = $"Gruppe \"{gruppenname}\" existiert nicht.";
                    return RedirectToAction("Index", new { message });
                }

                _context.KonnektorGruppe.Remove(kong);

                message = $"Konnektor \"{konnektor.Bezeichnung}\" aus Gruppe \"{gruppenname}\" entfernt.";

                var kartenterminalMQTT = new KartenterminalProtokoll(_context);
                await _context.SaveChangesAsync();
                // Counted after the save, so the removed membership is no longer included.
                int count = await _context.KonnektorGruppe
                    .CountAsync(kg => kg.GruppeId == group.GruppeId);
                Success = true;
                return Json(new { success = Success, message, anzahlkonnektoren = count });
            }

            return Json(new { success = Success, message });
        }

        /// <summary>
        /// Bind accepts only Gruppenname and Beschreibung; the type is always set to "Konnektor" in
        /// CreateGroup. A name already used in any category is refused, with a specific text when
        /// it belongs to a Kartenterminal group. The redirect passes ErrorMessage and Message as
        /// route values, and one of them is null.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Create([Bind("Gruppenname, Beschreibung")] Gruppe Konnektorgruppe)
        {
            if (!await hatKonnektorBerechtigung())
                return RedirectToAction("Login", "Benutzer");
            string? ErrorMessage = null;
            string? Message = null;
            if (Konnektorgruppe.Gruppenname != null)
            {
                var g = await _context.Gruppe.FirstOrDefaultAsync(g => g.Gruppenname == Konnektorgruppe.Gruppenname);
                Gruppe kong = g;
                if (kong != null)
                {
                    if (kong.Gruppentyp == "Kartenterminal")
                    {
                        ErrorMessage = "Die Bezeichnung \"" + Konnektorgruppe.Gruppenname + "\" kann nicht verwendet werden, da sie bereits in der Kategorie Kartenterminal existiert. Jede Gruppenbezeichnung muss eindeutig sein und darf nur in einer Kategorie vorkommen. Bitte geben Sie einen anderen ein.";
                    }
                    else
                    {
                        ErrorMessage = "Der Konnektorgruppenname \"" + Konnektorgruppe.Gruppenname + "\" existiert schon. Bitte geben Sie einen anderen ein.";
                    }
                }
                else
                {
                    // Returns error text, or null, which the next lines treat as success.
                    string error = await CreateGroup(Konnektorgruppe);
                    ErrorMessage = error;
                    if (ErrorMessage == null)
                    {
                        Message = "Die Konnektorgruppe \"" + Konnektorgruppe.Gruppenname + "\" wurde erstellt.";
                    }
                }
            }
            else
            {
                ErrorMessage = "Geben Sie eine Konnektorgruppennamen an.";
            }

            return RedirectToAction("Index", new { ErrorMessage, Message });
        }

        /// <summary>
        /// Copies only name and description into a new Gruppe of type "Konnektor" and saves it. Its
        /// return value starts as null and is never reassigned, so an exception from the save
        /// propagates instead of coming back as text.
        /// </summary>
        private async Task<string> CreateGroup(Gruppe Konnektorgruppe)
        {
            string ErrorMessage = null;
            var gruppe = new Gruppe
            {
                Gruppenname = Konnektorgruppe.Gruppenname,
                Beschreibung = Konnektorgruppe.Beschreibung,
                Gruppentyp = "Konnektor"
            };

            _context.Gruppe.Add(gruppe);
            await _context.SaveChangesAsync();

            return ErrorMessage;
        }
    }
}
