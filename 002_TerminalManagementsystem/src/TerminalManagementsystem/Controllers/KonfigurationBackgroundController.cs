/*
 * Runs a hosted loop that ticks every second and, once the configured interval has elapsed, starts
 * the configurations that are due. Each one is locked through its InExecution flag, its script
 * bricks run in parallel on the terminals of its group that belong to the owning user's mandant or
 * a sub-mandant, and it is stamped with LastExecution and its NextExecution cleared. The loop and
 * DoWork share one TMSContext field, replaced from a new scope before each run, while each
 * terminal task uses its own context. An interval of zero or less pauses work and is re-read once
 * a minute.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Models;
using TerminalManagementsystem.Data;

namespace TerminalManagementsystem.Controllers
{
    public class KonfigurationBackgroundController : BackgroundService
    {
        /// <summary>
        /// Source of the scopes for the shared context and for the separate contexts used inside
        /// the parallel terminal tasks.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Used by ExecuteAsync, getInterval and DoWork but never inside the terminal tasks; it is
        /// reassigned so tracked entities do not carry over between runs.
        /// </summary>
        private TMSContext _dbcontext;
        private readonly IWebHostEnvironment _env;

        public KonfigurationBackgroundController(IServiceScopeFactory serviceScopeFactory, IWebHostEnvironment env)
        {
            _serviceScopeFactory = serviceScopeFactory;
            // This first context only serves the initial getInterval call and is replaced before
            // the first DoWork.
            _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();
            _env = env;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using PeriodicTimer timer = new PeriodicTimer(TimeSpan.FromSeconds(1));

            try
            {
                // Two roles: above zero means the Started message is still due, and while paused
                // it counts ticks down to the next re-read of the interval.
                int period = 1;
                (DateTime timeInterval, int interval) = await getInterval();

                // Cancelling stoppingToken ends the wait with OperationCanceledException, which
                // the catch below turns into the Stopped message.
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    //Zeitabstand prüfen
                    if (interval > 0)
                    {
                        // Also true after a pause, because the pause branch leaves period above
                        // zero, so Started is logged again when work resumes.
                        if (period > 0)
                        {
                            Serilog.Log.Information("KonfigurationBackgroundController => Started");
                            period = 0;
                        }

                        //Prüfen ob Auftrag ansteht
                        if (DateTime.Compare(timeInterval, DateTime.Now) <= 0)
                        {
                            // A fresh context makes DoWork read the current database state instead
                            // of entities tracked by an earlier run.
                            _dbcontext.Dispose();
                            _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();
                            // DoWork is awaited inside the tick and the next due time is computed
                            // only after it returns, so runs never overlap and the interval counts
                            // from the end of a run.
                            await DoWork();

                            //get new Values
                            (timeInterval, interval) = await getInterval();
                        }
                    }
                    else
                    {
                        // While paused, period is set to 61 and decremented to 60 in the same
                        // tick, then reaches 1 sixty ticks later, which triggers the next re-read.
                        if (period <= 1)
                        {
                            _dbcontext.Dispose();
                            _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetRequiredService<TMSContext>();
                            //get new Values
                            (timeInterval, interval) = await getInterval();
                            
                            // A negative interval pauses as well, but only zero is logged.
                            if (interval == 0)
                            {
                                Serilog.Log.Information("KonfigurationBackgroundController => Configuration paused because of ConfigurationInterval=0");
                            }
                            period = 61;
                        }

                        period--;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Serilog.Log.Information("KonfigurationBackgroundController => Stopped");
            }
        }

        /// <summary>
        /// Reads ConfigurationInterval in seconds and returns it together with the due time now
        /// plus that many seconds; a null or non-integer parameter falls back to defaultValue, e.g.
        /// 30 puts the due time 30 s ahead, and a negative value is returned unchanged.
        /// </summary>
        private async Task<(DateTime, int)> getInterval(int defaultValue = 30)
        {
            int interval = defaultValue; //30 sec is default

            string? parameter = await Parameters.GetParameter(_dbcontext, "ConfigurationInterval", "60", "60");
            if (parameter != null)
            {
                int tmp;
                if (int.TryParse(parameter, out tmp))
                {
                    interval = tmp;
                }
            }

            // Local time, matching the DateTime.Now comparisons in ExecuteAsync.
            DateTime timeInterval = DateTime.Now.AddSeconds(interval);

            return (timeInterval, interval);
        }

        /// <summary>
        /// Depth-first walk over ParentMandantId that appends every descendant id to subManIds and
        /// returns the same list; e.g. mandant 1 with children 2 and 3, where 2 has child 4, turns
        /// [1] into [1, 2, 4, 3].
        /// </summary>
        private async Task<List<int>> ErhalteSubMandantenListe(List<int> subManIds, int mid)
        {
            var subMandants = await _dbcontext.Mandant.Where(m => m.ParentMandantId == mid).ToArrayAsync();
            foreach (var subSubMandant in subMandants)
            {
                subManIds.Add(subSubMandant.MandantId);
                subManIds = await ErhalteSubMandantenListe(subManIds, subSubMandant.MandantId);
            }
            return subManIds;
        }

        /// <summary>
        /// Runs the due configurations one after another; an exception escaping a configuration is
        /// logged once by the outer catch and skips the remaining ones, which stay due for a later
        /// run.
        /// </summary>
        private async Task DoWork()
        {
            try
            {
                DateTime now = DateTime.Now;
                // Due means a group is set, not in execution, NextExecution set and reached, and
                // either never run or NextExecution later than LastExecution; a cleared
                // NextExecution keeps a configuration out until it is set again.
                var konfigurationList = await _dbcontext.Konfiguration
                    .Include(c => c.Gruppe).Where(g => g.Gruppe != null)
                    .Where(k => !k.InExecution)  //Konfigurationen die bereits ausgeführt werden, werden nen explizit nochmals gestartet
                    .Where(k => (k.NextExecution != null && k.LastExecution != null && DateTime.Compare((DateTime)k.LastExecution, (DateTime)k.NextExecution) < 0 ||
                                k.NextExecution != null && k.LastExecution == null) && DateTime.Compare((DateTime)k.NextExecution, now) <= 0)
                    .ToListAsync();

                Serilog.Log.Information("KonfigurationBackgroundController => {cnt} Konfigurationen gefunden", konfigurationList.Count);

                foreach (Konfiguration configuration in konfigurationList)
                {
                    try
                    {
                        //Eigentlich müssten alle Tasks mittels ContinueWith verbunden werden, habs hier 
                        //mit einem Sequenzieller-Task gelöst

                        Gruppe? group = await _dbcontext.Gruppe.FindAsync(configuration.GruppeId);
                        // A configuration whose group is not found is left unchanged and stays
                        // due.
                        if (group != null)
                        {
                            // Saved before any terminal is touched so the InExecution filter keeps
                            // later runs from selecting it while it executes.
                            configuration.InExecution = true;
                            _dbcontext.Konfiguration.Update(configuration);
                            await _dbcontext.SaveChangesAsync();

                            Serilog.Log.Information("KonfigurationBackgroundController => Skript {name} für die Gruppe {group} wird ausgeführt...", configuration.Scriptname, group.Gruppenname);


                            // Deserialised once and shared by all terminal tasks of this
                            // configuration.
                            var bricks = JsonSerializer.Deserialize<List<Brick>>(configuration.ScriptRequest);
                            // Distinct removes terminals linked to the group more than once.
                            List<Kartenterminal> cardterminals = await _dbcontext.KartenterminalGruppe.Include(g => g.Kartenterminal).Where(g => g.GruppeId == group.GruppeId).Select(g => g.Kartenterminal).Distinct().ToListAsync();

                            //Nur Kartenterminals mit entsprechenden Mandanten auswählen
                            Benutzer? benutzer = await _dbcontext.Benutzer.Where(b => b.Benutzername == configuration.Benutzer).FirstOrDefaultAsync();
                            // Without a matching user no terminal runs; the lock is released but
                            // NextExecution kept, so the configuration is selected again next run.
                            if (benutzer != null)
                            {
                                List<int> MandantIds = new List<int>();

                                MandantIds.Add(benutzer.MandantId);

                                //Liste der Sub-Mandanten zu entsprechenden Benutzermandanten ermitteln

                                MandantIds = await ErhalteSubMandantenListe(MandantIds, benutzer.MandantId);

                                // Keeps only terminals whose MandantId is the user's mandant or
                                // one of its descendants.
                                cardterminals = cardterminals.Where(k => MandantIds.Contains(k.MandantId)).ToList(); //Ohne ToList() compilierts nicht

                                //Gleichzeitiges Warten von Tasks abhängig von QueuseSizeKTsInConfig
                                int queueKts = 10;
                                string? parameter = await Parameters.GetParameter(_dbcontext, "QueueSizeKTsInConfig", "10", "10");
                                int tmp;
                                // Values that do not parse or lie outside 1 to 100 leave the
                                // default of 10.
                                if (int.TryParse(parameter, out tmp) && (tmp > 0 && tmp <= 100))
                                {
                                    queueKts = tmp;
                                }

                                List<Task> tasks = new List<Task>();
                                // One execution object per configuration, so its semaphore bounds
                                // concurrency only among this configuration's terminals.
                                ConfigurationExecution configExec = new ConfigurationExecution(queueKts, _env);
                                foreach (Kartenterminal cardterminal in cardterminals)
                                {
                                    // Waiting before Task.Run makes the loop itself pause while
                                    // the queue is full, so tasks start only as slots free up.
                                    await configExec.semaphoreKT.WaitAsync();
                                    Task e = Task.Run(async () =>
                                                 {
                                                     Serilog.Log.Information("KonfigurationBackgroundController => Ausführung Skript {name} für Kartenterminal {kt}...", configuration.Scriptname, cardterminal.SICCTName);
                                                     try
                                                     {
                                                         // Each task has its own scope and context because a
                                                         // DbContext must not be used by several threads at
                                                         // once.
                                                         using var scope = _serviceScopeFactory.CreateScope();
                                                         await configExec.ExecScripts(scope.ServiceProvider.GetRequiredService<TMSContext>(),
                                                                                  bricks!, cardterminal,
                                                                                  configuration.KonfigurationId, benutzer.Benutzername);
                                                     }
                                                     finally
                                                     {
                                                         // Released in finally so a failing terminal still
                                                         // frees its slot and the waiting loop can continue.
                                                         configExec.semaphoreKT.Release();
                                                     }
                                                 });
                                    tasks.Add(e);
                                }
                                // If any terminal task failed, WhenAll rethrows, the stamping
                                // below is skipped and the finally block releases the lock.
                                await Task.WhenAll(tasks.ToArray());
                                Serilog.Log.Information("KonfigurationBackgroundController => Ausführung Skript {name} für die Gruppe {group} wurde abgeschlossen.", configuration.Scriptname, group.Gruppenname);

                                //hier LastExecution setzen damit Verknüpfung zu Logs/Tasks möglich ist
                                configuration.LastExecution = DateTime.Now;
                                // The selection requires a non-null NextExecution, so clearing it
                                // prevents another run until it is rescheduled.
                                configuration.NextExecution = null;
                                configuration.InExecution = false;
                                _dbcontext.Konfiguration.Update(configuration);
                                await _dbcontext.SaveChangesAsync();
                            }
                            else
                            {
                                Serilog.Log.Warning("KonfigurationBackgroundController => {Fehler}", "Benutzer " + configuration.Benutzer + " wurde nicht gefunden!");
                                configuration.InExecution = false;
                                _dbcontext.Konfiguration.Update(configuration);
                                await _dbcontext.SaveChangesAsync();
                            }
                        }
                    }
                    finally
                    {
                        // A run that ends in an exception releases its configuration as well, so
                        // that it is not left in execution and runs again when it is due.
                        if (configuration.InExecution)
                        {
                            configuration.InExecution = false;
                            _dbcontext.Konfiguration.Update(configuration);
                            await _dbcontext.SaveChangesAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the innermost exception's message is logged, without a stack trace.
                Serilog.Log.Error("KonfigurationBackgroundController => {Fehler}", e.GetBaseException().Message);
            }
        }
    }
}
