/*
 * Manages card terminal groups, meaning Gruppe rows whose Gruppentyp is "Kartenterminal", and
 * their members, which are the KartenterminalGruppe link rows. Index checks the
 * "Kartenterminals.Read" function right and then calls PrepareAndDisplayView, which builds the
 * group list and the terminal list. Both lists are limited to the Mandant ids carried in the
 * user's "mids" claim. An optional mark filter is remembered in a cookie. The POST actions repeat
 * the right check and change data through the shared TMSContext. They answer either with JSON for
 * client script, holding a redirect URL or a member count, or with a redirect back to Index
 * carrying a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    [Authorize]
    public class KartenterminalgruppeController : Controller
    {
        /// <summary>
        /// Injected per request. Every query and SaveChangesAsync call in this controller goes
        /// through it, so changes staged in one step are committed by the next SaveChangesAsync.
        /// </summary>
        private readonly TMSContext _context;

        public KartenterminalgruppeController(TMSContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Reads the "mids" claim as a JSON array of integers. For example, "[1,4]" becomes a list
        /// holding 1 and 4. The list limits which terminals the user may see or change.
        /// </summary>
        private async Task<List<int>> GrantedMandantIds()
        {
            var mids = User.FindFirst("mids").Value;
            var mIds = JsonSerializer.Deserialize<List<int>>(mids);
            return mIds;
        }




        /// <summary>
        /// Loads the names of the functions granted to the given user through MasterData. Index and
        /// HasKartenterminalRecht compare these names against "Kartenterminals.Read".
        /// </summary>
        private async Task< List<string>> getBerechtigungen(string user)
        {
            var masterData = new MasterData(_context);
            var granted=await masterData.getGrantedFunctionList(user) ;
            return granted;

        }
        /// <summary>
        /// Shared right check for the POST actions. A null list counts as having no right, so the
        /// caller answers with Forbid or a failure JSON.
        /// </summary>
        private async Task<bool> HasKartenterminalRecht()
        {
            List<string> berechtigung = await getBerechtigungen(User?.Identity?.Name);
            return berechtigung != null && berechtigung.Contains("Kartenterminals.Read");
        }
        /// <summary>
        /// Builds the Index view model in several steps. It collects visible groups and empty
        /// groups, resolves the active mark filter from the argument or the cookie, and loads the
        /// filtered terminal list into ViewData. It writes the cookie back, then sorts the groups
        /// by name. The carterminalId argument is not read here.
        /// </summary>
        private async Task<IActionResult> PrepareAndDisplayView(int? carterminalId, string message = null, string errorMessage = null, string Markstore = null, bool FromMenu = false)
        {



            var mandantIds = await GrantedMandantIds();
            // Groups that have at least one terminal of a granted Mandant. Each IGrouping key is
            // the Gruppe and its elements are the link rows, so the group's own terminals can be
            // taken from the elements.
            var groupsWithOwnKts = await _context.KartenterminalGruppe.Include(g => g.Kartenterminal).Include(g => g.Gruppe).Where(e => mandantIds.Contains(e.Kartenterminal.MandantId) && e.Gruppe.Gruppentyp == "Kartenterminal").GroupBy(g => g.Gruppe).ToListAsync();




            // Groups that also hold a terminal of a Mandant the user was not granted. Example: the
            // user holds Mandant [1] and a group contains terminals of Mandants 1 and 2. That
            // group lands here and is left out of the view.
            var groupsWithOtherKts = await _context.KartenterminalGruppe.Include(g => g.Kartenterminal).Include(g => g.Gruppe).Where(e => !mandantIds.Contains(e.Kartenterminal.MandantId) && e.Gruppe.Gruppentyp == "Kartenterminal")
                                    .Select(g => g.Gruppe).Distinct().ToListAsync();

            List<KartenterminalGruppeView> views = new List<KartenterminalGruppeView>();

            
            // Keeps only groups whose terminals all belong to granted Mandants. Contains compares
            // the Gruppe entities loaded by the same context.
            foreach (var group in groupsWithOwnKts.Where(g => !groupsWithOtherKts.Contains(g.Key)))
            {
                views.Add(new KartenterminalGruppeView
                {
                    Gruppenname = group.Key.Gruppenname,
                    Beschreibung = group.Key.Beschreibung,
                    Kartenterminals = group.Select(g => g.Kartenterminal).ToList()
                });


            }

            // Ids of every card terminal group that has any link row, regardless of Mandant.
            // Groups absent from this list have no members and are shown to every user with an
            // empty terminal list.
            var groupids = await _context.KartenterminalGruppe.Include(g => g.Gruppe).Where(g => g.Gruppe.Gruppentyp == "Kartenterminal").Select(g => g.GruppeId).ToListAsync();
            var groupsWithoutKts = await _context.Gruppe.Where(g => !groupids.Contains(g.GruppeId) && g.Gruppentyp == "Kartenterminal").ToListAsync();
            if(groupsWithoutKts.Count >= 0)
            {

                foreach (var group in groupsWithoutKts)
                {
                    views.Add(new KartenterminalGruppeView
                    {
                        Gruppenname = group.Gruppenname,
                        Beschreibung = group.Beschreibung,
                        Kartenterminals = new List<Kartenterminal>()
                    });
                }

            }




            // All marks stored for the current user. Their distinct MarkName values fill the mark
            // dropdown, and the selected name filters the terminal list.
            var marks = await _context.KartenterminalMark.Where(m => m.Benutzer == User.Identity.Name).ToListAsync();


            //Benuztzer aktuelle Markierungen bestimmen

            if (Markstore == null && marks.Count > 0&&FromMenu)
            {
                // The filter is restored from the cookie only when the page is opened from the
                // menu with no explicit Markstore. The cookie value has the form "name|on". For
                // example, "A1|on" splits into "A1" and "on", which restores "A1".
                var markInfo = Cookies.Get(Request, "TMSKartenterminalMarkstore");
                if (markInfo != null)
                {
                    string[] markVars = markInfo.Split('|');
                    var markAktiv = markVars[1];
                    if(markAktiv== "on")
                    {
                        Markstore = markVars[0];
                    }
                    
                }


            }
            // "Alle" and null both mean no filter. Any other name narrows the terminal list to the
            // terminals carrying that mark.
            if (Markstore != null && Markstore != "Alle")
            {
                //Benutzer für den die Kartenterminals betrachtet werden hat Markierungen

                List<int> marksForCt = marks.Where(m=>m.MarkName== Markstore).Select(m => m.KartenterminalId).Distinct().ToList();

                // The marked ids are still combined with the Mandant ids inside
                // GetAlleKartenterminals. A mark on a terminal of a Mandant the user no longer
                // holds therefore shows nothing.
                ViewData["KartenterminalList"] = await GetAlleKartenterminals(mandantIds, marksForCt);


            }
            else
            {
                ViewData["KartenterminalList"] = await GetAlleKartenterminals(mandantIds); 

            }
            // Stores the active filter as "name|on" for the next menu visit. Storing null when
            // there is no filter means "Alle" is never restored from the cookie.
            Cookies.Set(Response, "TMSKartenterminalMarkstore",Markstore==null||Markstore=="Alle"?null: Markstore + "|on");
            var markList = marks.Select(m=>m.MarkName).Distinct().ToList();
            
            // The current Markstore is passed as the selected value, so the dropdown shows the
            // active filter after reload.
            ViewData["MarkList"] = new SelectList(markList.OrderBy(m=>m,new NumberComparer()), Markstore);
            ViewData["ErrorMessage"] = errorMessage;
            ViewData["Message"] = message;
            ViewBag.Kartenterminals = true;
            ViewBag.KartenterminalGruppen = true;

            // Sort the views using the AlphaNumericComparer
            views = views.OrderBy(v => v.Gruppenname, new AlphaNumericComparer()).ToList();





            // Always renders the Index view, which also makes the view name explicit when this is
            // reached from other code paths.
            return View("Index", views);
        }



        /// <summary>
        /// Entry page. Users without "Kartenterminals.Read" are sent to the login action. The
        /// granted list is put in ViewBag so the view can use it.
        /// </summary>
        public async Task<IActionResult> Index(int? carterminalId, string errorMessage, string message, string Markstore, bool FromMenu = false)
        {

            List<string> berechtigung = await getBerechtigungen(User?.Identity?.Name);

            if (!berechtigung.Contains("Kartenterminals.Read"))
                return RedirectToAction("Login", "Benutzer");

            ViewBag.Berechtigung = berechtigung;
            return await PrepareAndDisplayView(carterminalId, message, errorMessage, Markstore, FromMenu);

        }
        /// <summary>
        /// Returns view items pairing each visible terminal with the Konnektor of its Boarding row.
        /// With ktids set, the result is the set of terminals that are in ktids and also belong to
        /// a granted Mandant.
        /// </summary>
        private async Task<List<KartenterminalView>> GetAlleKartenterminals( List<int> mandantIds, List<int> ktids= null)
        {
            List<KartenterminalView> ktviews = new List<KartenterminalView>();
            List<Kartenterminal> kts = new List<Kartenterminal>();
            if (ktids != null)
            {
                kts = await _context.Kartenterminal.Where(kt => ktids.Contains(kt.KartenterminalId)).Where(kt => mandantIds.Contains(kt.MandantId)).ToListAsync();
            }
            else
            {
                kts = await _context.Kartenterminal.Where(kt => mandantIds.Contains(kt.MandantId)).ToListAsync();

            }

            //hole Boarding
            var dt = await _context.Boarding.Where(b => kts.Select(k => k.BoardingId).ToList().Contains(b.BoardingId)).ToListAsync();


            foreach (var kt in kts)
            {


                // First requires a Boarding row whose BoardingId equals the terminal's BoardingId.
                // A terminal without one makes First throw InvalidOperationException.
                ktviews.Add(new KartenterminalView { Kartenterminal = kt, Konnektor = dt.Where(b => b.BoardingId == kt.BoardingId).Select(b => b.Konnektor).First() });



            }
            return ktviews;
        }


        
        /// <summary>
        /// Renames a group, changes its description, or does both. Returns JSON with success and a
        /// redirect URL to Index that carries either the message or the collected error text.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> ChangeGroupName(string oldGroupName, string newGroupName, string oldDescription, string newDescription)
        {
            if (!await HasKartenterminalRecht())
                return Forbid();
            string? Message = null;
            string? ErrorMessage = null;
            bool descriptionChanged = false;

            // The description is saved in its own SaveChangesAsync before the name is checked. A
            // description change therefore persists even when the rename below then fails.
            if (oldDescription != newDescription)
            {
                var gruppe = await _context.Gruppe.Where(g => g.Gruppenname == oldGroupName && g.Gruppentyp== "Kartenterminal").FirstOrDefaultAsync();
                

                if (gruppe != null)
                {
                    gruppe.Beschreibung = newDescription;
                    _context.Gruppe.Update(gruppe);
                    await _context.SaveChangesAsync();
                    Message = $"Beschreibung \"{oldDescription}\" zu \"{newDescription}\" geändert.";
                    descriptionChanged = true;
                }
                else
                {
                    ErrorMessage = "Gruppen \"" + oldGroupName + "\" existiert nicht.";
                }

            }
            // A null newGroupName produces the empty-name error. C# concatenation treats a null
            // ErrorMessage as empty, so += works even when it is the first error text.
            if(newGroupName != null)
            {
                if(oldGroupName == newGroupName)
                {
                    // When the name stays the same, the request is an error only if the
                    // description was also unchanged.
                    if (!descriptionChanged)
                    {
                        ErrorMessage += "Es wurden keine Änderungen vorgenommen, da Gruppenname und Beschreibung unverändert sind.";
                    }

                }

                else
                {
                    // The uniqueness check covers only card terminal groups. Create, by contrast,
                    // checks names across all group types.
                    bool gruppenNameExists = await _context.Gruppe.AnyAsync(g => g.Gruppenname == newGroupName && g.Gruppentyp == "Kartenterminal");

                    if (gruppenNameExists)
                    {
                        ErrorMessage += "Gruppenname ist bereits in Nutzung.";
                    }
                    else
                    {
                        var gruppe = await _context.Gruppe.Where(g => g.Gruppenname == oldGroupName && g.Gruppentyp == "Kartenterminal").FirstOrDefaultAsync();

                        if (gruppe != null)
                        {
                            gruppe.Gruppenname = newGroupName;
                            _context.Gruppe.Update(gruppe);
                            await _context.SaveChangesAsync();
                            // A non-null Message here means the description step already
                            // succeeded, so both changes are reported in one sentence.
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
            // Any error text makes the whole result success false, even if the description part
            // was saved.
            if(ErrorMessage!= null)
            {
                return Json(new { success = false, redirectUrl = Url.Action("Index", new { errorMessage = ErrorMessage }) });

            }
            else
            {
                return Json(new { success = true, redirectUrl = Url.Action("Index", new { message = Message }) });

            }

        }

       
        
        
        
        /// <summary>
        /// Links a terminal to a group by name. On success the JSON carries the terminal's
        /// SICCTName, MAC and IP addresses and the group's new member count, so the client can add
        /// a row without reloading. Every other path returns success false with a message.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> AddCardterminal(string Gruppenname, string KartenterminalId)
        {
            if (!await HasKartenterminalRecht())
                return Json(new { success = false, message = "Keine Berechtigung." });
            string? Message = null;
            bool? Success = false;
            // Stays -1 unless the link is created. It is sent only in the success JSON.
            int Count = -1;


            if (!string.IsNullOrEmpty(KartenterminalId) && !string.IsNullOrEmpty(Gruppenname))
             {

                var kartenterminalId = Int32.Parse(KartenterminalId);

                var ZielGruppe = await _context.Gruppe.FirstOrDefaultAsync(g => g.Gruppenname == Gruppenname && g.Gruppentyp == "Kartenterminal");
                var mandantIds = await GrantedMandantIds();
                // The terminal is looked up only among granted Mandants, so a terminal of another
                // Mandant counts as not found and is not linked.
                var kartenterminal = await _context.Kartenterminal.FirstOrDefaultAsync(g => g.KartenterminalId == kartenterminalId && mandantIds.Contains(g.MandantId));



                // Exceptions thrown while checking or saving are caught, and their Message is
                // returned to the client with success false.
                try
                {
                bool gruppenzuordnungExistiert = await _context.KartenterminalGruppe.AnyAsync(kg => kg.KartenterminalId == kartenterminalId && kg.GruppeId == ZielGruppe.GruppeId);

                    // A link is created only if it is new and both the group and the terminal were
                    // found. This keeps each terminal-group pair unique.
                    if (!gruppenzuordnungExistiert && ZielGruppe != null && kartenterminal != null)
                    {

                        var gruppenzuordnung = new KartenterminalGruppe
                        {
                            KartenterminalId = kartenterminalId,
                            GruppeId = ZielGruppe.GruppeId
                        };

                        _context.KartenterminalGruppe.Add(gruppenzuordnung);
                        await _context.SaveChangesAsync();
                        Message = $"Kartenterminal \"{kartenterminal.SICCTName}\" zur Gruppe \"{Gruppenname}\" hinzugefügt.";
                        Success = true;

                        var prot = new KartenterminalProtokoll(_context);
                        await prot.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, "Kartenterminal zur Gruppe " + Gruppenname + " hinzugefügt.");

                        // Counted after SaveChangesAsync, so the count already includes the new
                        // link.
                        Count = await _context.KartenterminalGruppe.CountAsync(kg => kg.GruppeId == ZielGruppe.GruppeId);

                        return Json(new { success = Success, sicctname = kartenterminal.SICCTName, macadresse = kartenterminal.MacAdresse, ipadresse = kartenterminal.IpAdresse, message = Message, anzahlkts = Count });


                    }
                    else
                    {
                        Message =$"Kartenterminal \"{kartenterminal.SICCTName}\" schon in Gruppe \"{Gruppenname}\" vorhanden.";

                    }
                }
                catch (Exception ex)
                {
                    Message = ex.Message;
                }
            }


            return Json(new { success = Success, message = Message });
        }

        /// <summary>
        /// Returns an HTML fragment for the delete confirmation. It warns about event actions and
        /// scripts that use the group, then asks for confirmation. The group name is HTML-encoded
        /// wherever it is echoed.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> DisplayDelGroup(string gruppenname)
        {
            // An empty name returns an empty 200 response, so the client gets no text to show.
            if(string.IsNullOrEmpty(gruppenname)) return Ok();

            

           var group = await _context.Gruppe.FirstOrDefaultAsync(g=>g.Gruppenname==gruppenname && g.Gruppentyp == "Kartenterminal");
            if (group != null)
            {

                
                var dropdownHtml = new StringBuilder();

                // Only warns here. The deletion of event actions that this text announces is not
                // done in DelGroup itself.
                if(await _context.Ereignisaktion.Where(e=>e.GruppeId==group.GruppeId).AnyAsync())
                {

                    dropdownHtml.AppendLine("<p>Mindestens eine Ereignisaktion verwendet diese Gruppe. Wenn Sie diese Gruppe löschen, werden alle Ereignisaktionen, die diese Gruppe verwenden, ebenfalls gelöscht.</p>");
                    dropdownHtml.AppendLine("<p></p>");
                }
                var Konfigurationen = await _context.Konfiguration.Where(g => g.GruppeId == group.GruppeId).ToListAsync();


                if (Konfigurationen.Count> 0)
                {
                    bool InExec = false;
                    bool InPlan = false;
                    // Stops at the first Konfiguration that is running or planned, so at most one
                    // of InExec and InPlan becomes true. A running script takes precedence only if
                    // it comes first in the list.
                    foreach (var Konfiguration in Konfigurationen)
                    {
                        if (Konfiguration.InExecution)
                        {
                            InExec = true;
                            break;
                        }
                        // Counts as planned when NextExecution is set and either the script never
                        // ran or NextExecution is later than LastExecution. Example: Next 10:00
                        // and Last 09:00 gives a Compare result above 0, so it is planned. Next
                        // 08:00 and Last 09:00 gives a result below 0, so it is not planned.
                        if (Konfiguration.NextExecution != null&&(Konfiguration.LastExecution==null||DateTime.Compare((DateTime)Konfiguration.NextExecution, (DateTime)Konfiguration.LastExecution)>0))
                        {
                            InPlan = true;
                            break;
                        }


                    }
                    if(InExec)
                    {
                        dropdownHtml.AppendLine("<p>Mindestens ein erstelltes Skript verwendet diese Gruppe und ist in der Ausführung. Wenn Sie diese Gruppe löschen, werden alle Skripte, die diese Gruppe verwenden, in der Ausführung angehalten.</p>");
                        dropdownHtml.AppendLine("<p></p>");


                    }
                    if(InPlan)
                    {
                        dropdownHtml.AppendLine("<p>Mindestens ein erstelltes Skript verwendet diese Gruppe und ist für eine Ausführung vorgesehen. Wenn Sie diese Gruppe löschen, werden alle Skripte, die diese Gruppe verwenden, aus der Ausführungsliste genommen.</p>");
                        dropdownHtml.AppendLine("<p></p>");


                    }


                }

                // Frage, ob die Kartenterminalgruppe gelöscht werden soll
                dropdownHtml.Append($"<p><label for=\"Kartenterminalgruppe\"> Möchten Sie Kartenterminalgruppe \"{WebUtility.HtmlEncode(gruppenname)}\" löschen? </label></p>");

                // Gib das HTML-Markup zurück
                return Ok(dropdownHtml.ToString());
            }
            // The unknown name is encoded before it goes into the response text.
            return Ok($"Kartenterminalgruppe \"{WebUtility.HtmlEncode(gruppenname)}\" existiert nicht.");
        }



        /// <summary>
        /// Deletes a group and its membership links and detaches the configurations that used it.
        /// Redirects to Index with a message.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> DelGroup(string gruppenname)
        {
            if (!await HasKartenterminalRecht())
                return Forbid();
            // Only card terminal groups are matched, so a Konnektor group with the same name
            // cannot be deleted here.
            var group = await _context.Gruppe.FirstOrDefaultAsync(g => g.Gruppenname == gruppenname && g.Gruppentyp == "Kartenterminal");
            string Message ;
            if (group == null) {
                Message = "Kartenterminalgruppe \"" + gruppenname + "\" existiert nicht.";
                // The route value named Message binds to Index's message parameter, because MVC
                // model binding ignores case.
                return RedirectToAction("Index", new {Message=Message });
        
            }

            
            var Konfigurationen = await _context.Konfiguration.Where(g => g.GruppeId == group.GruppeId).ToListAsync();
             if (Konfigurationen.Count> 0)
            {
                foreach (var Konfiguration in Konfigurationen)
                {
                    // Configurations are kept but lose their group reference instead of being
                    // deleted.
                    Konfiguration.GruppeId = null;
                }
                _context.Konfiguration.UpdateRange(Konfigurationen);
            }

            // The Gruppe removal, the link removals and the configuration updates are all staged
            // first and then committed together by the single SaveChangesAsync below.
            _context.Gruppe.Remove(group);

            // Kartenterminalgruppen löschen
            var kartenterminalgruppe = await _context.KartenterminalGruppe.Where(g => g.GruppeId == group.GruppeId).ToListAsync();

            if (kartenterminalgruppe != null)
            {
            
            _context.KartenterminalGruppe.RemoveRange(kartenterminalgruppe);
            }

            Message = "Kartenterminalgruppe \"" + gruppenname + "\" wurde entfernt.";
            await _context.SaveChangesAsync();
            return RedirectToAction("Index", new { Message = Message });
        }


        /// <summary>
        /// Removes one terminal from one group. Returns JSON with the new member count, so the
        /// client can update the group row.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> DelKartenterminal(string gruppenname, string kartenterminalId)
        {
            if (!await HasKartenterminalRecht())
                return Forbid();
            bool? Success = false;

            string Message = null;
            var KartenterminalId = Int32.Parse(kartenterminalId);

            if (string.IsNullOrEmpty(gruppenname)&& string.IsNullOrEmpty(kartenterminalId)) return Ok();

            var group = await _context.Gruppe.FirstOrDefaultAsync(g => g.Gruppenname == gruppenname && g.Gruppentyp == "Kartenterminal");
            var mandantIds = await GrantedMandantIds();
            // As in AddCardterminal, terminals of Mandants that were not granted are treated as
            // not found, which yields success false with a null message.
            var kartenterminal = await _context.Kartenterminal.FirstOrDefaultAsync(k => k.KartenterminalId == KartenterminalId && mandantIds.Contains(k.MandantId));
            if (group != null && kartenterminal != null)
            {
                // Looks up the specific link row. If the terminal is not in this group, the
                // request redirects to Index instead of returning JSON.
                var kartenterminalgruppe = await _context.KartenterminalGruppe.FirstOrDefaultAsync(kg => kg.GruppeId == group.GruppeId && KartenterminalId == kg.KartenterminalId);
                if (kartenterminalgruppe == null) { Message = $"Gruppe \"{gruppenname}\" existiert nicht."; 
                    return RedirectToAction("Index", new { Message = Message });
                }
                _context.KartenterminalGruppe.Remove(kartenterminalgruppe);

                Message = $"Kartenterminal \"{kartenterminal.SICCTName}\" aus Gruppe \"{gruppenname}\" entfernt.";
                var prot = new KartenterminalProtokoll(_context);
                await prot.Schreibe(kartenterminal.KartenterminalId, User.Identity.Name, "Kartenterminal aus Gruppe " + gruppenname + " entfernt.");
                
                // Saved after the protocol entry is written. Count is queried afterwards, so it
                // already excludes the removed link.
                await _context.SaveChangesAsync();
                var Count = await _context.KartenterminalGruppe.CountAsync(kg => kg.GruppeId == group.GruppeId);

                Success = true;

                return Json(new { success = Success, message = Message, anzahlkts = Count });

            }
           

            return Json(new { success = Success, message = Message});
        }

        /// <summary>
        /// Creates a card terminal group from the bound name and description and reports the result
        /// by redirecting to Index.
        /// </summary>
        [HttpPost]

        public async Task<IActionResult> Create([Bind("Gruppenname, Beschreibung")] Gruppe kartenterminalgruppe)
        {
            if (!await HasKartenterminalRecht())
                return Forbid();

            string? ErrorMessage = null;
            string? Message = null;
            var mandantIds = await GrantedMandantIds();

            if (kartenterminalgruppe.Gruppenname != null)
            {
                // Checks the name across all group types, so a name used by any group type blocks
                // creation. A clash with a Konnektor group gets its own message.
                var existingGruppe = await _context.Gruppe.FirstOrDefaultAsync(g => g.Gruppenname == kartenterminalgruppe.Gruppenname);

                if (existingGruppe != null)
                {
                    if (existingGruppe.Gruppentyp == "Konnektor")
                    {
                        ErrorMessage = "Die Bezeichnung \"" + kartenterminalgruppe.Gruppenname + "\" kann nicht verwendet werden, da sie bereits in der Kategorie Konnektor existiert. Jede Gruppenbezeichnung muss eindeutig sein und darf nur in einer Kategorie vorkommen. Bitte geben Sie einen anderen ein.";
                    }
                    else
                    {
                        ErrorMessage = "Der Kartenterminalgruppenname \"" + kartenterminalgruppe.Gruppenname + "\" existiert schon. Bitte geben Sie einen anderen ein.";


                    }

                }
                else
                {
                    // A null result means the group was created, and the success message is set.
                    var ErrMessage = await CreateGroup(kartenterminalgruppe, mandantIds);
                    ErrorMessage = ErrMessage;


                    if (ErrorMessage == null)
                    {
                        Message = "Die Kartenterminalgruppe \"" + kartenterminalgruppe.Gruppenname + "\" wurde erstellt.";
                    }

                }

            }
            else
            {
                ErrorMessage = "Geben Sie eine Kartenterminalgruppennamen an.";

            }
            // Both values are passed along, and whichever is null is simply omitted from the
            // redirect URL.
            return RedirectToAction("Index", new { ErrorMessage = ErrorMessage, Message = Message });

        }



        /// <summary>
        /// Adds the Gruppe with Gruppentyp forced to "Kartenterminal", regardless of the bound
        /// entity's own Gruppentyp, and saves it immediately. Create treats the null result as
        /// success.
        /// </summary>
        private async Task<string> CreateGroup(Gruppe kartenterminalgruppe, List<int> mandantIds)
        {
            string ErrorMessage = null;

            var Gruppe = new Gruppe { Gruppenname = kartenterminalgruppe.Gruppenname, Beschreibung = kartenterminalgruppe.Beschreibung, Gruppentyp = "Kartenterminal" };
            _context.Gruppe.Add(Gruppe);
            await _context.SaveChangesAsync();

            return ErrorMessage;
        }




    }
}
