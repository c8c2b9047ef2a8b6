/*
 * Builds the overall monitoring report: it loads report entries for event actions within the
 * user's clients (Mandanten), narrows them step by step with the chosen filters, sorts them and
 * hands them to the view with the dropdown data. Filter values arrive as query parameters or, when
 * opened from the menu, from cookies, and are always written back to cookies so the next menu
 * visit restores them. The sort choice is kept in its own cookie in the form "Column|Sequence".
 * Two license packages and two permissions decide access: Monitoring gates the whole page, while
 * Konnektor together with "Konnektoren.Read" decides whether Konnektor events and Konnektor groups
 * appear.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    [Authorize]
    public partial class MonitoringController : Controller
    {
        public async Task<IActionResult> GesamtBericht(bool? FromMenu, string Message, string Errormessage, string Mandant, string Ereignis, string ShowNOK, string ShowAktiv, string Gruppe, string sortedColumn, string sortedSequence, [FromQuery] List<int>? markierteEreignisaktionen)
        {
            // Asks the license server for the Monitoring package limits; min and max are reused
            // further down for the Konnektor package, so the Monitoring values only matter for the
            // check right below.
            var (min, max) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Monitoring");

            // Both limits being zero means the package is not licensed, so the page is never
            // built.
            if (min == 0 && max == 0) return RedirectToAction("Index", "Home");

            //Aus Menü aufgerufen?
            if (FromMenu == true)
            {
                // A menu call ignores the passed filter values and restores the last ones from
                // cookies.
                Mandant = TerminalManagementsystem.Data.Cookies.Get(Request, "TMSMonitorMandant");
                Ereignis = TerminalManagementsystem.Data.Cookies.Get(Request, "TMSMonitorEreignis");
                Gruppe = TerminalManagementsystem.Data.Cookies.Get(Request, "TMSMonitorGruppe");
                ShowNOK = TerminalManagementsystem.Data.Cookies.Get(Request, "TMSMonitorShowNOK");
                ShowAktiv = TerminalManagementsystem.Data.Cookies.Get(Request, "TMSMonitorShowAktiv");
            }

            // Writing the cookies on every call, including nulls, keeps the cookie state equal to
            // the filters actually used for this request.
            TerminalManagementsystem.Data.Cookies.Set(Response, "TMSMonitorMandant", Mandant);
            TerminalManagementsystem.Data.Cookies.Set(Response, "TMSMonitorEreignis", Ereignis);
            TerminalManagementsystem.Data.Cookies.Set(Response, "TMSMonitorGruppe", Gruppe);
            TerminalManagementsystem.Data.Cookies.Set(Response, "TMSMonitorShowNOK", ShowNOK);
            TerminalManagementsystem.Data.Cookies.Set(Response, "TMSMonitorShowAktiv", ShowAktiv);

            var berechtigungen = await getBerechtigungen(this.User?.Identity?.Name).ConfigureAwait(false);

            // Without "Monitoring.Read" the user is sent to the login page rather than shown an
            // error.
            if (!berechtigungen.Contains("Monitoring.Read")) return RedirectToAction("Login", "Benutzer");

            ViewBag.Berechtigung = berechtigungen;


            // The user's clients form the outer scope: no entry outside this list is ever loaded.
            var mandanten = await GetMandants();

            (min, max) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");

            List<Ereignisgesamtbericht> gesamtberichte;

            // Since && binds tighter than ||, this reads as "Konnektor unlicensed, or no
            // Konnektoren.Read permission"; either case drops events of type "Konnektor" already
            // in the database query.
            if (min == 0 && max == 0 || !berechtigungen.Contains("Konnektoren.Read"))
            {
                gesamtberichte = await _context.Ereignisgesamtbericht
                    .Include(b => b.Ereignisaktion)
                    .Include(b => b.Ereignisaktion.Ereignis)
                    .Include(b => b.Ereignisaktion.Mandant)
                    .Include(b => b.Ereignisaktion.Gruppe)
                    .Where(b => mandanten.Contains(b.Ereignisaktion.Mandant) && b.Ereignisaktion.Ereignis.Typ != "Konnektor")
                    .OrderBy(e => e.Ereignisaktion.Aktionsname)
                    .ToListAsync();
            }
            else
            {
                gesamtberichte = await _context.Ereignisgesamtbericht
                    .Include(b => b.Ereignisaktion)
                    .Include(b => b.Ereignisaktion.Ereignis)
                    .Include(b => b.Ereignisaktion.Mandant)
                    .Include(b => b.Ereignisaktion.Gruppe)
                    .Where(b => mandanten.Contains(b.Ereignisaktion.Mandant))
                    .OrderBy(e => e.Ereignisaktion.Aktionsname)
                    .ToListAsync();
            }

            // An explicit selection of event action ids narrows the list only when it is
            // non-empty; a missing or empty list keeps all entries.
            if (markierteEreignisaktionen != null && markierteEreignisaktionen.Any())
            {
                gesamtberichte = gesamtberichte
                    .Where(e => markierteEreignisaktionen.Contains(e.Ereignisaktion.EreignisaktionId))
                    .ToList();
            }

            ViewData["Gruppenwahl"] = Gruppe;

            if (Gruppe is not null)
            {
                // The group is resolved by name, and entries are matched on its id; when no group
                // has that name, detectedGruppe is null and the comparison runs against null.
                Gruppe? detectedGruppe = await _context.Gruppe.Where(g => g.Gruppenname == Gruppe).FirstOrDefaultAsync();
                gesamtberichte = gesamtberichte.Where(e => e.Ereignisaktion.GruppeId == detectedGruppe?.GruppeId).ToList();
            }

            ViewData["ShowAktiv"] = ShowAktiv;
            // "on" is the value a checked HTML checkbox submits; any other value leaves the list
            // unfiltered.
            if (ShowAktiv == "on") gesamtberichte = gesamtberichte.Where(e => e.Ereignisaktion.Aktiv).ToList();

            ViewData["ShowNOK"] = ShowNOK;
            if (ShowNOK == "on") gesamtberichte = gesamtberichte.Where(e => e.AnzahlAktionenNOK > 0).ToList();

            // Events that carry a "ConfigurationScriptName" parameter are script-based; their ids
            // are used below to hide scripts that belong to other users.
            var skriptEreignisIdsBericht = await _context.Ereignisparameter
                .Where(ep => ep.Parametername == "ConfigurationScriptName")
                .Select(ep => ep.EreignisId)
                .ToListAsync();

            var eigeneSkriptnamenBericht = await _context.Konfiguration
                .Where(k => k.Benutzer == User.Identity.Name)
                .Select(k => k.Scriptname)
                .Distinct()
                .ToListAsync();

            // An entry is kept when its event is not script-based, when its action has no
            // parameter value, or when that value is one of the current user's own script names.
            // For example, an action with Parameterwert "X" on a script event is kept only if the
            // user has a Konfiguration row with Scriptname "X".
            gesamtberichte = gesamtberichte.Where(b => 
                !skriptEreignisIdsBericht.Contains(b.Ereignisaktion.EreignisId) ||
                string.IsNullOrEmpty(b.Ereignisaktion.Parameterwert) ||
                eigeneSkriptnamenBericht.Contains(b.Ereignisaktion.Parameterwert)).ToList();

            ViewData["Ereigniswahl"] = Ereignis;
            // The event dropdown is filled before the event filter is applied, so picking one
            // event still lists every other event left after the earlier filters.
            ViewData["Ereignis"] = new SelectList(gesamtberichte.Select(e => e.Ereignisaktion.Ereignis.Ereignisname)
                .Distinct().OrderBy(e => e).ToList(), Ereignis);

            if (Ereignis is not null)
            {
                gesamtberichte = gesamtberichte.Where(e => e.Ereignisaktion.Ereignis.Ereignisname == Ereignis).ToList();
            }

            ViewData["Mandantwahl"] = Mandant;
            // The client dropdown lists all accessible clients, not only those with entries, with
            // the current choice preselected.
            ViewData["Mandant"] = new SelectList(mandanten.Select(m => m.Mandantenname).Distinct().OrderBy(m => m).ToList(), Mandant);

            if (Mandant is not null)
            {
                List<int> mandantIds = new List<int>();

                // The chosen client name is turned into its id, which seeds the id list passed to
                // ErhalteSubMandantenListe; the returned list replaces it and decides which
                // entries stay.
                int? MandantId = mandanten.Where(m => m.Mandantenname == Mandant).Select(m => m.MandantId).FirstOrDefault();

                if (MandantId.HasValue)
                {
                    mandantIds.Add(MandantId.Value);
                    var relevanteMandantenIds = await ErhalteSubMandantenListe(mandantIds, MandantId.Value);
                    mandantIds = relevanteMandantenIds;
                    gesamtberichte = gesamtberichte.Where(m => mandantIds.Contains(m.Ereignisaktion.Mandant.MandantId)).ToList();
                }
            }

            if (sortedColumn is null)
            {
                // With no sort requested, the last sort saved in the cookie is reused, e.g.
                // "ZeitVon|sorted-desc" gives column "ZeitVon" and sequence "sorted-desc".
                string? cookie = TerminalManagementsystem.Data.Cookies.Get(Request, "TMSGesamtBerichtSorting");

                if (cookie is not null)
                {
                    string[] cookiewerte = cookie.Split("|");
                    sortedColumn = cookiewerte[0];
                    sortedSequence = cookiewerte[1];
                }
            }

            // Any sequence other than "sorted-desc" sorts ascending.
            switch (sortedColumn)
            {
                case "Aktionsname":
                    if (sortedSequence == "sorted-desc")
                        gesamtberichte = gesamtberichte.OrderByDescending(b => b.Ereignisaktion.Aktionsname).ToList();
                    else
                        gesamtberichte = gesamtberichte.OrderBy(b => b.Ereignisaktion.Aktionsname).ToList();
                    break;
                case "Ereignis":
                    if (sortedSequence == "sorted-desc")
                        gesamtberichte = gesamtberichte.OrderByDescending(b => b.Ereignisaktion.Ereignis.Ereignisname).ToList();
                    else
                        gesamtberichte = gesamtberichte.OrderBy(b => b.Ereignisaktion.Ereignis.Ereignisname).ToList();
                    break;
                case "Mandantenname":
                    if (sortedSequence == "sorted-desc")
                        gesamtberichte = gesamtberichte.OrderByDescending(b => b.Ereignisaktion.Mandant.Mandantenname).ToList();
                    else
                        gesamtberichte = gesamtberichte.OrderBy(b => b.Ereignisaktion.Mandant.Mandantenname).ToList();
                    break;
                case "Gruppenname":
                    if (sortedSequence == "sorted-desc")
                        gesamtberichte = gesamtberichte.OrderByDescending(b => b.Ereignisaktion.Gruppe.Gruppenname).ToList();
                    else
                        gesamtberichte = gesamtberichte.OrderBy(b => b.Ereignisaktion.Gruppe.Gruppenname).ToList();
                    break;
                case "AktiveTage":
                    if (sortedSequence == "sorted-desc")
                        gesamtberichte = gesamtberichte.OrderByDescending(b => b.AktiveTage).ToList();
                    else
                        gesamtberichte = gesamtberichte.OrderBy(b => b.AktiveTage).ToList();
                    break;
                case "ZeitVon":
                    if (sortedSequence == "sorted-desc")
                        gesamtberichte = gesamtberichte.OrderByDescending(b => b.ZeitVon).ToList();
                    else
                        gesamtberichte = gesamtberichte.OrderBy(b => b.ZeitVon).ToList();
                    break;
                case "ZeitBis":
                    if (sortedSequence == "sorted-desc")
                        gesamtberichte = gesamtberichte.OrderByDescending(b => b.ZeitBis).ToList();
                    else
                        gesamtberichte = gesamtberichte.OrderBy(b => b.ZeitBis).ToList();
                    break;
                case "AnzahlAktionen":
                    if (sortedSequence == "sorted-desc")
                        gesamtberichte = gesamtberichte.OrderByDescending(b => b.AnzahlAktionen).ToList();
                    else
                        gesamtberichte = gesamtberichte.OrderBy(b => b.AnzahlAktionen).ToList();
                    break;
                case "AnzahlAktionenNOK":
                    if (sortedSequence == "sorted-desc")
                        gesamtberichte = gesamtberichte.OrderByDescending(b => b.AnzahlAktionenNOK).ToList();
                    else
                        gesamtberichte = gesamtberichte.OrderBy(b => b.AnzahlAktionenNOK).ToList();
                    break;
                // A null or unknown column falls back to Aktionsname ascending and overwrites both
                // values, so the cookie and the view only ever receive a known column.
                default:
                    gesamtberichte = gesamtberichte.OrderBy(b => b.Ereignisaktion.Aktionsname).ToList();
                    sortedColumn = "Aktionsname";
                    sortedSequence = "sorted-asc";
                    break;
            }

            // Stored so that later calls without sort parameters keep this order.
            TerminalManagementsystem.Data.Cookies.Set(Response, "TMSGesamtBerichtSorting", sortedColumn + "|" + sortedSequence);

            string standardwert = "30";
            // The refresh interval in seconds comes from a stored parameter, with "30" as the
            // default.
            string sMonitoringRefreshInSec = await TerminalManagementsystem.Data.Parameters.GetParameter(_context, "MonitoringRefreshInSec", standardwert, standardwert);
            standardwert = sMonitoringRefreshInSec;

            // "0" is turned into 86400 seconds, i.e. one refresh per day, and the result is
            // converted to milliseconds: "30" gives 30000, "0" gives 86400000.
            ViewBag.MonitorRefreshInSec = (Int32.Parse(standardwert == "0" ? "86400" : standardwert)) * 1000;

            ViewBag.Monitoring = true;
            ViewBag.GesamtberichtTabelle = true;

            ViewBag.sortedColumn = sortedColumn;
            ViewBag.sortedSequence = sortedSequence;

            ViewBag.Broadview = true;

            // AktiveTage is filled from the DaysOfWeek string of each action; entries without an
            // action or without DaysOfWeek keep whatever AktiveTage they already had.
            foreach (var item in gesamtberichte)
            {
                if (item.Ereignisaktion != null && item.Ereignisaktion.DaysOfWeek != null)
                {
                    string aktiveTage = GetActiveDaysFromBinaryString(item.Ereignisaktion.DaysOfWeek);
                    item.AktiveTage = aktiveTage;
                }
            }

            // The group dropdown is built from card terminal groups of the accessible clients,
            // then Konnektor groups; the HashSet keeps each group id once, so a group found in
            // both sources stays typed "Kartenterminal".
            var relevanteKartenterminalGruppen = await GetKartenterminalGroupsBasedOnMandantIds(mandanten);
            var relevanteGroups = new List<Gruppe>();

            var vorhandeneGruppenIds = new HashSet<int>();
            foreach (var gruppe in relevanteKartenterminalGruppen)
            {
                if (!vorhandeneGruppenIds.Contains(gruppe.Gruppe.GruppeId))
                {
                    relevanteGroups.Add(new Gruppe { GruppeId = gruppe.GruppeId, Gruppenname = gruppe.Gruppe.Gruppenname, Gruppentyp="Kartenterminal" });
                    vorhandeneGruppenIds.Add(gruppe.Gruppe.GruppeId);
                }
            }

            // Here min and max still hold the Konnektor package limits, so Konnektor groups are
            // offered only under the same license and permission as Konnektor events.
            if (min > 0 && max > 0 && berechtigungen.Contains("Konnektoren.Read"))
            {
                // All KonnektorGruppe rows are loaded without any client restriction.
                var relevanteKonnektorGruppen = await _context.KonnektorGruppe
                    .Include(kg => kg.Gruppe)
                    .ToListAsync();

                foreach (var gruppe in relevanteKonnektorGruppen)
                {
                    if (!vorhandeneGruppenIds.Contains(gruppe.Gruppe.GruppeId))
                    {
                        relevanteGroups.Add(new Gruppe { GruppeId = gruppe.GruppeId, Gruppenname = gruppe.Gruppe.Gruppenname, Gruppentyp = "Konnektor" });
                        vorhandeneGruppenIds.Add(gruppe.Gruppe.GruppeId);
                    }
                }
            }

            // The dropdown shows group names in alphabetical order, with the current group name
            // preselected.
            var gruppenSortiert = relevanteGroups.OrderBy(g => g.Gruppenname).ToList();

            ViewData["Gruppe"] = new SelectList(gruppenSortiert.Select(g => g.Gruppenname).ToList(), Gruppe);
            ViewData["Message"] = Message;
            ViewData["Errormessage"] = Errormessage;

            // The view receives the list after every filter and the sort, along with the ViewBag
            // and ViewData values set above.
            return View(gesamtberichte);
        }
    }
}
