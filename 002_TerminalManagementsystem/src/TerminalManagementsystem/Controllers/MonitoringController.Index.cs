/*
 * Builds the monitoring overview page for event actions. A license check and a permission check
 * come first. The code then loads the event actions of the user's mandants and narrows them with
 * filter values kept in cookies. For each remaining action it works out the last result, failure
 * share and trend from the history table, then sorts by a column also kept in a cookie. It fills
 * ViewData and ViewBag with select lists, service status, refresh interval and group options for
 * the view. Each filter step replaces the in-memory list, so later steps only see what earlier
 * ones kept.
 */
using LizenzServer.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController : Controller
    {
        // GET: Monitoring
        public async Task<IActionResult> Index(bool? FromMenu, string? Message, string? Errormessage, string? Mandant, string? Ereignis, string? ShowNOK, string? ShowAktiv, string? Gruppe, string? sortedColumn, string? sortedSequence)
        {
            // When both bounds of the Monitoring package license are zero, the package counts as
            // unlicensed. The user goes to Home before any cookie is written or any permission is
            // checked.
            var minmax = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Monitoring");
            var min = minmax.Item1;
            var max = minmax.Item2;
            if ((min == 0) && (max == 0))
            {
                return RedirectToAction("Index", "Home");
            }

            // From the menu, the incoming filter parameters are replaced by the values stored in
            // cookies. In every case the current values are then written back, so the next menu
            // visit repeats the last filter choice.
            if (FromMenu == true)
            {
                Mandant = Cookies.Get(Request, "TMSMonitorMandant");
                Ereignis = Cookies.Get(Request, "TMSMonitorEreignis");
                Gruppe = Cookies.Get(Request, "TMSMonitorGruppe");
                ShowNOK = Cookies.Get(Request, "TMSMonitorShowNOK");
                ShowAktiv = Cookies.Get(Request, "TMSMonitorShowAktiv");
            }
            Cookies.Set(Response, "TMSMonitorMandant", Mandant);
            Cookies.Set(Response, "TMSMonitorEreignis", Ereignis);
            Cookies.Set(Response, "TMSMonitorGruppe", Gruppe);
            Cookies.Set(Response, "TMSMonitorShowNOK", ShowNOK);
            Cookies.Set(Response, "TMSMonitorShowAktiv", ShowAktiv);

            // The permission check runs after the filter cookies have been written, so a user sent
            // to the login page still receives them.
            var berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            if (!berechtigungen.Contains("Monitoring.Read"))
            {
                return RedirectToAction("Login", "Benutzer");
            }
            ViewBag.Berechtigung = berechtigungen;
            var mandanten = await GetMandants();

            // min and max are reused for the Konnektor package. Their values here also decide the
            // branch near the end of the method, which deletes or offers connector data.
            minmax = await JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");
            min = minmax.Item1;
            max = minmax.Item2;
            List<Ereignisaktion> ereignisAktionen;
            List<Ereignis> ereignisse;

            // && binds tighter than ||, so connector events are hidden when the Konnektor package
            // is unlicensed or when the user lacks Konnektoren.Read. Both the action list and the
            // event list for the dropdown then exclude Typ "Konnektor".
            if ((min == 0) && (max == 0) || (!berechtigungen.Contains("Konnektoren.Read")))
            {
                ereignisAktionen = await _context.Ereignisaktion
                    .Include(e => e.Ereignis)
                    .Include(e => e.Mandant)
                    .Include(e => e.Gruppe)
                    .Where(e => mandanten.Contains(e.Mandant) && e.Ereignis.Typ != "Konnektor")
                    .OrderBy(e => e.Aktionsname)
                    .ToListAsync();
                ereignisse = await _context.Ereignis.Where(e => e.Typ != "Konnektor").OrderBy(e => e.Ereignisname).ToListAsync();
            }
            else
            {
                ereignisAktionen = await _context.Ereignisaktion
                    .Include(e => e.Ereignis)
                    .Include(e => e.Mandant)
                    .Include(e => e.Gruppe)
                    .Where(e => mandanten.Contains(e.Mandant))
                    .OrderBy(e => e.Aktionsname)
                    .ToListAsync();
                ereignisse = await _context.Ereignis.OrderBy(e => e.Ereignisname).ToListAsync();
            }

            ViewData["Mandantwahl"] = Mandant;
            // The mandant choice list is built from all accessible mandants before the mandant
            // filter below narrows the actions, so the user can always switch to another mandant.
            ViewData["Mandant"] = new SelectList(mandanten.Select(m => m.Mandantenname).Distinct().OrderBy(m => m).ToList(), Mandant);
            if (Mandant != null)
            {
                List<int> mds = new List<int>();
                // The selected mandant's id and the ids returned by ErhalteSubMandantenListe form
                // the allowed set. Choosing a parent mandant therefore also shows the actions of
                // its sub-mandants.
                var mandId = mandanten.Where(m => m.Mandantenname == Mandant).Select(m => m.MandantId).FirstOrDefault();
                if (mandId != null)
                {
                    mds.Add(mandId);
                    mds = await ErhalteSubMandantenListe(mds, mandId);
                    ereignisAktionen = ereignisAktionen.Where(m => mds.Contains(m.Mandant.MandantId)).ToList();
                }
            }

            ViewData["Ereigniswahl"] = Ereignis;
            // The event choices are taken from the actions after the mandant filter but before the
            // event filter. Only events that occur under the chosen mandant are offered, and the
            // current event choice does not shrink its own list.
            ViewData["Ereignis"] = new SelectList(ereignisAktionen.Select(e => e.Ereignis.Ereignisname).Distinct().OrderBy(e => e).ToList(), Ereignis);
            ViewData["EreignisAktionen"] = new SelectList(ereignisAktionen.Select(e => e.EreignisaktionId).Distinct().OrderBy(e => e).ToList());
            if (Ereignis != null)
            {
                ereignisAktionen = ereignisAktionen.Where(e => e.Ereignis.Ereignisname == Ereignis).ToList();
            }

            ViewData["Gruppenwahl"] = Gruppe;
            if (Gruppe != null)
            {
                // The first group with the given name is looked up. Only actions whose GruppeId
                // equals that group's id stay in the list.
                var detectedGruppe = await _context.Gruppe
                    .Where(g => g.Gruppenname == Gruppe)
                    .FirstOrDefaultAsync();

                ereignisAktionen = ereignisAktionen
                    .Where(e => e.GruppeId == detectedGruppe?.GruppeId)
                    .ToList();
            }

            ViewData["ShowAktiv"] = ShowAktiv;
            // Checkbox values arrive as "on". Any other value, including null, leaves this filter
            // switched off.
            if (ShowAktiv == "on")
            {
                ereignisAktionen = ereignisAktionen.Where(e => e.Aktiv).ToList();
            }

            ViewData["ShowNOK"] = ShowNOK;
            // Keeps only actions whose last error time is later than their last execution.
            // Example: execution at 10:00 and error at 10:05 is kept; an error at 09:00 is
            // dropped; an action with either time missing is dropped.
            if (ShowNOK == "on")
            {
                ereignisAktionen = ereignisAktionen
                    .Where(e => e.LastExecution.HasValue && (e.LastExecutionErrorTime.HasValue)
                        && DateTime.Compare((DateTime)e.LastExecution, (DateTime)e.LastExecutionErrorTime) < 0).ToList();
            }

            // 1. IDs der Ereignisse finden, die Skripte benötigen
            var skriptEreignisIds = await _context.Ereignisparameter
                .Where(ep => ep.Parametername == "ConfigurationScriptName")
                .Select(ep => ep.EreignisId)
                .ToListAsync();

            // 2. Eigene Skriptnamen laden
            var eigeneSkriptnamen = await _context.Konfiguration
                .Where(k => k.Benutzer == User.Identity.Name)
                .Select(k => k.Scriptname)
                .Distinct()
                .ToListAsync();

            // 3. Im Speicher filtern
            ereignisAktionen = ereignisAktionen.Where(e =>
                !skriptEreignisIds.Contains(e.EreignisId) ||
                string.IsNullOrEmpty(e.Parameterwert) ||
                eigeneSkriptnamen.Contains(e.Parameterwert)
            ).ToList();

            var ereignisMonitor = new List<EreignisMonitor>();

            // The history rows for all remaining actions are fetched in one query. Only the three
            // fields used below are projected, and AsNoTracking is used because nothing is saved.
            var actionIds = ereignisAktionen.Select(e => e.EreignisaktionId).ToList();
            var logs = await _context.Ereignishistorie
                .AsNoTracking()
                .Where(h => actionIds.Contains(h.EreignisaktionId))
                .Select(h => new Ereignishistorie
                {
                    EreignishistorieId = h.EreignishistorieId,
                    EreignisaktionId = h.EreignisaktionId,
                    Fehlerstatus = h.Fehlerstatus
                })
                .ToListAsync();

            // Rows are grouped per action and sorted by descending history id inside each group.
            // The loop relies on index 0 being the newest entry.
            var logsLookup = logs
                .GroupBy(x => x.EreignisaktionId)
                .ToDictionary(g => g.Key, g => g.OrderByDescending(x => x.EreignishistorieId).ToList());

            var mandantenCache = new Dictionary<int, string>();
            foreach (var ereignis in ereignisAktionen)
            {
                // Actions without any history keep "Unknown", a failure share of 0 and a trend of
                // 0.
                string lastRes = "Unknown";
                int partOfNok = 0;
                int tendenz = 0;
                if (logsLookup.TryGetValue(ereignis.EreignisaktionId, out var individualLogs) && individualLogs.Count > 0)
                {
                    var ereignishistorien = individualLogs;
                    var gesamt = ereignishistorien.Count;
                    var nok = 0;
                    foreach (var eh in ereignishistorien)
                    {
                        if (eh.Fehlerstatus != "OK")
                        {
                            nok = nok + 1;
                        }
                    }
                    // Any status other than exactly "OK" counts as a failure. Integer division
                    // truncates, so 1 failure out of 3 entries gives 33. gesamt is never zero here
                    // because of the Count > 0 check.
                    partOfNok = (nok * 100) / gesamt;

                    // Da die Liste nun im Speicher sortiert ist, ist der erste Eintrag der neueste
                    var letzterEintrag = ereignishistorien[0];

                    lastRes = (letzterEintrag.Fehlerstatus == "OK") ? "OK" : "NOK";

                    // The latest entry decides the sign. Latest OK gives 0 with no failures in the
                    // history, otherwise -1. Latest failed gives 0 when all entries failed,
                    // otherwise 1. Example: newest first NOK, OK, OK, OK gives 25 percent and
                    // trend 1.
                    tendenz = (letzterEintrag.Fehlerstatus == "OK") ? ((partOfNok == 0) ? 0 : -1) : ((partOfNok == 100) ? 0 : 1);
                }

                // The hierarchy text is computed once per MandantId and reused for every later
                // action of the same mandant.
                if (!mandantenCache.TryGetValue(ereignis.MandantId, out var mandantenhierarchie))
                {
                    mandantenhierarchie = await getMandantenHierarchie(ereignis.MandantId, mandanten);
                    mandantenCache[ereignis.MandantId] = mandantenhierarchie;
                }

                ereignisMonitor.Add(new EreignisMonitor
                {
                    Ereignisaktion = ereignis,
                    LetztesErgebnis = lastRes,
                    AnteilNOK = partOfNok,
                    Tendenz = tendenz,
                    Mandantenhierarchie = mandantenhierarchie
                });
            }

            // Without a sort parameter, the last sort is read from a cookie stored as
            // "column|sequence", the format written further down.
            if (sortedColumn == null)
            {
                var sorting = Cookies.Get(Request, "TMSMonitoringSorting");
                if (sorting != null)
                {
                    var ss = sorting.Split('|');
                    sortedColumn = ss[0];
                    sortedSequence = ss[1];
                }
            }

            // A missing or unknown column falls to the default branch, which sorts by Aktionsname
            // ascending. Any sequence other than "sorted-desc" sorts ascending.
            switch (sortedColumn)
            {
                case "Aktionsname":
                    if (sortedSequence == "sorted-desc")
                    {
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.Ereignisaktion.Aktionsname).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.Ereignisaktion.Aktionsname).ToList();
                    }
                    break;
                case "Ereignis":
                    if (sortedSequence == "sorted-desc")
                    {
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.Ereignisaktion.Ereignis.Ereignisname).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.Ereignisaktion.Ereignis.Ereignisname).ToList();
                    }
                    break;
                case "Mandantenhierarchie":
                    if (sortedSequence == "sorted-desc")
                    {
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.Mandantenhierarchie).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.Mandantenhierarchie).ToList();
                    }
                    break;
                case "Gruppenname":
                    if (sortedSequence == "sorted-desc")
                    {
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.Ereignisaktion.Gruppe.Gruppenname).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.Ereignisaktion.Gruppe.Gruppenname).ToList();
                    }
                    break;
                case "LastExecution":
                    if (sortedSequence == "sorted-desc")
                    {
                        // The execution times are nullable. In ascending order, actions without a
                        // value come first.
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.Ereignisaktion.LastExecution).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.Ereignisaktion.LastExecution).ToList();
                    }
                    break;
                case "LastExecutionErrorTime":
                    if (sortedSequence == "sorted-desc")
                    {
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.Ereignisaktion.LastExecutionErrorTime).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.Ereignisaktion.LastExecutionErrorTime).ToList();
                    }
                    break;
                case "LetztesErgebnis":
                    if (sortedSequence == "sorted-desc")
                    {
                        // This is a plain string sort, so ascending order is NOK, OK, Unknown.
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.LetztesErgebnis).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.LetztesErgebnis).ToList();
                    }
                    break;
                case "AnteilNOK":
                    if (sortedSequence == "sorted-desc")
                    {
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.AnteilNOK).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.AnteilNOK).ToList();
                    }
                    break;
                case "LastExecutionDuration":
                    if (sortedSequence == "sorted-desc")
                    {
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.Ereignisaktion.LastExecutionDuration).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.Ereignisaktion.LastExecutionDuration).ToList();
                    }
                    break;
                case "NextExecution":
                    if (sortedSequence == "sorted-desc")
                    {
                        ereignisMonitor = ereignisMonitor.OrderByDescending(b => b.Ereignisaktion.NextExecution).ToList();
                    }
                    else
                    {
                        ereignisMonitor = ereignisMonitor.OrderBy(b => b.Ereignisaktion.NextExecution).ToList();
                    }
                    break;
                default:
                    ereignisMonitor = ereignisMonitor.OrderBy(b => b.Ereignisaktion.Aktionsname).ToList();
                    // The default branch sets a valid column and sequence, so the cookie and the
                    // view receive a usable pair even after bad input.
                    sortedColumn = "Aktionsname";
                    sortedSequence = "sorted-asc";
                    break;
            }
            // Written after the switch so the stored value is the one actually applied, including
            // the default.
            Cookies.Set(Response, "TMSMonitoringSorting", sortedColumn + "|" + sortedSequence);

            //Service-Status
            var processStatus = await Parameters.GetParameter(_context, "MonitoringServiceProcessStatus");
            // The service counts as started when its status text contains "start" in any letter
            // case.
            ViewBag.EventProcessStarted = processStatus.ToLower().Contains("start");
            ViewBag.EventProcessStatus = processStatus;
            ViewBag.sortedColumn = sortedColumn;
            ViewBag.sortedSequence = sortedSequence;

            ViewBag.Monitoring = true;
            ViewBag.Monitor = true;
            ViewBag.Broadview = true;

            ViewData["Message"] = Message;
            ViewData["Errormessage"] = Errormessage;

            string timetochecklocal = "30";
            var timetocheck = await Parameters.GetParameter(_context, "MonitoringRefreshInSec", timetochecklocal, timetochecklocal);
            timetochecklocal = timetocheck;
            // The interval comes in seconds and the view needs milliseconds. 30 becomes 30000. A
            // value of "0" is replaced by 86400 seconds, giving 86400000. int.Parse throws on a
            // non-numeric parameter value.
            ViewBag.MonitorRefreshInSec = int.Parse((timetochecklocal == "0") ? "86400" : timetochecklocal) * 1000;

            ViewData["Gesamtberichtsanzahl"] = await _context.Ereignisgesamtbericht.CountAsync();
            // The selected mandant's id preselects the entry in the MandantId/Mandantenname list.
            // Without a selection, FirstOrDefault yields the type's default.
            var mandantId = mandanten.Where(m => m.Mandantenname == Mandant).Select(m => m.MandantId).FirstOrDefault();
            ViewData["Mandanten"] = new SelectList(mandanten, "MandantId", "Mandantenname", mandantId);

            // ereignisse is ordered by name, so the alphabetically first event becomes the
            // preselected one. Its description and first parameter are preloaded below.
            var standardEreignis = ereignisse.FirstOrDefault();

            // Groups are deduplicated by id through vorhandeneGruppenIds. Card terminal groups are
            // added first, so a group linked to both card terminals and connectors is typed
            // "Kartenterminal".
            var kartenterminalGroups = await GetKartenterminalGroupsBasedOnMandantIds(mandanten);
            var alleGruppen = new List<Gruppe>();
            var vorhandeneGruppenIds = new HashSet<int>();
            foreach (var kg in kartenterminalGroups)
            {
                if (!vorhandeneGruppenIds.Contains(kg.Gruppe.GruppeId))
                {
                    alleGruppen.Add(new Gruppe { GruppeId = kg.GruppeId, Gruppenname = kg.Gruppe.Gruppenname, Gruppentyp = "Kartenterminal" });
                    vorhandeneGruppenIds.Add(kg.Gruppe.GruppeId);
                }
            }

            // min and max still hold the Konnektor license here. Without that license, inactive
            // connector actions are removed from the database on each page load, and this query is
            // not limited to the user's mandants. With the license, connector groups are offered
            // only to users with Konnektoren.Read.
            if ((min == 0) && (max == 0))
            {
                var eas = await _context.Ereignisaktion
                   .Include(e => e.Ereignis)
                   .Where(e => (e.Aktiv == false) && (e.Ereignis.Typ == "Konnektor"))
                   .OrderBy(e => e.NextExecution)
                   .ToListAsync();

                if (eas.Any())
                {
                    _context.Ereignisaktion.RemoveRange(eas);
                    await _context.SaveChangesAsync();
                }
            }
            else
            {
                if (berechtigungen.Contains("Konnektoren.Read"))
                {
                    var konnektorGroups = await _context.KonnektorGruppe
                        .Include(kg => kg.Gruppe)
                        .ToListAsync();

                    foreach (var kg in konnektorGroups)
                    {
                        // Prüfen, ob der Gruppe schon von Kartenterminals hinzugefügt wurde
                        if (!vorhandeneGruppenIds.Contains(kg.Gruppe.GruppeId))
                        {
                            alleGruppen.Add(new Gruppe { GruppeId = kg.GruppeId, Gruppenname = kg.Gruppe.Gruppenname, Gruppentyp = "Konnektor" });
                            vorhandeneGruppenIds.Add(kg.Gruppe.GruppeId);
                        }
                    }
                }
            }

            // The group dropdown shows names only. ViewData["Gruppen"] additionally carries each
            // group's type for the view.
            ViewData["Gruppe"] = new SelectList(alleGruppen.OrderBy(g => g.Gruppenname).Select(g => g.Gruppenname).ToList(), Gruppe);
            ViewData["Gruppen"] = alleGruppen.OrderBy(g => g.Gruppenname).ToList();
            // "Typ" is passed as the data group field, so the event options are grouped by event
            // type, with the default event preselected.
            ViewData["Ereignisse"] = new SelectList(ereignisse, "EreignisId", "Ereignisname", standardEreignis?.EreignisId, "Typ");
            ViewData["StandardBeschreibung"] = standardEreignis?.Beschreibung ?? string.Empty;

            if (standardEreignis is not null)
            {
                var standardEreignisId = standardEreignis.EreignisId;
                // Only the first parameter row of the default event is loaded. When it is the
                // script parameter, the current user's distinct script names are supplied as
                // choices.
                var ep = await _context.Ereignisparameter
                    .Include(e => e.Ereignis)
                    .FirstOrDefaultAsync(e => e.EreignisId == standardEreignisId);

                if (ep is not null)
                {
                    ViewData["Ereignisparameter"] = ep;
                    if (ep.Parametername == "ConfigurationScriptName")
                    {
                        ViewData["ConfigurationScripts"] = await _context.Konfiguration
                            .Where(k => k.Benutzer == User.Identity.Name)
                            .Select(k => k.Scriptname)
                            .Distinct()
                            .OrderBy(s => s)
                            .ToListAsync();
                    }
                }
            }
            return View(ereignisMonitor);
        }
    }
}
