/*
 * Adds the seed rows of EF Core insert operations that the table does not already hold. For each
 * row, ReconcileAsync builds a column-to-value map and asks ExistsAsync to count matching rows,
 * matching on either the key columns or the non-key columns. Only when the count is zero does it
 * build an INSERT for ExecuteAsync. Both paths bind values through Command as @p0, @p1 and so on
 * in enumeration order, so the SQL text and the value list must come from the same sequence.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Serilog;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Gleicht die Seed-Zeilen einer Migration, die bei der Uebernahme einer Datenbank ohne EF-Historie
    /// nicht ausgefuehrt wird, mit dem Bestand ab: fehlende Zeilen werden eingefuegt.
    /// Nicht strikt (Zugriffsrechte): eine Zeile gilt auch dann als vorhanden, wenn eine Zeile mit denselben
    /// Werten unter einem anderen Schluessel existiert.
    /// </summary>
    public class SeedIdentityReconciler
    {
        private readonly TMSContext _context;
        /// <summary>
        /// True: a row counts as present when its primary key values are found; false: when its
        /// non-key values are found, whatever its key.
        /// </summary>
        private readonly bool _strict;

        public SeedIdentityReconciler(TMSContext context, bool strict)
        {
            _context = context;
            _strict = strict;
        }

        public async Task ReconcileAsync(List<InsertDataOperation> operations)
        {
            var helper = _context.GetService<ISqlGenerationHelper>();
            bool isSqlServer = _context.Database.ProviderName?.Contains("SqlServer", StringComparison.OrdinalIgnoreCase) ?? false;

            foreach (var operation in operations)
            {
                // First throws when no entity type maps to the operation's table, so every seeded
                // table must be in the model; the key column names then decide which side of the
                // row is probed.
                var entity = _context.Model.GetEntityTypes().First(e => e.GetTableName() == operation.Table);
                var keys = entity.FindPrimaryKey()!.Properties.Select(p => p.GetColumnName()).ToHashSet();
                string table = helper.DelimitIdentifier(operation.Table, operation.Schema);

                for (int row = 0; row < operation.Values.GetLength(0); row++)
                {
                    var values = Enumerable.Range(0, operation.Columns.Length).ToDictionary(i => operation.Columns[i], i => operation.Values[row, i]);
                    // Example: with columns Id and Name and key Id, strict probes Id = @p0 and
                    // non-strict probes Name = @p0. When the chosen side is empty, as for a table
                    // made only of key columns in non-strict mode, the whole row is matched
                    // instead.
                    var match = _strict ? values.Where(v => keys.Contains(v.Key)) : values.Where(v => !keys.Contains(v.Key));
                    if (await ExistsAsync(table, helper, match.Any() ? match : values))
                    {
                        continue;
                    }

                    string columns = string.Join(", ", values.Keys.Select(c => helper.DelimitIdentifier(c)));
                    // Placeholders are numbered by position so @pN lines up with the Nth value
                    // Command binds; Keys and Values of one dictionary enumerate in the same
                    // order.
                    string parameters = string.Join(", ", values.Keys.Select((_, i) => "@p" + i));
                    string sql = $"INSERT INTO {table} ({columns}) VALUES ({parameters})";
                    // SQL Server rejects explicit values for an identity column unless
                    // IDENTITY_INSERT is on for that table, and allows it on only one table per
                    // session, so it is switched off again in the same batch.
                    if (isSqlServer && entity.FindPrimaryKey()!.Properties.Any(p => p.ValueGenerated != Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never))
                    {
                        sql = $"SET IDENTITY_INSERT {table} ON; {sql}; SET IDENTITY_INSERT {table} OFF";
                    }
                    await ExecuteAsync(sql, values.Values);
                    Log.Information("DatabaseMigrator => Seed-Zeile in {Table} ergaenzt.", operation.Table);
                }
            }
        }

        private async Task<bool> ExistsAsync(string table, ISqlGenerationHelper helper, IEnumerable<KeyValuePair<string, object?>> match)
        {
            // Null values become IS NULL because = NULL never matches. The index i still counts
            // them, so each placeholder keeps the number of its value in the full list Command
            // binds.
            var conditions = match.Select((m, i) => m.Value == null
                ? $"{helper.DelimitIdentifier(m.Key)} IS NULL"
                : $"{helper.DelimitIdentifier(m.Key)} = @p{i}");
            var connection = _context.Database.GetDbConnection();
            await using var command = Command(connection, $"SELECT COUNT(*) FROM {table} WHERE {string.Join(" AND ", conditions)}", match.Select(m => m.Value));
            // COUNT(*) comes back as Int32 or Int64 depending on the provider; Convert.ToInt64
            // accepts both.
            return Convert.ToInt64(await command.ExecuteScalarAsync()) > 0;
        }

        private async Task ExecuteAsync(string sql, IEnumerable<object?> values)
        {
            await using var command = Command(_context.Database.GetDbConnection(), sql, values);
            await command.ExecuteNonQueryAsync();
        }

        private DbCommand Command(DbConnection connection, string sql, IEnumerable<object?> values)
        {
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }
            var command = connection.CreateCommand();
            command.CommandText = sql;
            // These commands run on the context's connection outside EF, so they join the
            // context's current transaction by hand; SqlClient refuses a command without it while
            // a local transaction is pending.
            command.Transaction = _context.Database.CurrentTransaction?.GetDbTransaction();
            int i = 0;
            foreach (var value in values)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i++;
                // A parameter whose Value is null counts as not supplied in ADO.NET, so null is
                // bound as DBNull.Value.
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
