/*
 * Runs as a hosted background service that once a day deletes ProxyKartenterminalLog rows older
 * than a configurable number of days. ExecuteAsync waits on a one-day PeriodicTimer, checks
 * EventProcessStopped, and otherwise calls ScheduleWorker. ScheduleWorker gets a TMSContext from a
 * new scope and runs DeleteProxyKartenterminalLogs, logging any error so the loop keeps going.
 * Cancellation ends the loop with a log entry.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Serilog;
using Microsoft.Extensions.DependencyInjection;
using TerminalManagementsystem.Data;
using BRIRENEX.Backup;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Models;

namespace BRIRENEX.Controllers
{
    public class ProxyKartenterminalLogServiceController : BackgroundService
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        public ProxyKartenterminalLogServiceController(IServiceScopeFactory serviceScopeFactory) => this._serviceScopeFactory = serviceScopeFactory;
        
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The first tick comes one full day after start, so the first cleanup runs no earlier
            // than that.
            var timer = new PeriodicTimer(TimeSpan.FromDays(1));
            try
            { 

                TMSContext _dbcontext;
                // Starts at 1, so the first active tick logs "Started" and sets it to 0. While
                // paused, the first paused tick logs the warning and leaves 60; it then counts
                // down, and the warning repeats every 60th tick.
                int Wait10Days = 1;
                _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetService<TMSContext>();
                try
                {
                    while (await timer.WaitForNextTickAsync(stoppingToken))
                    {
                        if(await EventProcessStopped(_dbcontext))
                        {
                            if (Wait10Days <= 1)
                            {
                                Log.Warning("ProxyKartenterminalLogServiceController => Temporarily stopped!");
                                Wait10Days = 61;
                            }
                            Wait10Days--;
                        }
                        else
                        {
                            if(Wait10Days > 0)
                            {
                                Log.Information("ProxyKartenterminalLogServiceController => Started");
                                Wait10Days = 0;
                            }
                            await this.ScheduleWorker();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.Information($"ProxyKartenterminalLogServiceController => Stopped");
                }
            }
            finally
            {
                timer.Dispose();
            }
        }

        private async Task DeleteProxyKartenterminalLogs(TMSContext _dbcontext)
        {
            string parameter = "21";
            parameter = await Parameters.GetParameter(_dbcontext, "DeleteProxyKartenterminalLogAfterDays", parameter, parameter);
            // With the default "21", rows with a Timestamp at or before now minus 21 days are
            // deleted. A non-numeric value makes int.Parse throw; ScheduleWorker logs it and
            // nothing is deleted that day.
            DateTime Deletedate = DateTime.Now.AddDays(-int.Parse(parameter));
            var ProxyKartenterminalLogItems = await _dbcontext.ProxyKartenterminalLog.Where(h => h.Timestamp.CompareTo(Deletedate) <= 0).ToListAsync();
            if (ProxyKartenterminalLogItems.Count > 0)
            {
                _dbcontext.ProxyKartenterminalLog.RemoveRange(ProxyKartenterminalLogItems);
                await _dbcontext.SaveChangesAsync();
            }             
        }

        private async Task<bool> EventProcessStopped(TMSContext _dbcontext)
        {
            bool result = false;
            return result;
        }
        private async Task ScheduleWorker()
        {
            try
            {
                var _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetService<TMSContext>();
                await DeleteProxyKartenterminalLogs(_dbcontext);
            }
            catch (Exception e)
            {
                // GetBaseException logs the innermost exception's message instead of a wrapper's.
                Log.Error("ProxyKartenterminalLogServiceController => {Fehler}", e.GetBaseException().Message);
            }
        }
    }
}
