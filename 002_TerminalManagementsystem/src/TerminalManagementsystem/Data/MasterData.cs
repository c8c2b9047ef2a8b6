/*
 * Reads role-based permissions and writes event records through one shared TMSContext. The
 * permission lookup goes from user name to role, from role to permission IDs, and from those IDs
 * to permission rows. Event writing inserts or updates an Ereignis matched by name, optionally
 * with one attached Ereignisparameter, and saves after each step.
 */
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data
{
    public class MasterData
    {
        /// <summary>
        /// Supplied by the constructor and used for every query and save; this class never creates
        /// or disposes it.
        /// </summary>
        private TMSContext _context;

        public MasterData(TMSContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns entries shaped "Funktionsname.Funktion": Funktionsname "Terminal" with Funktion
        /// "Edit" gives "Terminal.Edit". A null user or any missing link in the chain yields an
        /// empty list, never null.
        /// </summary>
        public async Task<List<string>> getGrantedFunctionList(string user)
        {
            List<string> list = new List<string>();

            if (user != null)
            {
                // Only the first user with this name counts; with no match, FirstOrDefaultAsync
                // gives null for the nullable RolleId, which skips the remaining queries.
                int? roleId = await _context.Benutzer.Where(b => b.Benutzername == user).Select(r => r.RolleId).FirstOrDefaultAsync();

                if (roleId != null)
                {
                    List<int> berechtigungIds = await _context.RollenBerechtigung.Where(r => r.RolleId == roleId).Select(b => b.BerechtigungId).ToListAsync();


                    // The ID list is passed into the query, so EF Core filters on the database
                    // with an IN condition instead of loading every permission.
                    list = await _context.Berechtigung.Where(b => berechtigungIds.Contains(b.BerechtigungId))
                        .Select(f => $"{f.Funktionsname}.{f.Funktion}").ToListAsync();
                }
            }

            return list;
        }

        /// <summary>
        /// Keys events by Ereignisname: an existing event has Typ and Beschreibung overwritten,
        /// otherwise a new one is created. Passing no parameter leaves any stored parameters
        /// untouched.
        /// </summary>
        public async Task insertEvent(string ereignisname, string ereignistyp, string description, Ereignisparameter? ereignisparameter = null)
        {
            var e = await _context.Ereignis.Where(f => f.Ereignisname == ereignisname).FirstOrDefaultAsync();
            Ereignis? ereignis = e;

            if (ereignis == null)
            {
                ereignis = new Ereignis()
                {
                    Ereignisname = ereignisname,
                    Typ = ereignistyp,
                    Beschreibung = description
                };
                _context.Ereignis.Add(ereignis);
                // Saved before the parameter is attached, so ereignis.EreignisId holds the value
                // assigned by this save. Each SaveChangesAsync commits separately, so a later
                // failure still leaves the event row stored.
                await _context.SaveChangesAsync();

                if (ereignisparameter != null)
                {
                    ereignisparameter.EreignisId = ereignis.EreignisId;
                    _context.Ereignisparameter.Add(ereignisparameter);
                    await _context.SaveChangesAsync();
                }
            }
            else
            {
                ereignis.Beschreibung = description;
                ereignis.Typ = ereignistyp;
                _context.Ereignis.Update(ereignis);
                await _context.SaveChangesAsync();

                if (ereignisparameter != null)
                {
                    // Only the first parameter row of this event is matched; if several exist, the
                    // others stay as they are.
                    var par = await _context.Ereignisparameter.Where(p => p.EreignisId == ereignis.EreignisId)
                        .FirstOrDefaultAsync();
                    Ereignisparameter? existingparameter = par;

                    if (existingparameter == null)
                    {
                        ereignisparameter.EreignisId = ereignis.EreignisId;
                        _context.Ereignisparameter.Add(ereignisparameter);
                        await _context.SaveChangesAsync();
                    }
                    else
                    {
                        // Copies the fields onto the tracked row instead of attaching the caller's
                        // object, so the stored row keeps its own key and EreignisId.
                        existingparameter.Parameterdefault = ereignisparameter.Parameterdefault;
                        existingparameter.Parametername = ereignisparameter.Parametername;
                        existingparameter.KurzeBeschreibung = ereignisparameter.KurzeBeschreibung;
                        existingparameter.Beschreibung = ereignisparameter.Beschreibung;
                        existingparameter.Parametertyp = ereignisparameter.Parametertyp;
                        _context.Ereignisparameter.Update(existingparameter);
                        await _context.SaveChangesAsync();
                    }
                }
            }
        }
    }
}
