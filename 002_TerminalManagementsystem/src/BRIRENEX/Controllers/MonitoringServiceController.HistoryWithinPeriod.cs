using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

using Microsoft.EntityFrameworkCore;


namespace BRIRENEX.Controllers
{
    public partial class MonitoringServiceController : Microsoft.Extensions.Hosting.BackgroundService
    {
        #region Zeitboundes History Auslesen
        /// <summary>
        /// Liefert die Kartenterminalhistorien innerhalb des angegebenen Zeitraums (ohne Angabe: letzte Stunde)
        /// </summary>
        /// <param name="_dbcontext">TMS Datenbank Kontext</param>
        /// <param name="ktids">IDs der Kartenterminals</param>
        /// <param name="periodInHours">Zeitraum in Stunden</param>
        /// <returns>Liste der Kartenterminalhistorienitems</returns>
        public async Task<List<Kartenterminalhistorie>> GetHistoryItemsWithinLastPeriod(TMSContext _dbcontext, List<int> ktids, string periodInHours)
        {
            DateTime SpreadInStd;
            if(periodInHours != null)
            {
                // int.Parse throws on non-numeric text or values beyond int range. A negative
                // number puts the cutoff in the future. For example, "24" at 14:00 gives 14:00 the
                // previous day.
                int SpreadInStdInt = int.Parse(periodInHours);
                SpreadInStd = DateTime.Now.AddHours(-SpreadInStdInt);
            }
            else
            {
                SpreadInStd = DateTime.Now.AddHours(-1);
            }

            // The cutoff uses local time, so DatumZeit is compared as local time. Rows are ordered
            // by id, not by DatumZeit. An empty ktids list returns an empty list.
            var historyItems = await _dbcontext.Kartenterminalhistorie
                .Where(h => ktids.Contains(h.KartenterminalId))
                //innerhalb des Zeitraums überprüft
                .Where(h => h.DatumZeit.CompareTo(SpreadInStd) >= 0)
                .OrderByDescending(h => h.KThistorieId)
                .ToListAsync();
            return historyItems;
        }
        #endregion
    }
}
