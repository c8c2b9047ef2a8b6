/*
 * Hosted background service that checks once a minute whether a cyclic backup is due and writes
 * it. Each tick opens its own DI scope, reads the backup settings from the database context and
 * asks BackupSchedule for the next state, passing the first entry the store lists. Only when that
 * state is Due does it select the data and stream a JSON export into the store. The field
 * _reported, shared by TickAsync and Report, holds the last seen state so that a disabled backup
 * is logged only once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using TerminalManagementsystem.Data;
using BRIRENEX.Backup.Json;
using BRIRENEX.Backup.Model;
using BRIRENEX.Backup.Storage;

namespace TerminalManagementsystem.Controllers
{
    public class BackupBackgroundController : BackgroundService
    {
        /// <summary>
        /// Used to create a fresh scope on every tick, so the context and everything resolved from
        /// it live only for that one tick.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        
        /// <summary>
        /// Also the wait before the very first check, and it is logged once at start.
        /// </summary>
        private readonly TimeSpan _pollInterval = TimeSpan.FromMinutes(1);

        // Der zuletzt gemeldete Zustand, damit die Meldung nicht jede Minute erneut ausgegeben wird
        private BackupRun? _reported;

        #region Konstruktor
        
        public BackupBackgroundController(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        #endregion //Konstruktor

        #region ServiceMethods
        
        /* + + + + + + + + + + + + + + + + + + + + + + + + + + + 
        * 
        * Die Metode wird gestartet, sobald die Anwendung 
        * hochfaehrt
        *  + + + + + + + + + + + + + + + + + + + + + + + + + + +*/
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Log.Information
                ("BackupBackgroundController => Started, sucht alle {Intervall} nach einem faelligen Backup",
                _pollInterval);

            // Runs the polling loop for the whole lifetime of the service.
            await PollAsync(stoppingToken);

            Log.Information("BackupBackgroundController => Stopped");
        }

        /* + + + + + + + + + + + + + + + + + + + + + + + + + + + 
        * 
        * Der Takt, in dem die faellige Wiederholung gesucht wird
        * 
        *  + + + + + + + + + + + + + + + + + + + + + + + + + + +*/
        private async Task PollAsync(CancellationToken stoppingToken)
        {
            using var timer = new PeriodicTimer(_pollInterval);

            // Der erste Lauf erfolgt erst nach Ablauf des Intervalls und nicht waehrend des Startens
            while (await timer.WaitForNextTickAsync(stoppingToken)
                && !stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // Only a cancelled tick ends the loop; any other exception is logged and the
                    // next attempt follows one interval later.
                    await TickAsync(stoppingToken);
                }
                catch (OperationCanceledException)
                {
                    //Herunterfahren, es ist kein Fehler

                    break;
                }
                catch (Exception ex)
                {
                    // Only the innermost exception's message is logged, without a stack trace.
                    Log.Error("BackupBackgroundController => {Fehler}", ex.GetBaseException().Message);
                }
            }
        }

        /* + + + + + + + + + + + + + + + + + + + + + + + + + + + 
        * 
        * Prueft, ob ein Backup faellig ist, und erstellt es
        * 
        *  + + + + + + + + + + + + + + + + + + + + + + + + + + +*/
        private async Task TickAsync(CancellationToken cancellationToken)
        {
            // Der TMSContext ist kein Thread-sicherer Dienst und darf nie in ein Singleton geholt werden
            using var scope = _serviceScopeFactory.CreateScope();
      
            var context = scope.ServiceProvider.GetRequiredService<TMSContext>();

            // Settings are read anew on every tick, so changes in the database take effect at the
            // next tick without a restart.
            var settings = await BackupParameters.ReadAsync(context);

            if (!BackupSchedule.IsEnabled(settings))
            {
                Report(BackupRun.Disabled);

                return;
            }

            var store = BackupParameters.Store(settings);

            // When the store lists nothing, FirstOrDefault passes the default value to the
            // schedule.
            var next = BackupSchedule.Next(
                settings,
                store.List().FirstOrDefault(),
                DateTimeOffset.UtcNow);

            // Every state other than Due goes to Report, which logs only the switch to Disabled.
            if (next != BackupRun.Due)
            {
                Report(next);

                return;
            }

            var options = BackupParameters.Options();

            var selection = BackupParameters.Select(context, settings);

            var exporter = new JsonBackupExporter(options);

            // The store supplies the stream and token to the callback and returns the written
            // file, whose name and length are logged.
            var file = await store.WriteAsync(
                async (stream, token) => 
                    await exporter
                        .ExportAsync(context, selection, stream, token),
                cancellationToken);

            Log.Information
                ("BackupBackgroundController => Das zyklische Backup {Name} mit {Laenge} Bytes wurde im Verzeichnis {Verzeichnis} erstellt, {Anzahl} werden aufbewahrt",
                file.Name, file.Length,
                settings.Directory,
                settings.Keep);

            // Setting Due here means a later switch to Disabled is logged again.
            _reported = next;
        }

        /* + + + + + + + + + + + + + + + + + + + + + + + + + + + 
        * 
        * Meldet das Abschalten des Backups nur einmal und 
        * merkt sich den zuletzt gesehenen Zustand
        * 
        *  + + + + + + + + + + + + + + + + + + + + + + + + + + +*/
        private void Report(BackupRun next)
        {
            // Example: states Disabled, Disabled, Due, Disabled log the message on the first and
            // the fourth tick only, and on the first tick because _reported starts as null.
            if (next == BackupRun.Disabled
                && _reported != BackupRun.Disabled)
            {
                Log.Information("BackupBackgroundController => Das zyklische Backup ist abgeschaltet");
            }

            _reported = next;
        }

        #endregion //ServiceMethods
    }
}
