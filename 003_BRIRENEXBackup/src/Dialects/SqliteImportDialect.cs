namespace BRIRENEX.Backup.Dialects;

using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup.Model;

/// <summary>
/// SQLite dialect. A table with a generated key is written with
/// <c>INSERT ... RETURNING</c>, as on PostgreSQL. There is no constraint
/// trigger to suspend: <c>PRAGMA foreign_keys</c> is per connection, and
/// turning it off for one connection does not reach the ones already in a
/// pool.
/// </summary>
public sealed class SqliteImportDialect : IImportDialect {

   /// <inheritdoc />
   public Task DisableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken) {
      // A backup with no tables is valid (a freshly migrated schema), and
      // executing the pragma anyway would change a connection for nothing.
      return tables.Count == 0
         ? Task.CompletedTask
         : ImportDialect.ExecuteDelimitedAsync(context, "PRAGMA foreign_keys = OFF", cancellationToken);
   }

   /// <inheritdoc />
   public Task EnableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken) {
      return tables.Count == 0
         ? Task.CompletedTask
         : ImportDialect.ExecuteDelimitedAsync(context, "PRAGMA foreign_keys = ON", cancellationToken);
   }

   /// <inheritdoc />
   public Task BeginPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) {
      // A preserved key is an explicit value for the rowid alias, and SQLite accepts it without
      // any switch.
      return Task.CompletedTask;
   }

   /// <inheritdoc />
   public Task EndPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) {
      return Task.CompletedTask;
   }

   /// <inheritdoc />
   public Task ResetKeySequenceAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) {
      // rowid continues from the high-water mark on its own, preserved keys
      // or not, so there is nothing to repair here.
      return Task.CompletedTask;
   }

   /// <inheritdoc />
   public string BuildInsert(DbContext context, BackupTable table, string columns, string placeholders, string? generatedKeyColumn) {
      // Without a generated key the statement has no RETURNING, and the handler runs it as a
      // non-query.
      return ImportDialect.Returning(context, table, columns, placeholders, generatedKeyColumn);
   }
}
