/*
 * Finds card terminals of an event action's group, owned by the client or its sub-clients, that
 * have been unreachable longer than a threshold of days, and builds an event result from them. The
 * group's terminals are loaded, joined with their boarding records, and each one found past the
 * threshold adds a status entry carrying an exception message. If none qualifies, a single hint
 * entry is added instead, and an empty group yields one entry with both an exception and a hint.
 * The returned flag is false only when terminals exist but none exceeded the threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : Microsoft.Extensions.Hosting.BackgroundService
    {
		private async System.Threading.Tasks.Task<(JSONEventResult jsonEventResult, bool status)> Eventaktivitaeten_Kartenterminal_nichterreichbar(TerminalManagementsystem.Models.Ereignisaktion ereignisaktion, TerminalManagementsystem.Data.TMSContext _dbcontext)
		{
			List < JSONCardTerminal > listTMCT =[];
			bool ok = false;

			//SubMandantenListe
			var mids = new List<int> { ereignisaktion.Mandant.MandantId };

			// The list starts with the client's own id, and the result of ErhalteSubMandantenListe
			// replaces it, so the terminal filter below uses whatever ids that call returns.
			mids = await ErhalteSubMandantenListe(_dbcontext, mids, ereignisaktion.Mandant.MandantId);

			var kartenterminals = await _dbcontext.KartenterminalGruppe
				.Include(g => g.Kartenterminal)
				.Include(g => g.Gruppe)
				.Where(e => mids.Contains(e.Kartenterminal.MandantId) && e.GruppeId == ereignisaktion.GruppeId)
				.Select(g => g.Kartenterminal)
				.ToListAsync();

			if (kartenterminals.Any())
			{
				try
				{
					//Parameter auslesen
					var evp = await _dbcontext.Ereignisparameter
						.Where(e => e.EreignisId == ereignisaktion.EreignisId)
						.FirstOrDefaultAsync();
					// The default is 14 days, kept when Parameterwert is null or not an integer;
					// for example, "7" sets it to 7 and "abc" leaves 14.
					var schwellwert = 14;

					if (ereignisaktion.Parameterwert != null && int.TryParse(ereignisaktion.Parameterwert, out int value))
						schwellwert = value;

					// Only boardings that are offline count (FirstOnline not after FirstNotOnline),
					// and the age from FirstNotOnline (in local time) must exceed schwellwert.
					// Example: schwellwert 3 and FirstNotOnline 5 days ago gives 5 > 3, so the
					// terminal is reported.
					var offlineList = kartenterminals.Join(
							_dbcontext.Boarding,
							kt => kt.BoardingId,
							b => b.BoardingId,
							(kt, b) => new
							{
								kt.KartenterminalId,
								kt.IpAdresse,
								b.FirstNotOnline,
								b.FirstOnline
							}
						)
						.Where(o =>
							o.FirstOnline <= o.FirstNotOnline
							&& DateTime.Now.Subtract(o.FirstNotOnline).TotalDays > schwellwert
						).ToList();
					if (offlineList.Any())
					{
						ok = true;
						foreach (var offlineKT in offlineList)
						{
							// Each terminal is looked up again by id, and kt may be null, in which
							// case the message shows an empty name and address.
							var kt = await _dbcontext.Kartenterminal.Where(k => k.KartenterminalId == offlineKT.KartenterminalId).FirstOrDefaultAsync();
							var message = $"Kartenterminal {kt?.SICCTName} ({kt?.IpAdresse}) ist seit {offlineKT.FirstNotOnline:dd.MM.yyyy HH:mm} nicht erreichbar.";
							listTMCT.Add(
								SetCardTerminalStatus(
									kt,
									Exception: message
								)
							);
						}
					}
					else
					{
						// A null terminal is passed here, so the entry describes the whole group
						// rather than one terminal.
						var message = $"Kein Kartenterminal war länger als {schwellwert} Tag(e) außerhalb der Erreichbarkeit.";
						listTMCT.Add(
							SetCardTerminalStatus(
								null,
								Hint: message
							)
						);
					}
				}
				catch (Exception e)
				{
					// A failure while reading parameters or joining boardings returns the error
					// result directly and skips SetEventResult.
					return (GetErrorMessage(ereignisaktion, e.Message), true);
				}
			}
			else
			{
				//keine Kartenterminals in der Gruppe zugeordnet
				string gruppenName = ereignisaktion.Gruppe?.Gruppenname
					?? await _dbcontext.Gruppe
					.Where(g => g.GruppeId == ereignisaktion.GruppeId)
					.Select(g => g.Gruppenname)
					.FirstOrDefaultAsync()
					?? string.Empty;

				// The group name comes from the loaded navigation, then from a database lookup,
				// and otherwise falls back to an empty string.
				string log = $"Derzeit sind keine Kartenterminals in der Gruppe {gruppenName} enthalten.";
				string eventlog = $"Bitte fügen Sie mindestens ein Kartenterminal zur Gruppe {gruppenName} hinzu, damit die Ereignisaktion ordnungsgemäß funktioniert.";
				listTMCT.Add(
						SetCardTerminalStatus(
						null,
						Exception: log,
						Hint: eventlog
					)
				);
				ok = true;
			}
			//Auflistung konkretisieren
			var jsonererg = SetEventResult(ereignisaktion, null, listTMCT);
			return (jsonererg, ok);
		}
    }
}
