/*
 * Serves the read side of the monitoring page and calculates run times. Details renders one action
 * as an HTML definition list wrapped in JSON, and ResetHistory deletes that action's history
 * entries. CreateAsync fills the main monitoring view, and GetNextExecution computes the next run
 * time for the form from the daily window and the active weekdays. Permission strings from
 * getBerechtigungen decide who may read the page and who may delete history. The remaining methods
 * are helpers: one collects card terminal groups for a set of clients, one converts a time of day
 * into slider minutes, and one finds the next free minute in a window.
 */
using Microsoft.AspNetCore.Mvc;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Net;

namespace TerminalManagementsystem.Controllers
{
	public partial class MonitoringController : Controller
	{
        [HttpGet]
        public async Task<JsonResult> Details(int id)
		{
			// This text is returned as the content when no action with that id exists. Otherwise
			// it is replaced by the markup.
			string value = "Ereignisaktion nicht gefunden!";
			Ereignisaktion? ereignisaktion = await _context.Ereignisaktion.Include(e => e.Ereignis).Include(e => e.Mandant).Include(e => e.Gruppe).Where(e => e.EreignisaktionId == id).FirstOrDefaultAsync();
			if (ereignisaktion != null)
			{
				value = "";
				DateTime? firstDate = null;
				// The entries are counted first. The earliest timestamp is queried only when
				// entries exist, so the minimum is always taken over a non-empty set.
				int historyCnt = (await _context.Ereignishistorie.Where(e => e.EreignisaktionId == ereignisaktion.EreignisaktionId).CountAsync());
				if (historyCnt > 0)
				{
					firstDate = await _context.Ereignishistorie.Where(e => e.EreignisaktionId == ereignisaktion.EreignisaktionId).MinAsync(e => e.Timestamp);
				}
				value = "<div>";
				value += "<dl class=\"row\">";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("Aktionsname")}</dt>";
				value += $"<dd class=\"col-6 Aktionsname\">{WebUtility.HtmlEncode(ereignisaktion.Aktionsname)}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignis>("Ereignisname")}</dt>";
				value += $"<dd class=\"col-6\">{WebUtility.HtmlEncode(ereignisaktion.Ereignis.Ereignisname)}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignis>("Beschreibung")}</dt>";
				value += $"<dd class=\"col-6\">{WebUtility.HtmlEncode(ereignisaktion.Ereignis.Beschreibung)}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Mandant>("Mandantenname")}</dt>";
				value += $"<dd class=\"col-6\">{WebUtility.HtmlEncode(ereignisaktion.Mandant.Mandantenname)}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Gruppe>("Gruppenname")}</dt>";
				value += $"<dd class=\"col-6\">{WebUtility.HtmlEncode(ereignisaktion.Gruppe.Gruppenname)}</dd>";
				if (ereignisaktion.Ereignis != null)
				{
					var ereignisparameter = await _context.Ereignisparameter.Include(e => e.Ereignis).Where(e => e.EreignisId == ereignisaktion.EreignisId).FirstOrDefaultAsync();
					if (ereignisparameter != null)
					{
						value += $"<dt class=\"col-6\">{WebUtility.HtmlEncode(ereignisparameter.KurzeBeschreibung)}</dt>";
						// A parameter of type "Aktiv" is shown as Aktiv or Inaktiv. Every other
						// value is followed by its Parametertyp, which acts as a unit.
						if (ereignisparameter.Parametertyp == "Aktiv")
						{
							value += $"<dd class=\"col-6\">{((ereignisaktion.Parameterwert == "true") ? "Aktiv" : "Inaktiv")}</dd>";
						}
						else
						{
							value += $"<dd class=\"col-6\">{WebUtility.HtmlEncode(ereignisaktion.Parameterwert)} {WebUtility.HtmlEncode(ereignisparameter.Parametertyp)}</dd>";
						}
					}
				}
				value += "<dt class=\"col-6\">Mandantenhierarchie</dt>";
				// getMandantenHierarchie is called with the action's client and null, and its
				// result is inserted as it comes back.
				value += $"<dd class=\"col-6\">{await getMandantenHierarchie(ereignisaktion.Mandant.MandantId, null)}</dd>";
				// GetActiveDaysFromBinaryString turns the seven-character day flags into readable
				// text for the list.
				string activeDaysFromBinaryString = GetActiveDaysFromBinaryString(ereignisaktion.DaysOfWeek);
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("DaysOfWeek")}</dt>";
				value += $"<dd class=\"col-6\">{activeDaysFromBinaryString}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("ExecutionPeriodInMin")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.ExecutionPeriodInMin}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("WarningPeriodInMin")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.WarningPeriodInMin}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("LastExecutionDuration")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.LastExecutionDuration}</dd>";
				value += $"<dd class=\"col-12\"><hr/></dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("WindowOfDayStart")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.WindowOfDayStart}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("WindowOfDayEnd")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.WindowOfDayEnd}</dd>";
				value += $"<dd class=\"col-12\"><hr/></dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("LastExecution")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.LastExecution}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("NextExecution")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.NextExecution}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("LastWarning")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.LastWarning}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("NextWarning")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.NextWarning}</dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("LastExecutionErrorTime")}</dt>";
				value += $"<dd class=\"col-6\">{ereignisaktion.LastExecutionErrorTime}</dd>";
				value += $"<dd class=\"col-12\"><hr/></dd>";
				value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("Aktiv")}</dt>";
				// Aktiv is shown as one of two HTML character entities instead of text.
				value += $"<dd class=\"col-6\">{(ereignisaktion.Aktiv ? "&#x2714;" : "&#11093;")}</dd>";
				if (ereignisaktion.Emails != null)
				{
					value += $"<dt class=\"col-6\">{AttributeGetter.DisplayName<Ereignisaktion>("Emails")}</dt>";
					value += $"<dd class=\"col-6\">{WebUtility.HtmlEncode(ereignisaktion.Emails)}</dd>";
				}
				// The history block and the delete button appear only when history exists. The
				// button also requires Monitoring.Delete, the same permission ResetHistory checks.
				if (historyCnt > 0)
				{
					value += $"<dd class=\"col-12 history\"><hr/></dd>";
					value += $"<dt class=\"col-6 history\">Erster Historieneintrag</dt>";
					value += $"<dd class=\"col-6 history\">{(firstDate.HasValue ? firstDate.Value.ToString("dd.MM.yyyy HH:mm:ss") : "-")}</dd>";
					value += "<dt class=\"col-6 history\">Anzahl Historieneinträge</dt>";
					value += $"<dd class=\"col-6 history\">{historyCnt}</dd>";
					var berechtigungen = await getBerechtigungen(this.User?.Identity?.Name);
					if (berechtigungen.Contains("Monitoring.Delete"))
					{
						value += $"<dt class=\"col-6 history\"></dt>";
						value += $"<dd class=\"col-3 history\"><input type=\"button\" class=\"resetHistory btn btn-sm btn-outline-danger shadow\" data-id=\"{ereignisaktion.EreignisaktionId}\" value=\"Historieneinträge löschen\"/></dd>";
					}
				}
				value += "</dl>";
				value += "</div>";
			}
			return Json(new { content = value });
		}

		[HttpPost]
		public async Task<JsonResult> ResetHistory(int ereignisid)
		{
			bool ret = false; 
			var berechtigungen = await getBerechtigungen(this.User?.Identity?.Name);
			if (!berechtigungen.Contains("Monitoring.Delete"))
			{
				return Json(new { success = ret });
			}
			// All history rows of the action are loaded and removed in one SaveChangesAsync call.
			var hlist = await _context.Ereignishistorie.Where(e => e.EreignisaktionId == ereignisid).ToListAsync();
			if (hlist.Count > 0)
			{
				_context.Ereignishistorie.RemoveRange(hlist);
				await _context.SaveChangesAsync();
				ret = true;
			}
			return Json(new { success = ret });
		}

		/// <summary>
		/// Works in two queries. The first collects the SICCT names of all card terminals that
		/// belong to the given clients. The second returns the terminal groups whose terminal has
		/// one of those names, with terminal and group loaded. An empty client list yields no names
		/// and so no groups.
		/// </summary>
		public async Task<List<KartenterminalGruppe>> GetKartenterminalGroupsBasedOnMandantIds(List<TerminalManagementsystem.Models.Mandant> mandantIds)
		{
			var cardterminalsContainingMandantIds = await _context.Kartenterminal
			.Where(c => mandantIds.Select(m => m.MandantId).Contains(c.MandantId))
			.OrderBy(c => c.SICCTName).Select(c => c.SICCTName).ToListAsync();

			return await _context.KartenterminalGruppe.Include(kg => kg.Kartenterminal)
			.Include(kg => kg.Gruppe).Where(g => cardterminalsContainingMandantIds
			.Contains(g.Kartenterminal.SICCTName)).OrderBy(g => g).ToListAsync();
		}

		/// <summary>
		/// Renders the main monitoring view. Without Monitoring.Read the user is sent to the login
		/// page. The incoming filter values are passed back through ViewData, so the dropdowns keep
		/// the current selection.
		/// </summary>
		public async Task<IActionResult> CreateAsync(string Ereignis, string Mandant, string ShowNOK, string ShowAktiv)
        {
			var berechtigungen = await getBerechtigungen(this.User?.Identity?.Name);
			if (!berechtigungen.Contains("Monitoring.Read"))
			{
				return RedirectToAction("Login", "Benutzer");
			}
			ViewBag.Berechtigung = berechtigungen;

			var mandants = await GetMandants();
			// The client dropdown lists names, not ids, sorted alphabetically, with the posted
			// Mandant preselected.
			ViewData["Mandant"] = new SelectList(mandants.Select((m) => m.Mandantenname).OrderBy((m) => m).ToList(), Mandant);
			var gruppe = await _context.Gruppe.ToListAsync();
			SelectList gruppenliste = new SelectList(gruppe, "GruppeId", "Gruppenname");
			ViewData["KartenterminalGruppe"] = gruppenliste;
			ViewData["Ereignis"] = new SelectList(_context.Ereignis.Select(e => e.Ereignisname).OrderBy(e => e).ToList(), Ereignis);
			var ereignisInfos = await _context.Ereignis.OrderBy(e => e.Ereignisname).ToListAsync();
			ViewData["Ereignisinfo"] = ereignisInfos;
			ViewData["Mandantwahl"] = Mandant;
			ViewData["Ereigniswahl"] = Ereignis;
			ViewData["ShowNOK"] = ShowNOK;
			ViewData["ShowAktiv"] = ShowAktiv;
			return View();
		}

		public async Task<IActionResult> GetKartenterminalGruppe(int? refId)
		{
			// FindAsync looks the group up by primary key. A missing id answers 404.
			var kartenterminalGruppe = await _context.KartenterminalGruppe.FindAsync(refId);

			if (kartenterminalGruppe == null)
			{
				return NotFound();
			}
			return Json(kartenterminalGruppe);
		}

		/// <summary>
		/// Computes a proposed next run from the posted window and weekday flags, without saving.
		/// The result is returned as a full value and as separate date and time strings for the two
		/// form inputs.
		/// </summary>
		[HttpPost]
		public async Task<JsonResult> GetNextExecution([Bind("EreignisaktionId, EreignisId, MandantId, GruppeId, Aktionsname,ExecutionPeriodInMin,WarningPeriodInMin,NextExecution,WindowOfDayStart,WindowOfDayEnd,Emails,DaysOfWeek,Aktiv")] Ereignisaktion ereignisaktion)
		{
			// The calculation starts at midnight today. The two window checks below then move this
			// start to the window's start time, today or tomorrow.
			ereignisaktion.NextExecution = DateTime.Today;
			if (ereignisaktion.WindowOfDayStart > ereignisaktion.NextExecution.TimeOfDay
				&& (ereignisaktion.WindowOfDayStart <= ereignisaktion.WindowOfDayEnd || ereignisaktion.NextExecution.TimeOfDay > ereignisaktion.WindowOfDayEnd))
			{
				ereignisaktion.NextExecution = ereignisaktion.NextExecution.Date + ereignisaktion.WindowOfDayStart;
			}
			if (ereignisaktion.WindowOfDayEnd < ereignisaktion.NextExecution.TimeOfDay
				&& ereignisaktion.WindowOfDayStart <= ereignisaktion.WindowOfDayEnd)
			{
				ereignisaktion.NextExecution = ereignisaktion.NextExecution.Date.AddDays(1) + ereignisaktion.WindowOfDayStart;
			}
			bool bargeloff = false;
			if (ereignisaktion.DaysOfWeek != null && ereignisaktion.DaysOfWeek.Length > 6)
			{
				int dayCounter = 0;
				// The index ((int)DayOfWeek + 6) % 7 maps Monday to 0 and Sunday to 6, matching
				// the Monday-first flags. Example: a Sunday gives (0 + 6) % 7 = 6. At most seven
				// steps move the date to the next day flagged '1', and the time of day is kept.
				while (dayCounter++ < 7 && ereignisaktion.DaysOfWeek.Length > ((((int)ereignisaktion.NextExecution.DayOfWeek) + 6) % 7) && ereignisaktion.DaysOfWeek[((((int)ereignisaktion.NextExecution.DayOfWeek) + 6) % 7)] != '1')
				{
					ereignisaktion.NextExecution = ereignisaktion.NextExecution.AddDays(1);
					bargeloff = true;
				}
			}
			// When the date was moved, the start time set above stands. When today is an active
			// day, the time is taken from the current clock.
			if (!bargeloff)
			{
				// Example: window 08:00 to 17:00 at 10:15:40 gives 10:16 today. At 17:30 it gives
				// 08:00 with moveToNextDay set, so the date becomes tomorrow.
				var (nextTime, moveToNextDay) = NextTimeInWindow(DateTime.Now.TimeOfDay, ereignisaktion.WindowOfDayStart, ereignisaktion.WindowOfDayEnd);
				ereignisaktion.NextExecution = ereignisaktion.NextExecution.Date + nextTime;
				var dateTime = ereignisaktion.NextExecution.Date + nextTime;
				if (moveToNextDay)
				{
					dateTime = dateTime.AddDays(1);
				}
				if (!string.IsNullOrEmpty(ereignisaktion.DaysOfWeek) && ereignisaktion.DaysOfWeek.Length >= 7)
				{
					int weCounter = 0;
					// If the day after a move is inactive, each step goes to the next day at the
					// window start, up to seven times, until a day flagged '1' is found.
					while (weCounter++ < 7)
					{
						if (ereignisaktion.DaysOfWeek[(((int)dateTime.DayOfWeek + 6) % 7)] == '1')
							break;
						dateTime = dateTime.Date.AddDays(1) + ereignisaktion.WindowOfDayStart;
					}
				}
				ereignisaktion.NextExecution = dateTime;
			}
			return Json(new { nextExecution = ereignisaktion.NextExecution, nextExecutionDatumBis = ereignisaktion.NextExecution.ToString("yyyy-MM-dd"), nextExecutionZeitBis = ereignisaktion.NextExecution.ToString("HH:mm") });
		}

		/// <summary>
		/// Converts a time of day into whole minutes for the sliders, rounding down. A missing
		/// value gives 0, and anything from 24 hours on is capped at 1439, the end slider's
		/// maximum. Example: 23:59:50 gives 1439.
		/// </summary>
		private static int GetMinutesFromTimeSpan(TimeSpan? time)
		{
			if (!time.HasValue) return 0;

			int value = (int)time.Value.TotalMinutes;
			if (value >= 1440)
			{
				value = 1439;
			}
			return value;
		}

		/// <summary>
		/// Returns the next whole minute inside the window, plus a flag that says whether it lies
		/// on the next day. Before the start it returns the start time for today. Inside the window
		/// it drops the seconds and adds one minute. If that minute passes the end, or the time is
		/// already after the end, it returns the start time with the next-day flag set.
		/// </summary>
		static (TimeSpan, bool) NextTimeInWindow(TimeSpan now, TimeSpan start, TimeSpan end)
		{
			if (now < start)
			{
				return (start, false);
			}
			else if (now <= end)
			{
				// Example: 16:59:30 becomes 17:00. With an end of 16:59, that minute passes the
				// end, so the start time of the next day is returned instead.
				var nextTime = new TimeSpan(now.Hours, now.Minutes, 0).Add(TimeSpan.FromMinutes(1));
				if (nextTime <= end)
				{
					return (nextTime, false);
				}
				return (start, true);
			}
			else
			{
				return (start, true);
			}
		}
	}
}
