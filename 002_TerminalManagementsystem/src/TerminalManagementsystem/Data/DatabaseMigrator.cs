using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// EF-Migrationen zum Anwenden und automatischen Aktualisieren der darunter liegenden Datenbank
    /// </summary>
    public class DatabaseMigrator
    {
        /// <summary>
        /// Name der Migration, in der die Zugriffsrechte gesetzt werden.
        /// </summary>
        private const string SeedRightsMigration = "SeedRights";

        private readonly TMSContext _context;
        private readonly bool _isNpgsql;
        private readonly bool _enabled;

        /// <summary>
        /// Initialisiert den Migrator mit dem aktuell definierten EF-Kontext.
        /// </summary>
        /// <param name="context">EF-Datenbankkontext</param>
        /// <param name="enabled">Ob beim Programmstart ueberhaupt an die Datenbank herangegangen werden soll</param>
        public DatabaseMigrator(TMSContext context, bool enabled = true)
        {
            _context = context;
            // The provider decides which schema ReadAsync inspects: "public" for Npgsql, "dbo" for
            // every other provider.
            _isNpgsql = context.Database.ProviderName?.Contains("Npgsql", StringComparison.OrdinalIgnoreCase) ?? false;
            _enabled = enabled;
        }

        /// <summary>
        /// Wendet alle definierten EF-Migrationen auf die Datenbank an.
        /// Bestehende Datenbanken ohne EF-Historie werden bei ihrem ersten Start in die Historie uebernommen,
        /// ohne dass bereits vorhandene Tabellen und Spalten neu angelegt werden.
        /// </summary>
        public async Task MigrateAsync()
        {
            if (!_enabled)
            {
                Log.Warning("DatabaseMigrator => Abgeschaltet, die Datenbank wird nicht angefasst.");
                return;
            }

            // A database that cannot be reached goes straight to MigrateAsync, which creates a
            // missing database and runs every migration.
            bool exists = await _context.Database.CanConnectAsync();
            if (!exists)
            {
                await _context.Database.MigrateAsync();
                return;
            }

            IReadOnlySet<string> tables = await ReadTablesAsync();

            // An empty schema, or one whose history already lists migrations, needs no adoption.
            // Only existing tables without any history reach the check below.
            bool managed = tables.Count == 0 || (await _context.Database.GetAppliedMigrationsAsync()).Any();
            if (managed)
            {
                await _context.Database.MigrateAsync();
                return;
            }

            IMigrationsAssembly assembly = _context.GetService<IMigrationsAssembly>();
            IReadOnlySet<string> columns = await ReadColumnsAsync();
            // Migration ids sort by their timestamp prefix, so this is the oldest one. First
            // throws if the application defines no migrations. Whether to adopt depends on this
            // migration alone.
            string oldest = _context.Database.GetMigrations().First();

            if (IsAlreadyInTheSchema(oldest, OperationsOf(assembly, oldest), tables, columns))
            {
                Log.Information("DatabaseMigrator => Die Datenbank fuehrt noch keine EF-Historie, sie wird einmalig uebernommen.");
                await AdoptAsync(assembly, tables, columns);
                return;
            }

            // Nothing of the oldest migration's schema exists, so all migrations run normally.
            await _context.Database.MigrateAsync();
        }

        /// <summary>
        /// Traegt Migrationen, deren Schema bereits in der Datenbank vorhanden ist, in die EF-Historie ein, ohne sie erneut auszufuehren.
        /// Migrationen, die ausschliesslich Seed-Daten einspielen, werden dabei mit dem Bestand der Datenbank abgeglichen.
        /// Migrationen, deren Schema noch fehlt, werden regulaer ausgefuehrt.
        /// </summary>
        private async Task AdoptAsync(IMigrationsAssembly assembly, IReadOnlySet<string> tables, IReadOnlySet<string> columns)
        {
            IMigrator migrator = _context.GetService<IMigrator>();
            IHistoryRepository history = _context.GetService<IHistoryRepository>();

            // The history table must exist before rows can be inserted into it. Npgsql's ExistsAsync
            // always answers true, so the table is created where it is missing.
            await history.CreateIfNotExistsAsync();

            // The strict id order matters, because migrating to a target also applies every
            // earlier migration missing from the history. The table and column sets were read once
            // before the loop and do not contain what migrations run here create.
            foreach (string migrationId in _context.Database.GetMigrations())
            {
                IReadOnlyList<MigrationOperation> operations = OperationsOf(assembly, migrationId);
                // A seed-only migration creates no table or column, so the schema check would
                // count it as absent, and running it would insert its rows again. Such migrations
                // are reconciled with the stored rows instead.
                List<InsertDataOperation> seedOperations = [.. operations.OfType<InsertDataOperation>()];

                // Die Migration spielt ausschliesslich Seed-Daten ein.
                bool sawtooth = seedOperations.Count > 0 && seedOperations.Count == operations.Count;

                // Fehlt das Schema dieser Migration in der Datenbank, wird sie regulaer ausgefuehrt.
                if (!sawtooth && !IsAlreadyInTheSchema(migrationId, operations, tables, columns))
                {
                    await migrator.MigrateAsync(migrationId);
                    continue;
                }

                if (sawtooth)
                {
                    // The flag is false only for the migration whose name after the timestamp is
                    // SeedRights.
                    await new SeedIdentityReconciler(_context, NameOf(migrationId) != SeedRightsMigration)
                        .ReconcileAsync(seedOperations);
                }

                // The migration is recorded without being run. The product version comes from the
                // model snapshot, or is empty when there is none.
                await _context.Database.ExecuteSqlRawAsync(
                    history.GetInsertScript(new HistoryRow(migrationId, ProductVersion())));

                Log.Information("DatabaseMigrator => {MigrationId} wird als angewendet eingetragen.", migrationId);
            }
        }

        /// <summary>
        /// Prueft, ob alle Tabellen und Spalten, die eine Migration anlegt, bereits in der Datenbank vorhanden sind.
        /// Eine Migration, die keine Tabellen oder Spalten anlegt, gilt als nicht vorhanden.
        /// Ist das Schema der Migration nur teilweise vorhanden, wird eine Ausnahme ausgeloest.
        /// </summary>
        private static bool IsAlreadyInTheSchema(string migrationId, IReadOnlyList<MigrationOperation> operations,
            IReadOnlySet<string> tables, IReadOnlySet<string> columns)
        {
            // Only CreateTable and AddColumn count. A created table is checked by its name alone.
            // An added column is checked as "Table.Column", so table A with column B gives "A.B".
            List<string> created = [];
            foreach (MigrationOperation operation in operations)
            {
                switch (operation)
                {
                    case CreateTableOperation create:
                        created.Add(create.Name);
                        break;
                    case AddColumnOperation add:
                        created.Add(add.Table + "." + add.Name);
                        break;
                }
            }

            if (created.Count == 0) return false;

            string[] missing = [.. created.Where(entry =>
                !(entry.Contains('.') ? columns.Contains(entry) : tables.Contains(entry)))];

            // None present means not applied. All present means applied. Anything in between
            // throws below.
            if (missing.Length == created.Count) return false;

            if (missing.Length > 0)
            {
                // Ein Teilstand laesst sich nicht eindeutig als angewendet oder nicht angewendet einordnen.
                throw new InvalidOperationException(
                    $"Das Schema enthaelt {NameOf(migrationId)} nur teilweise, deshalb laesst sich nicht entscheiden, ob die Migration bereits gelaufen ist. " +
                    $"Fehlend: {string.Join(", ", missing)}. " +
                    "Die Datenbank muss entweder vollstaendig auf dem Stand dieser Migration sein oder gar nicht.");
            }

            return true;
        }

        /// <summary>
        /// Laedt die Operationen einer Migration. Fuer eine in der Anwendung fehlende Migration wird eine leere Liste geliefert.
        /// </summary>
        private IReadOnlyList<MigrationOperation> OperationsOf(IMigrationsAssembly assembly, string migrationId)
        {
            // An unknown id yields no operations, and IsAlreadyInTheSchema treats that as not
            // present.
            if (!assembly.Migrations.TryGetValue(migrationId, out TypeInfo? migrationType)) return [];

            return assembly.CreateMigration(migrationType,
                _context.Database.ProviderName).UpOperations;
        }

        /// <summary>Produktversion aus dem Modell-Snapshot, die in die EF-Historie eingetragen wird.</summary>
        private string ProductVersion() => _context.GetService<IMigrationsAssembly>().ModelSnapshot?.Model.GetProductVersion() ?? string.Empty;

        /// <summary>Name einer Migration ohne den Zeitstempel vor dem ersten Unterstrich.</summary>
        private static string NameOf(string migrationId)
        {
            // Example: "20240101120000_SeedRights" gives "SeedRights". An id without an underscore
            // is returned unchanged.
            int index = migrationId.IndexOf('_');
            return index < 0 ? migrationId : migrationId[(index + 1)..];
        }

        /// <summary>Alle Tabellen des aktuell geprueften Datenbankschemas.</summary>
        private Task<IReadOnlySet<string>> ReadTablesAsync() => ReadAsync(
            """
            SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @schema AND TABLE_TYPE = 'BASE TABLE'
            """,
            reader => reader.GetString(0));

        /// <summary>Tabellen- und Spaltenname aller Schema-Spalten, getrennt mit einem Punkt.</summary>
        private Task<IReadOnlySet<string>> ReadColumnsAsync() => ReadAsync(
            """
            SELECT c.TABLE_NAME, c.COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS c
                  JOIN INFORMATION_SCHEMA.TABLES t
                    ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME AND t.TABLE_TYPE = 'BASE TABLE'
                  WHERE c.TABLE_SCHEMA = @schema
            """,
            reader => reader.GetString(0) + "." + reader.GetString(1));

        /// <summary>
        /// This reuses the context's connection and closes it only if it was opened here, so a
        /// connection that was already open stays open.
        /// </summary>
        private async Task<IReadOnlySet<string>> ReadAsync(string sql, Func<DbDataReader, string> read)
        {
            DbConnection connection = _context.Database.GetDbConnection();
            bool openedHere = connection.State != ConnectionState.Open;

            if (openedHere) await connection.OpenAsync();
            try
            {
                using DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@schema";
                parameter.Value = _isNpgsql ? "public" : "dbo";
                command.Parameters.Add(parameter);

                // Ordinal comparison, so names must match the migrations' casing exactly.
                HashSet<string> found = new(StringComparer.Ordinal);
                await using DbDataReader reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync()) found.Add(read(reader));

                return found;
            }
            finally
            {
                if (openedHere) await connection.CloseAsync();
            }
        }
    }
}
