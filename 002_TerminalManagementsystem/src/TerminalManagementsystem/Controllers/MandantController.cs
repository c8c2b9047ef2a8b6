/*
 * Manages tenants (Mandanten) and their sub-tenants, and only users in the Administrator role can
 * reach it. Index loads the top-level tenants, which have ParentMandantId 0, and builds the full
 * tree below them by recursion. The add and edit actions check name uniqueness, and adding also
 * checks license limits. They then redirect back to Index with any error in the query string, and
 * Index shows it through ViewData. Deletion takes two calls: DeleteMandant returns a confirmation
 * text or a blocking reason as JSON, and DeleteConfirmed then removes the row.
 */
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TerminalManagementsystem.Controllers
{
    [Authorize(Roles = "Administrator")]
    public class MandantController : Controller
    {
        private readonly TMSContext _context;
        private readonly IConfiguration _configuration;

        public MandantController(TMSContext context, IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
        }

        /// <summary>
        /// Gibt die Gruppen des aktuellen Benutzers zurück
        /// </summary>
        /// <param name="user">aktueller Benutzer</param>
        /// <returns>Alle Gruppen des aktuellen Benutzers</returns>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            MasterData md = new MasterData(_context);
            List<string> berechtigungen = await md.getGrantedFunctionList(user);

            return berechtigungen;
        }

        /// <summary>
        /// Wraps each given tenant with its whole sub-tree built by GetSubmandant.
        /// </summary>
        private async Task<List<SubMandant>> GetSubmandantKHG(List<Mandant> mandanten)
        {
            var subs = new List<SubMandant>();

            foreach (var mandant in mandanten)
            {
                subs.Add(new SubMandant
                {
                    mandant = mandant,
                    subMandanten = await GetSubmandant(mandant)
                });
            }

            return subs;
        }

        /// <summary>
        /// Depth-first recursion that runs one database query per node, so a tree of n tenants
        /// costs n queries. It ends at tenants with no children, which return an empty list.
        /// </summary>
        private async Task<List<SubMandant>> GetSubmandant(Mandant mn)
        {
            var mands = await _context.Mandant
                 .Where(m => m.ParentMandantId == mn.MandantId).ToListAsync();
            
            var subs = new List<SubMandant>();
            foreach (var mandant in mands)
            {
                subs.Add(new SubMandant
                {
                    mandant = mandant,
                    subMandanten = await GetSubmandant(mandant)
                });
            }
            return subs;
        }

        public async Task<IActionResult> Index(string Errormessage)
        {
           var Mandanten = await _context.Mandant
                .Where(m => m.ParentMandantId == 0).ToListAsync();
            
            // A tenant with no sub-tenants still appears, with an empty subMandanten list.
            List<SubMandant> submandanten = await GetSubmandantKHG(Mandanten); 
            
            ViewData["Errormessage"] = Errormessage;
            ViewBag.Mandanten = true;
            ViewBag.Benutzerverwaltung = true;
            ViewBag.Berechtigung = await getBerechtigungen(this.User?.Identity?.Name);
            return View(submandanten);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> AddMandant(int MandantId, string Mandant, string Kontakt)
        {
            // Uniqueness is checked in memory against every tenant name, at all levels, not only
            // against siblings.
            List<string> mantenlist = await _context.Mandant.Select(m => m.Mandantenname).ToListAsync();
            string errormessage = null;
            if (mantenlist.Contains(Mandant))
            {
                errormessage = "Der Mandantenname existiert schon für einen anderen Mandanten. Bitte vergeben Sie einen anderen.";
            }
            else if (Mandant == null)
            {
                errormessage = "Geben Sie einen Mandantennamen an.";
            }
            else
            {
                (int minAnzahl, int maxAnzahl) = 
                    await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, 
                        MandantId == 0 ? "Mandant" : "Submandant");

                bool licenced = true;

                if (MandantId == 0)
                {
                    int anzahlMandanten = await _context.Mandant.Where(m => m.ParentMandantId == 0).CountAsync();
                    // maxAnzahl is the hard limit and minAnzahl only triggers a warning. For
                    // example, with min 5 and max 10: at 7 existing tenants the warning is set but
                    // the tenant is still created, and at 10 creation is refused.
                    if (anzahlMandanten >= maxAnzahl)
                    {
                        errormessage = "Maximale Anzahl der Mandanten gemäß Lizenz erreicht. " +
                                       "Es können keine Mandanten mehr erstellt werden. " +
                                       "Bitte erweitern Sie das entsprechende Lizenzpaket.";
                        licenced = false;
                    }
                    else
                    {
                        if (anzahlMandanten >= minAnzahl)
                        {
                            errormessage = "Maximale Anzahl der Mandanten gemäß Lizenz erreicht. " +
                                           "Bitte erweitern Sie das entsprechende Lizenzpaket.";
                        }
                    }
                }
                else
                {
                    // Counts sub-tenants across all parents, so the license limit applies
                    // globally, not per parent tenant.
                    int anzahlSubmandanten = await _context.Mandant.Where(m => m.ParentMandantId != 0).CountAsync();
                    if (anzahlSubmandanten >= maxAnzahl)
                    {
                        errormessage = "Maximale Anzahl der Submandanten gemäß Lizenz erreicht. " +
                                       "Es können keine Submandanten mehr erstellt werden. " +
                                       "Bitte erweitern Sie das entsprechende Lizenzpaket.";
                        licenced = false;
                    }
                    else
                    {
                        if (anzahlSubmandanten >= minAnzahl)
                        {
                            errormessage = "Maximale Anzahl der Submandanten gemäß Lizenz erreicht. " +
                                           "Bitte erweitern Sie das entsprechende Lizenzpaket.";
                        }
                    }
                }

                // A warning text may still be set at this point, so a successful insert can
                // redirect to Index with an errormessage.
                if (licenced)
                {
                    TerminalManagementsystem.Models.Mandant mn = new TerminalManagementsystem.Models.Mandant { ParentMandantId = MandantId, Mandantenname = Mandant, Kontakt = Kontakt };
                    _context.Add(mn);
                    await _context.SaveChangesAsync();
                }
            }

            return RedirectToAction(nameof(Index), new { Errormessage = errormessage });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> EditMandant(int MandantId, string Mandant, string Kontakt)
        {
            // The tenant's own row is excluded, so saving it under its unchanged name is not
            // reported as a duplicate.
            List<string> mantenlist = await _context.Mandant.Where(m => m.MandantId != MandantId).Select(m => m.Mandantenname).ToListAsync();
            string errormessage = null;
            if (mantenlist.Contains(Mandant))
            {
                errormessage = "Der Mandantenname existiert schon für einen anderen Mandanten. Bitte vergeben Sie einen anderen.";
            }
            else if (Mandant == null)
            {
                errormessage = "Geben Sie einen Mandantennamen an.";
            }
            else
            {
                var mantentoupdate = await _context.Mandant
                    .FirstOrDefaultAsync(m => m.MandantId == MandantId);

                // An unknown MandantId is skipped silently and redirects with no error.
                if (mantentoupdate != null)
                {
                    mantentoupdate.Mandantenname = Mandant;
                    mantentoupdate.Kontakt = Kontakt;
                    _context.Update(mantentoupdate);
                    await _context.SaveChangesAsync();
                }
            }
            return RedirectToAction(nameof(Index), new { Errormessage = errormessage });
        }

        /// <summary>
        /// Returns the confirmation text together with the first blocking reason found, checked in
        /// this order: sub-tenant, user, card terminal. If the ID is not found, both fields are
        /// null.
        /// </summary>
        public async Task<JsonResult> DeleteMandant(int? id)
        {
            string message = null;
            string errormessage = null;
            var mandant = await _context.Mandant
                .FirstOrDefaultAsync(m => m.MandantId == id);
            if (mandant != null)
            {
                message = $"Wollen Sie den Mandanten \"{mandant.Mandantenname}\" löschen?";

                // Finding one child is enough to block deletion, so FirstOrDefault is used instead
                // of loading all children.
                var submandant = await _context.Mandant
                    .FirstOrDefaultAsync(m => m.ParentMandantId == mandant.MandantId);

                if (submandant != null)
                {
                    errormessage = $"Es existiert mindestens ein Submandant (MandantId='{submandant.MandantId}') zu diesem Mandanten. Löschung daher nicht möglich.";
                }
                else
                {
                    var benutzer = await _context.Benutzer
                        .FirstOrDefaultAsync(b => b.MandantId == mandant.MandantId);

                    if (benutzer != null)
                    {
                        errormessage = $"Es existiert mindestens ein Benutzer (Benutzername='{benutzer.Benutzername}') zu diesem Mandanten. Löschung daher nicht möglich.";
                    }
                    else
                    {
                        // Any card terminal assigned to this tenant blocks deletion.
                        var kms = await _context.Kartenterminal
                            .Where(k => k.MandantId == id)
                            .AnyAsync();
                        if (kms)
                        {
                            errormessage = $"Der Mandant wird schon im KMS verwendet und kann daher nicht gelöscht werden.";
                        }
                    }
                }                
            }

            return Json(new { message, errormessage });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(int MandantId)
        {
            // FindAsync can return an entity already tracked by the context without querying the
            // database.
            var mandant = await _context.Mandant.FindAsync(MandantId);
            if (mandant != null)
            {
                _context.Mandant.Remove(mandant);
                await _context.SaveChangesAsync();
            }

            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Synchronous query, comparing the given name against every tenant name.
        /// </summary>
        private bool MandantennameExists(string mandantenname)
        {
            return _context.Mandant.Any(e => e.Mandantenname == mandantenname);
        }

        /// <summary>
        /// Synchronous existence check by primary key.
        /// </summary>
        private bool MandantExists(int id)
        {
            return _context.Mandant.Any(e => e.MandantId == id);
        }
    }
}
