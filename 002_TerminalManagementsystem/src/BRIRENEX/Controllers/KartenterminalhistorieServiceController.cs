/*
 * Runs a background loop every 10 seconds that deletes Kartenterminalhistorie entries older than a
 * configurable number of days. The stop check here always returns false, so each tick logs
 * "Started" once and then runs the purge. Each purge uses a context from a fresh scope.
 */
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

namespace BRIRENEX.Controllers
{
    public class KartenterminalhistorieServiceController : BackgroundService
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public KartenterminalhistorieServiceController(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using PeriodicTimer timer = new PeriodicTimer(TimeSpan.FromSeconds(10));
            try
            {
                int period = 1;
                var _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetService<TMSContext>(); 

                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    
                    // While stopped, the warning is logged on the first stopped tick and then once
                    // every 60 ticks. period is set to 61 and counts down to 1.
                    if (await EventProcessStopped(_dbcontext))
                    {
                        if (period <= 1) 
                        {
                            Serilog.Log.Warning("KartenterminalhistorieServiceController => Temporarily stopped!");
                            period = 61;
                        }
                        period--;    
                    }
                    else
                    {
                        if (period > 0)
                        {
                            Serilog.Log.Information("KartenterminalhistorieServiceController => Started");
                            period = 0;
                        }
                        
                        // Runs on every tick that is not stopped; failures are logged inside
                        // ScheduleWorker, so the loop keeps going.
                        await ScheduleWorker();
                    }                    
                }
            }
            catch (OperationCanceledException)
            {
                Serilog.Log.Information("KartenterminalhistorieServiceController => Stopped");
            }
        }

        /// <summary>
        /// The cutoff is now minus the "DeleteKartenterminalhistorieLogAfterDays" parameter, with
        /// 180 passed as the default. For example, 180 gives a cutoff 180 days ago. An entry dated
        /// exactly at the cutoff is also deleted because the comparison is &lt;= 0.
        /// </summary>
        private async Task DeleteKartenterminalhistorieLogs(TMSContext _dbcontext)
        {
            string days = "180";
            days = await Parameters.GetParameter(_dbcontext, "DeleteKartenterminalhistorieLogAfterDays", days, days);
            DateTime Deletedate = DateTime.Now.AddDays(-int.Parse(days));
                        
            List<Kartenterminalhistorie> historie = await _dbcontext.Kartenterminalhistorie.Where(h => h.DatumZeit.CompareTo(Deletedate) <= 0).ToListAsync(); // alte Daten löschen
            // Saving happens only when matching rows were loaded, so an empty result causes no
            // database write.
            if (historie.Count > 0)
            {
                _dbcontext.Kartenterminalhistorie.RemoveRange(historie);
                await _dbcontext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Always reports "not stopped", so the pause branch in ExecuteAsync is not reached.
        /// </summary>
        private async Task<bool> EventProcessStopped(TMSContext _dbcontext)
        {
            bool stopped = false;
            return stopped;    
        }

        /// <summary>
        /// Wird im Interval angegebenen Interval zyklisch durchgeführt
        /// </summary>
        private async Task ScheduleWorker()
        {
            try
            {
                // Uses a new scope on each run instead of the context created in ExecuteAsync.
                var _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetService<TMSContext>();
                await DeleteKartenterminalhistorieLogs(_dbcontext);
                
            }
            catch (Exception e)
            {
                Serilog.Log.Error("KartenterminalhistorieServiceController => {Fehler}", e.GetBaseException().Message);
            }
        }
    }
}
