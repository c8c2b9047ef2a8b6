/*
 * Picks an import dialect by matching the context's provider name, and gives the dialects shared
 * helpers for delimiting a table's name, running raw SQL and building INSERT statements. The
 * dialect classes call these helpers rather than repeating them.
 */
namespace BRIRENEX.Backup.Dialects;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using BRIRENEX.Backup.Model;

/// <summary>
/// Creates the import dialect for a <see cref="DbContext"/> by its provider.
/// </summary>
public static class ImportDialect {

   public static IImportDialect For(DbContext context) {
      ArgumentNullException.ThrowIfNull(context);

      // A null provider name becomes empty, matches none of the checks below and falls through to
      // the unsupported dialect.
      var providerName = context.Database.ProviderName ?? string.Empty;
      // Each check is a case-insensitive substring test, tried in this order, so the first match
      // wins.
      if (providerName.Contains("Npgsql", StringComparison.OrdinalIgnoreCase)) {
         return new PostgresImportDialect();
      }
      if (providerName.Contains("SqlServer", StringComparison.OrdinalIgnoreCase)) {
         return new SqlServerImportDialect();
      }
      if (providerName.Contains("Sqlite", StringComparison.OrdinalIgnoreCase)) {
         return new SqliteImportDialect();
      }
      return new UnsupportedImportDialect(providerName);
   }

   internal static string Delimit(DbContext context, BackupTable table) {
      return context.GetService<ISqlGenerationHelper>().DelimitIdentifier(table.Name, table.Schema);
   }

   internal static IReadOnlyList<string> GeneratedKeyColumns(BackupTable table) {
      return table.GeneratedKeyColumns;
   }

   internal static Task ExecuteDelimitedAsync(DbContext context, string statement, CancellationToken cancellationToken) {
      // Shorthand for a statement with no parameters.
      return ExecuteDelimitedAsync(context, statement, Array.Empty<object>(), cancellationToken);
   }

   internal static Task ExecuteDelimitedAsync(DbContext context, string statement, object[] values, CancellationToken cancellationToken) {
      return context.Database.ExecuteSqlRawAsync(statement, values, cancellationToken);
   }

   internal static string Returning(DbContext context, BackupTable table, string columns, string placeholders, string? generatedKeyColumn) {
      var statement = $"INSERT INTO {Delimit(context, table)} ({columns}) VALUES ({placeholders})";
      // Without a key column to read back, the plain INSERT is returned.
      if (generatedKeyColumn is null) {
         return statement;
      }
      // For a key column Id, the statement ends with RETURNING and the delimited Id, so executing
      // it as a scalar yields the newly assigned key.
      return statement + " RETURNING " + context.GetService<ISqlGenerationHelper>().DelimitIdentifier(generatedKeyColumn);
   }
}
