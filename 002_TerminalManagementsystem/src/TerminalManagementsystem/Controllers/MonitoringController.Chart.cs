/*
 * Builds the monitoring chart page from aggregated event reports (Ereignisgesamtbericht). It first
 * checks the Monitoring license and the Monitoring.Read permission. It then restores or stores the
 * filter choices in cookies, loads the reports for the user's tenants and narrows them by group,
 * active state, NOK, script name, event and tenant. The remaining reports become aligned JSON
 * series and labels, a time-range title, a chart height and dropdown lists for the view.
 * Konnektor-type events and Konnektor groups are included only when the Konnektor license and
 * Konnektoren.Read are both present.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;


namespace TerminalManagementsystem.Controllers
{
    public partial class MonitoringController : Controller
    {

        /// <summary>
        /// Zeigt einen Chart im Monitorung an 
        /// </summary>
        /// <returns>View</returns>
        public async Task<ActionResult> ChartAsync(bool? FromMenu, string Mandant, string Ereignis, string ShowNOK, string ShowAktiv, string Gruppe)
        {
            (int min, int max) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Monitoring");
            // Both license parameters being zero means the Monitoring package is missing, so the
            // action redirects before touching cookies or data.
            if (min == 0 && max == 0)
            {
				return RedirectToAction("Index", "Home");
            }
			// On a menu visit the arguments are replaced by the stored cookie values; either way
			// the cookies are rewritten afterwards, so the next menu visit reuses the current
			// selection.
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
			List<string>? berechtigungen = await getBerechtigungen(User?.Identity?.Name);
            // The permission check runs after the cookies are already written, so even a
            // redirected request updates them.
            if (!berechtigungen.Contains("Monitoring.Read"))
            {
                return RedirectToAction("Login", "Benutzer");
            }

            ViewBag.Berechtigung = berechtigungen;
            List<Mandant> mandanten = await GetMandants();
            (min, max) = await LizenzServer.Data.JWTLizenz.PackageLicenseParameter(_configuration, _context, "Konnektor");
            List<Ereignisgesamtbericht> gesamtberichte;
            // From here min and max hold the Konnektor license values, which also gate the
            // Konnektor group list further down; && binds tighter than ||, so either a missing
            // license or a missing permission hides events of type Konnektor.
            if (min == 0 && max == 0 || !berechtigungen.Contains("Konnektoren.Read"))
            {
				gesamtberichte = await _context.Ereignisgesamtbericht.Include(b => b.Ereignisaktion).Include(b => b.Ereignisaktion.Ereignis).Include(b => b.Ereignisaktion.Mandant).Include(b => b.Ereignisaktion.Gruppe).Where(b => (mandanten.Contains(b.Ereignisaktion.Mandant) && (b.Ereignisaktion.Ereignis.Typ != "Konnektor"))).OrderByDescending(e => e.AnzahlAktionen).ToListAsync();
			}
            else
            {
				gesamtberichte = await _context.Ereignisgesamtbericht.Include(b => b.Ereignisaktion).Include(b => b.Ereignisaktion.Ereignis).Include(b => b.Ereignisaktion.Mandant).Include(b => b.Ereignisaktion.Gruppe).Where(b => (mandanten.Contains(b.Ereignisaktion.Mandant))).OrderByDescending(e => e.AnzahlAktionen).ToListAsync();
			}
            ViewData["Gruppenwahl"] = Gruppe;
            if (Gruppe != null)
            {
                // If no group has this name, detectedGruppe is null and the predicate drops every
                // report, which leaves an empty chart.
                Gruppe? detectedGruppe = await _context.Gruppe.Where(g => g.Gruppenname == Gruppe).FirstOrDefaultAsync();
                gesamtberichte = gesamtberichte.Where(e => (detectedGruppe != null && e.Ereignisaktion.GruppeId == detectedGruppe.GruppeId)).ToList();
            }
            ViewData["ShowAktiv"] = ShowAktiv;
            // The checkbox filters act only on the value "on"; null or any other value leaves the
            // list unchanged.
            if (ShowAktiv == "on")
            {
                gesamtberichte = gesamtberichte.Where(e => (e.Ereignisaktion.Aktiv == true)).ToList();
            }
            ViewData["ShowNOK"] = ShowNOK;
            if (ShowNOK == "on")
            {
                gesamtberichte = gesamtberichte.Where(e => (e.AnzahlAktionenNOK > 0)).ToList();
            }

            // Skriptname-Filter: eigene Ereignisse ausblenden die für fremde Skripte ausgelöst wurden
            List<int> skriptEreignisIdsChart = await _context.Ereignisparameter
                .Where(ep => ep.Parametername == "ConfigurationScriptName")
                .Select(ep => ep.EreignisId)
                .ToListAsync();
            List<string?> eigeneSkriptnamenChart = await _context.Konfiguration
                .Where(k => k.Benutzer == User.Identity.Name)
                .Select(k => k.Scriptname)
                .Distinct()
                .ToListAsync();
            // A report is kept if its event has no ConfigurationScriptName parameter, its action's
            // Parameterwert is empty, or that value is one of the current user's script names. For
            // example, Parameterwert "A" with user scripts {"B"} is dropped.
            gesamtberichte = gesamtberichte.Where(b =>
                !skriptEreignisIdsChart.Contains(b.Ereignisaktion.EreignisId) ||
                string.IsNullOrEmpty(b.Ereignisaktion.Parameterwert) ||
                eigeneSkriptnamenChart.Contains(b.Ereignisaktion.Parameterwert)).ToList();

            ViewData["Ereigniswahl"] = Ereignis;
            // The event dropdown is built before the event and tenant filters run, so it still
            // offers every event left after the earlier filters, not only the selected one.
            ViewData["Ereignis"] = new SelectList(gesamtberichte.Select(e => e.Ereignisaktion.Ereignis.Ereignisname).Distinct().OrderBy(e=>e).ToList(), Ereignis);
			if (Ereignis != null)
			{
				gesamtberichte = gesamtberichte.Where(e => (e.Ereignisaktion.Ereignis.Ereignisname == Ereignis)).ToList();
			}
			ViewData["Mandantwahl"] = Mandant;
			// The tenant dropdown lists all tenants from GetMandants, whatever reports remain.
			ViewData["Mandant"] = new SelectList(mandanten.Select(m => m.Mandantenname).Distinct().OrderBy(m => m).ToList(), Mandant);
			if (Mandant != null)
			{
				gesamtberichte = gesamtberichte.Where(m => (m.Ereignisaktion.Mandant.Mandantenname == Mandant)).ToList();
			}

			List<int> datapoints = new List<int>();
			List<int> datapointsnok = new List<int>();
			List<string> calendarLabels = new List<string>();
			// von starts at the current time and bis at DateTime's default minimum, so the loop
			// finds the earliest ZeitVon and the latest ZeitBis; with no reports the title spans
			// from now to 01.01.0001 00:00.
			DateTime von = DateTime.Now;
			DateTime bis = new DateTime();
			// Each report fills the same index in all three lists, so bar i pairs its OK count,
			// NOK count and action name. With AnzahlAktionen 10 and AnzahlAktionenNOK 3 the values
			// are 7 and 3; with ShowNOK on, the OK series is 0 so only NOK bars show.
			foreach (var e in gesamtberichte)
			{
				if (ShowNOK == "on")
				{
					datapoints.Add(0);
				}
				else
				{
					datapoints.Add(e.AnzahlAktionen - e.AnzahlAktionenNOK);
				}
				datapointsnok.Add(e.AnzahlAktionenNOK);
				calendarLabels.Add(e.Ereignisaktion.Aktionsname);
				if (von.CompareTo(e.ZeitVon) > 0)
				{
					von = e.ZeitVon;
				}
				if (bis.CompareTo(e.ZeitBis) < 0)
				{
					bis = e.ZeitBis;
				}
			}


			if (gesamtberichte.Count > 0)
            {
				// The chart height grows by 50 per bar; 4 reports give 100 + 200 = 300.
				ViewData["ChartHeight"] = 100+(gesamtberichte.Count * 50);
			}
			else
            {
				ViewData["ChartHeight"] = 100;
			}
			ViewData["DataPoints"] = JsonSerializer.Serialize(datapoints);
			ViewData["DataPointsNOK"] = JsonSerializer.Serialize(datapointsnok);
			ViewData["Labels"] = JsonSerializer.Serialize(calendarLabels);
            ViewData["Titel"] =$"Diagramm Ereignisgesamtbericht vom {von.ToString("dd.MM.yyyy HH:mm")} bis zum {bis.ToString("dd.MM.yyyy HH:mm")}";
			ViewBag.Monitoring = true;
			ViewBag.GesamtberichtDiagramm = true;
            List<KartenterminalGruppe> gruppenEinerMandanten = await GetKartenterminalGroupsBasedOnMandantIds(mandanten);
			// Gruppen sammeln, die Kartenterminals enthalten
			var alleGruppen = new List<Gruppe>();
			var vorhandeneGruppenIds = new HashSet<int>();
			// The HashSet keeps each group id once, and Kartenterminal groups are added first, so
			// a group also linked to a Konnektor keeps the type "Kartenterminal".
			foreach (var kg in gruppenEinerMandanten)
			{
			if (!vorhandeneGruppenIds.Contains(kg.Gruppe.GruppeId))
			{
				alleGruppen.Add(new Gruppe { GruppeId = kg.GruppeId, Gruppenname = kg.Gruppe.Gruppenname, Gruppentyp = "Kartenterminal" });
				vorhandeneGruppenIds.Add(kg.Gruppe.GruppeId);
			}
			}

			// Nur wenn Lizenz vorhanden und Berechtigung "Konnektoren.Read" vorhanden ist, Gruppen mit Konnektoren anzeigen
			if (min > 0 && max > 0 && berechtigungen.Contains("Konnektoren.Read"))
			{
			// Konnektor groups are read from all KonnektorGruppe rows, without selecting by
			// tenant.
			var konnektorGruppen = await _context.KonnektorGruppe
						.Include(kg => kg.Gruppe)
						.ToListAsync();
			foreach (var kg in konnektorGruppen)
			{
				if (!vorhandeneGruppenIds.Contains(kg.Gruppe.GruppeId))
				{
					alleGruppen.Add(new Gruppe { GruppeId = kg.GruppeId, Gruppenname = kg.Gruppe.Gruppenname, Gruppentyp = "Konnektor" });
					vorhandeneGruppenIds.Add(kg.Gruppe.GruppeId);
				}
			}
			}

			var gruppenEinerMandantenSorted = alleGruppen.OrderBy(g => g.Gruppenname).ToList();


			ViewData["Gruppe"] = new SelectList(gruppenEinerMandantenSorted.Select(g => g.Gruppenname).ToList(), Gruppe);

			string defaultMinutes = "30";
            // The fallback "30" is passed for both defaults. The value is used as seconds and
            // multiplied by 1000 for milliseconds: "30" gives 30000, and "0" becomes 86400
            // seconds. A non-numeric parameter makes int.Parse throw.
            string refeshInMin = await Parameters.GetParameter(_context, "MonitoringRefreshInSec",defaultMinutes, defaultMinutes);
            defaultMinutes = refeshInMin;
            ViewData["MonitorRefreshInSec"] = (int.Parse((defaultMinutes == "0") ? "86400" : defaultMinutes) * 1000);
			return View();

        }
    }
}
