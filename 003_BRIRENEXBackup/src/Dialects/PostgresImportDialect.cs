namespace BRIRENEX.Backup.Dialects;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BRIRENEX.Backup.Model;

/// <summary>
/// PostgreSQL provider dialect.
/// </summary>
public sealed class PostgresImportDialect : IImportDialect {

   /// <inheritdoc />
   public string BuildInsert(DbContext context, BackupTable table, string columns, string placeholders, string? generatedKeyColumn) {
      return ImportDialect.Returning(context, table, columns, placeholders, generatedKeyColumn);
   }

   /// <inheritdoc />
   public async Task DisableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken) {
      foreach (var table in tables) {
         // ALL also covers the internal triggers that enforce foreign keys, which is what suspends
         // the constraints. PostgreSQL allows that only to a superuser.
         await ImportDialect.ExecuteDelimitedAsync(context, "ALTER TABLE " + ImportDialect.Delimit(context, table) + " DISABLE TRIGGER ALL", cancellationToken);
      }
   }

   /// <inheritdoc />
   public async Task EnableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken) {
      foreach (var table in tables) {
         await ImportDialect.ExecuteDelimitedAsync(context, "ALTER TABLE " + ImportDialect.Delimit(context, table) + " ENABLE TRIGGER ALL", cancellationToken);
      }
   }

   /// <inheritdoc />
   /// <remarks>
   /// Nothing to do: a preserved key is written like any other column, and
   /// the sequence that supplies the next key on EF's own inserts is reset to
   /// the high-water mark by <see cref="ResetKeySequenceAsync"/> once the rows
   /// are in.
   /// </remarks>
   public Task BeginPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) {
      return Task.CompletedTask;
   }

   /// <inheritdoc />
   public Task EndPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) {
      return Task.CompletedTask;
   }

   /// <inheritdoc />
   public async Task ResetKeySequenceAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) {
      var qualified = ImportDialect.Delimit(context, table);
      foreach (var column in ImportDialect.GeneratedKeyColumns(table)) {
         // If a key column's highest value is 41, this runs setval(seq, 42, false), so the next
         // nextval returns 42. An empty table gives 1. A key with no owned sequence yields no row,
         // so nothing is set.
         var statement =
            "SELECT setval(sequence.name, "
            // Never below 1: setval(seq, 0, true) raises, and is_called = true
            // makes the next nextval return 2.
            + "GREATEST(COALESCE((SELECT MAX("
            + context.GetService<Microsoft.EntityFrameworkCore.Storage.ISqlGenerationHelper>().DelimitIdentifier(column)
            + ") FROM " + qualified + "), 0) + 1, 1), false) "
            + "FROM (SELECT pg_get_serial_sequence({0}, {1}) AS name) AS sequence "
            + "WHERE sequence.name IS NOT NULL";
         // The table goes in delimited, since pg_get_serial_sequence parses it as an identifier,
         // and the column goes in bare. Both travel as parameters.
         await ImportDialect.ExecuteDelimitedAsync(context, statement, [qualified, column], cancellationToken);
      }
   }
}
