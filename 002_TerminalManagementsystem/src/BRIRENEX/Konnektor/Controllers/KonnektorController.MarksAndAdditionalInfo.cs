namespace BRIRENEX.Konnektor.Controllers
{
    using BRIRENEX.Konnektor.Models;
    using TerminalManagementsystem.Models;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.AspNetCore.Authorization;
    using TerminalManagementsystem.Data;

    [Authorize]
    public partial class KonnektorController : Controller
    {
#if false // duplicate member; the built copy is in KonnektorController.cs
        private readonly TMSContext _context;
#endif

        private static string HtmlText(string? value)
        {
            // Decoding before encoding keeps already-encoded input from being encoded twice. For
            // example, "a &amp; b" comes out as "a &amp; b", not "a &amp;amp; b". Null becomes an
            // empty string.
            return System.Web.HttpUtility.HtmlEncode(System.Web.HttpUtility.HtmlDecode(value ?? string.Empty));
        }

        private async Task<string> GetSelectMarks(string benutzer, string? markstore = null)
        {
            var distinctmarks = await _context.KonnektorMark
                .Where(m => m.Benutzer == benutzer)
                .Select(m => m.MarkName).Distinct().ToListAsync();
            // Sorting runs in memory because NumberComparer is applied after the query has run.
            var marklist = distinctmarks.ToList()
                .OrderBy(m => m, new NumberComparer()).ToList();
            var selection = "<select class=\"form-control shadow\" id=\"Markstore\" name=\"Markstore\">";
            foreach(var mark in marklist)
            {
                // Only an exact name match is preselected, and null preselects nothing.
                if(markstore != null && mark == markstore)
                {
                    selection += "<option selected>" + HtmlText(mark) + "</option>";
                } else {
                selection += "<option>" + HtmlText(mark) + "</option>";
                }
            }
            selection += "</select>";
            return selection;
        }

        public async Task<JsonResult> AendereKonnektorBezeichnung(string konnektor, string bezeichnung)
        {
            try
            {
                if (bezeichnung != null)
                {
                    // The name is stored decoded, as plain text, and HtmlText encodes it again on
                    // output.
                    bezeichnung = System.Web.HttpUtility.HtmlDecode(bezeichnung.Trim());
                    var Konnektor = await _context.Konnektor
                        .Where(k => k.Bezeichnung == konnektor)
                        .FirstOrDefaultAsync();
                    if (Konnektor != null)
                    {
                        // The connector itself is excluded, so renaming to its current name still
                        // succeeds.
                        var doubledName = await _context.Konnektor
                            .Where(k => k.KonnektorId != Konnektor.KonnektorId)
                            .Where(k => k.Bezeichnung == bezeichnung)
                            .AnyAsync();
                        if (!doubledName)
                        {
                            Konnektor.Bezeichnung = bezeichnung;
                            _context.Konnektor.Update(Konnektor);
                            await _context.SaveChangesAsync();
                            return Json(new { success = "true", newvalue = bezeichnung });
                        }
                    }
                }
            }
            catch (Exception) { }
            // A null name, an unknown connector, a duplicate name or any exception all end here as
            // "false".
            return Json(new { success = "false" });
        }
    
        public async Task<JsonResult> AddMarkToMarkstore(string Markstore, List<string> Konnektoren)
        {
            string? response = null;
            try
            {
                string benutzer = User.Identity.Name;
                var hasKonIds = await _context.KonnektorMark
                    .Where(m => m.Benutzer == benutzer)
                    .Where(m => m.MarkName == Markstore)
                    .Select(k => k.KonnektorId).Distinct().ToListAsync();
                // Names with no matching connector are silently ignored.
                var KonnektorenIds = await _context.Konnektor
                    .Where(k => Konnektoren.Contains(k.Bezeichnung))
                    .Select(k => k.KonnektorId).Distinct().ToListAsync();
                var newKonnektormarks = new List<KonnektorMark>();
                foreach(var kid in KonnektorenIds)
                {
                    var addkid = true;
                    // Ids already in this selection are skipped, so merging never creates
                    // duplicate rows.
                    foreach (int k in hasKonIds)
                    {
                        if(kid == k)
                        {
                            addkid = false;
                        }
                    }
                    if (addkid)
                    {
                        newKonnektormarks.Add( new KonnektorMark() {MarkName = Markstore, KonnektorId = kid, Benutzer=User.Identity.Name});
                    }
                }
                // Unlike MarkToMarkstore, this adds to the selection and never removes existing
                // entries.
                _context.KonnektorMark.AddRange(newKonnektormarks);
                await _context.SaveChangesAsync();
                response = "Markierungsauswahl zum Auswahlspeicher " + Markstore + " hinzugefügt.";
            }
            catch (Exception) { }
            // Response stays null when an exception occurs, which is how the caller tells failure
            // apart.
            return Json(new { response });
        }

        public async Task<JsonResult> MarkToMarkstore(string Markstore, List<string> Konnektoren)
        {
            string? select = null;
            string? response = null;
            try
            {
                string benutzer = User.Identity.Name;
                // ExecuteDeleteAsync runs at once and outside SaveChangesAsync. If a later step
                // fails, the old selection is already gone and no new one is written.
                await _context.KonnektorMark
                    .Where(m => m.Benutzer == benutzer)
                    .Where(m => m.MarkName == Markstore)
                    .ExecuteDeleteAsync(); 

                // A selection exists only as its rows. With an empty or unmatched list, the name
                // disappears from the dropdown.
                var KonnektorenIds = await _context.Konnektor
                    .Where(k => Konnektoren.Contains(k.Bezeichnung))
                    .Select(k => k.KonnektorId).Distinct().ToListAsync();
                var newKonnektormarks = new List<KonnektorMark>();
                foreach(var kid in KonnektorenIds)
                {
                    newKonnektormarks.Add( new KonnektorMark() {MarkName = Markstore, KonnektorId = kid, Benutzer=User.Identity.Name});
                }
                _context.KonnektorMark.AddRange(newKonnektormarks);
                await _context.SaveChangesAsync();
                select = await GetSelectMarks(benutzer, Markstore);
                response = "Markierungsauswahl zum Auswahlspeicher " + Markstore + " zugeordnet.";
            }
            catch (Exception) { }
            return Json(new { select, response });
        }

        public async Task<JsonResult> AddMarkstore(string Markstore, List<string> Konnektoren)
        {
            string? select = null;
            string? response = null;
            try
            {
                string benutzer = User.Identity.Name;
                bool exists = await _context.KonnektorMark
                    .Where(m => m.Benutzer == benutzer)
                    .Where(m => m.MarkName == Markstore)
                    .AnyAsync();
                // With no matching connectors nothing is written, so the selection is not kept and
                // the next call will not find it as existing.
                if (!exists)
                {
                    var KonnektorenIds = await _context.Konnektor
                        .Where(k => Konnektoren.Contains(k.Bezeichnung))
                        .Select(k => k.KonnektorId).Distinct().ToListAsync();
                    var newKonnektormarks = new List<KonnektorMark>();
                    foreach(var kid in KonnektorenIds)
                    {
                        newKonnektormarks.Add( new KonnektorMark() {MarkName = Markstore, KonnektorId = kid, Benutzer=User.Identity.Name});
                    }
                    _context.KonnektorMark.AddRange(newKonnektormarks);
                    await _context.SaveChangesAsync();
                    response = "Auswahlspeicher " + Markstore + " hinzugefügt.";
                } else {
                    response = "Auswahlspeicher " + Markstore + " existiert schon.";
                }
                select = await GetSelectMarks(benutzer, Markstore);
            }
            catch (Exception) { }
            return Json(new { select, response });
        }
        
        public async Task<JsonResult> RemoveMarkstore(string Markstore)
        {
            string? select = null;
            string? response = null;
            try
            {
                string benutzer = User.Identity.Name;
                await _context.KonnektorMark
                    .Where(m => m.Benutzer == benutzer)
                    .Where(m => m.MarkName == Markstore)
                    .ExecuteDeleteAsync();
                response = "Auswahlspeicher " + Markstore + " entfernt.";
                // Null is passed because the removed selection can no longer be preselected.
                select = await GetSelectMarks(benutzer, null);
            }
            catch (Exception) { }
            return Json(new { select, response });
        }
    
        public async Task<JsonResult> ShowZusatzInfoList(string Konnektor)
        {
            string? errormessage = null;
            string? content = null;
            try
            {
                // With a null name, both errormessage and content come back null.
                if (Konnektor != null)
                {
                    var Infolist = await _context.KonnektorAdditionalInfo
                        .Include(a => a.Konnektor)
                        .Where(a => a.Konnektor.Bezeichnung == Konnektor)
                        .OrderBy(a => a.subject)
                        .ToListAsync();
                    content = "<table class=\"table table-bordered\">";
                    content += "<thead class=\"table-header align-middle\">";
                    content += "<tr><th>Information</th><th>Inhalt</th><th class=\"text-center\">Aktion</th></tr>";
                    content += "</thead><tbody>";
                    foreach (var entry in Infolist)
                    {
                        content += $"<tr><td>{HtmlText(entry.subject)}</td><td>{HtmlText(entry.content)}</td>";
                        content += "<td class=\"text-nowrap text-end\"><button class=\"btn btn-sm btn-outline-secondary EditInfo me-2\" title=\"Eintrag editieren\"><i class=\"fa fa-edit\"></i></button>";
                        content +=  "<button class=\"DeleteInfo btn btn-sm btn-outline-danger\" title=\"Eintrag löschen\"><i class=\"fa fa-trash-can\"></i></button></td></tr>";
                    }
                    
                    content += "</tbody></table>";
                } 
            }
            catch (Exception e)
            {
                errormessage = e.Message;        
            }
            return Json(new { errormessage, content });
        }
    
        public async Task<JsonResult> SubmitAddInfoList(string Konnektor, List<string> datasets)
        {
            string? errormessage = null;
            string? content = null;
            string? tablecontent = null;
            try
            {
                int? konnektorid = await _context.Konnektor
                    .Where(kt => kt.Bezeichnung == Konnektor)
                    .Select(kt => (int?)kt.KonnektorId).FirstOrDefaultAsync();
                if(konnektorid != null)
                {
                    var currententrys = await _context.KonnektorAdditionalInfo
                        .Where(a => a.KonnektorId == konnektorid)
                        .ToListAsync();
                    var subjectBold = new List<string>();
                    var newaddinfos = new List<KonnektorAdditionalInfo>();
                    foreach(string datalist in datasets)
                    {
                        // Each dataset is "subject|content|state". Items with fewer than three
                        // fields are skipped. The state checks run in order: deleted, edited,
                        // empty subject, empty content, added, then anything else. Because they
                        // use Contains, a state holding both "deleted" and "edited" counts as
                        // deleted.
                        string[] fields = datalist.Split('|');
                        if(fields.Length > 2)
                        {
                            if(fields[2].Contains("deleted"))
                            {
                                //remove db entry
                                var entry = currententrys.Where(a => a.subject == fields[0]).FirstOrDefault();
                                if(entry != null)
                                {
                                    _context.KonnektorAdditionalInfo.Remove(entry);
                                    // The in-memory list is kept in step with the context, so
                                    // later datasets in the same request see this removal. For
                                    // example, deleting and then re-adding a subject in one
                                    // request is not flagged as a duplicate.
                                    currententrys.Remove(entry);
                                }
                                
                            } else if(fields[2].Contains("edited"))
                            {
                                //edit db entry
                                if(fields[1].Length == 0)
                                {
                                    newaddinfos.Add(new KonnektorAdditionalInfo() {subject=fields[0], content="=>leer%%%"}); 
                                } else {
                                    // First throws when no entry has this subject. The catch then
                                    // reports the message, and SaveChangesAsync is never reached,
                                    // so nothing from this request is saved.
                                    var entry = currententrys.Where(n => n.subject == fields[0]).First();
                                    entry.content = fields[1];
                                    _context.KonnektorAdditionalInfo.Update(entry);
                                    newaddinfos.Add(entry);
                                    // Subjects edited or added in this request are bold in the
                                    // definition list, and all others are shown at normal weight.
                                    subjectBold.Add(entry.subject);
                                }
                                
                            } else if(fields[0].Length == 0)
                            {
                                newaddinfos.Add(new KonnektorAdditionalInfo() {subject="=>leer%%%", content=(fields[1].Length == 0?"=>leer%%%":fields[1])}); 
                            } else if(fields[1].Length == 0)
                            {
                                if(currententrys.Where(n => n.subject == fields[0]).Any())
                                {
                                    newaddinfos.Add(new KonnektorAdditionalInfo() {subject=fields[0]+" =>doppelt%%%", content="=>leer%%%"});
                                } else {
                                    newaddinfos.Add(new KonnektorAdditionalInfo() {subject=fields[0], content="=>leer%%%"});
                                }
                            } else if(fields[2].Contains("added")) {
                                if(currententrys.Where(n => n.subject == fields[0]).Any())
                                {
                                    newaddinfos.Add(new KonnektorAdditionalInfo() {subject=fields[0]+" =>doppelt%%%", content=(fields[1].Length == 0?"=>leer%%%":fields[1])});
                                } else {
                                    //add entry to store if doesn't exist
                                    var entry= new KonnektorAdditionalInfo() {KonnektorId = (int)konnektorid, subject = fields[0], content = fields[1]};
                                    newaddinfos.Add(entry);
                                    _context.KonnektorAdditionalInfo.Add(entry);
                                    // Adding to currententrys makes a second "added" with the same
                                    // subject in this request come out as "=>doppelt".
                                    currententrys.Add(entry);
                                    subjectBold.Add(entry.subject);
                                }
                            } else {
                                // Unchanged rows are echoed back but never attached to the
                                // context, so nothing is written for them.
                                var entry = new KonnektorAdditionalInfo() {KonnektorId = (int)konnektorid, subject = fields[0], content = fields[1]};
                                newaddinfos.Add(entry);
                            }
                        }
                    }
                    // One save covers every delete, update and add collected above.
                    await _context.SaveChangesAsync();
                    content = "<table class=\"table table-bordered\">";
                    content += "<thead class=\"table-header align-middle\">";
                    content += "<tr><th>Information</th><th>Inhalt</th><th class=\"text-center\">Aktion</th></tr>";
                    content += "</thead><tbody>";
                    foreach(var item in newaddinfos)
                    {
                        // A "%%%" suffix marks a row that was rejected or left empty. It is shown
                        // with the marker stripped and without edit or delete buttons, so the user
                        // cannot act on something that was never stored.
                        if(item.subject.Contains("%%%") || item.content.Contains("%%%"))
                        {
                            content += $"<tr><td>{HtmlText(item.subject.Replace("%%%", ""))}</td><td>{HtmlText(item.content.Replace("%%%", ""))}</td>";
                            content += "<td></td></tr>";
                        } else if(!item.subject.Contains("=&gt;") && !item.content.Contains("=&gt;")) {
                            content += $"<tr><td>{HtmlText(item.subject.Replace("%%%", ""))}</td><td>{HtmlText(item.content.Replace("%%%", ""))}</td>";
                            content += "<td class=\"text-nowrap text-end\"><button class=\"btn btn-sm btn-outline-secondary EditInfo me-2\" title=\"Eintrag editieren\"><i class=\"fa fa-edit\"></i></button>";
                            content +=  "<button class=\"DeleteInfo btn btn-sm btn-outline-danger\" title=\"Eintrag löschen\"><i class=\"fa fa-trash-can\"></i></button></td></tr>";
                        }
                    }
                    content += "</tbody></table>";
                    
                    // Re-read after saving so the list shows the stored state sorted by subject,
                    // not the submitted order.
                    var orderedlist = await _context.KonnektorAdditionalInfo
                        .Where(a => a.KonnektorId == konnektorid)
                        .OrderBy(a => a.subject)
                        .ToListAsync();
                    tablecontent = "<dl>";
                    foreach(var item in orderedlist)
                    {
                        if(subjectBold.Contains(item.subject))
                        {
                            tablecontent += $"<dt>{HtmlText(item.subject)}:</dt><dd>{HtmlText(item.content)}</dd>";
                        } else {
                            tablecontent += $"<dt style=\"font-weight: normal;\">{HtmlText(item.subject)}:</dt><dd>{HtmlText(item.content)}</dd>";
                        }
                    }
                    tablecontent += "</dl>";
                } else {
                    errormessage = "Konnektor nicht gefunden!";
                }
            }
            catch (Exception e)
            {
                errormessage = e.Message;        
            }
            return Json(new { errormessage, content, tablecontent });
        }
    
        [HttpPost]
        public async Task<IActionResult> Service(bool Switch)
        {
            List<string> berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Konnektoren.Read"))
                return Forbid();

            string? targs = await Parameters.GetParameter(_context, "KonnektorProveInterval");

            // The sign of the interval is the on/off state. Positive means active, and negative
            // means paused with the magnitude kept. For example, 600 turned off becomes -600 and
            // turned back on becomes 600. Enabling from 0 sets 300. Values that are not numeric
            // are never changed.
            if(Switch)
            {
                if(int.TryParse(targs, out var pinterval)) 
                {
                    if (pinterval == 0)
                    {
                        await Parameters.SetParameter(_context, "KonnektorProveInterval", "300");
                    }
                    else if (pinterval < 0)
                    {
                        await Parameters.SetParameter(_context, "KonnektorProveInterval", (-pinterval).ToString());
                    }
                }

            } else {
                if(int.TryParse(targs, out var pinterval)) 
                {
                    // Disabling only acts on a positive value, so 0 or an already negative value
                    // stays as it is.
                    if(pinterval > 0)
                    {
                        await Parameters.SetParameter(_context, "KonnektorProveInterval", (-pinterval).ToString());
                    }
				}
            }

            // Ok is returned whether or not anything changed.
            return Ok();
        }
    }
}
