namespace BRIRENEX.Backup.Handlers;

using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BRIRENEX.Backup.Dialects;
using BRIRENEX.Backup.Json;
using BRIRENEX.Backup.Model;

/// <summary>
/// The default handler: counts, exports and imports a table along the shapes
/// the <see cref="BackupSchema"/> was snapshotted from, through the context's
/// connection. A table whose conventions need more than this - a split
/// entity, a table-per-hierarchy, synthesized columns - supplies a handler of
/// its own and goes through that instead.
/// </summary>
public class ModelTableHandler : ITableHandler {

   /// <summary>
   /// Shared so the conventions do not allocate a handler per table.
   /// </summary>
   public static readonly ModelTableHandler Default = new();

   /// <summary>
   /// Counts with SELECT COUNT(*) over the delimited, schema-qualified table name. An empty table
   /// gives 0.
   /// </summary>
   public async Task<long> CountAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) {
      ArgumentNullException.ThrowIfNull(context);
      ArgumentNullException.ThrowIfNull(table);

      var helper = context.GetService<ISqlGenerationHelper>();
      var connection = context.Database.GetDbConnection();
      // Only a connection opened here is closed in the finally, so one the caller holds open stays
      // open.
      var opened = await OpenAsync(connection, cancellationToken);
      try {
         await using var command = connection.CreateCommand();
         Enlist(context, command);
         command.CommandText = "SELECT COUNT(*) FROM " + helper.DelimitIdentifier(table.Name, table.Schema);
         // COUNT comes back as 32-bit on some providers and 64-bit on others.
         var value = await command.ExecuteScalarAsync(cancellationToken);
         return (value is null || value is DBNull) ? 0L : Convert.ToInt64(value, CultureInfo.InvariantCulture);
      }
      finally {
         if (opened) {
            await connection.CloseAsync();
         }
      }
   }

   /// <summary>
   /// Writes one JSON object per row into the caller's writer, with no enclosing array, and returns
   /// how many it wrote.
   /// </summary>
   public async Task<long> ExportAsync(TableExportContext context, CancellationToken cancellationToken) {
      ArgumentNullException.ThrowIfNull(context);

      var table = context.Table;
      var helper = context.Context.GetService<ISqlGenerationHelper>();

      var connection = context.Context.Database.GetDbConnection();
      var opened = await OpenAsync(connection, cancellationToken);
      try {
         // The select list follows table.Columns, so reader ordinal i is table.Columns[i] when
         // each cell is written.
         var columnList = string.Join(", ", table.Columns.Select(column => helper.DelimitIdentifier(column.ColumnName)));
         await using var command = connection.CreateCommand();
         Enlist(context.Context, command);
         command.CommandText = "SELECT " + columnList + " FROM " + helper.DelimitIdentifier(table.Name, table.Schema);

         var rows = 0L;
         await using var reader = await command.ExecuteReaderAsync(cancellationToken);
         while (await reader.ReadAsync(cancellationToken)) {
            context.Writer.WriteStartObject();
            for (var i = 0; i < table.Columns.Count; i++) {
               // Cells are keyed by column name, and import finds them again by the same name,
               // compared case-sensitively.
               context.Writer.WritePropertyName(table.Columns[i].ColumnName);
               WriteValue(context.Writer, table.Columns[i], reader, i);
            }
            context.Writer.WriteEndObject();
            rows++;
         }
         return rows;
      }
      finally {
         if (opened) {
            await connection.CloseAsync();
         }
      }
   }

   /// <summary>
   /// Inserts the rows one command at a time in backup order. It then repoints the self-referencing
   /// foreign keys that had to wait for later rows, and returns the number of rows inserted.
   /// </summary>
   public async Task<long> ImportAsync(TableImportContext context, CancellationToken cancellationToken) {
      ArgumentNullException.ThrowIfNull(context);

      var table = context.Table;
      var helper = context.Context.GetService<ISqlGenerationHelper>();

      var connection = context.Context.Database.GetDbConnection();
      var opened = await OpenAsync(connection, cancellationToken);
      var dialect = ImportDialect.For(context.Context);
      // Null when keys are preserved. The key is then written from the backup like any other
      // column, nothing is read back and nothing is deferred.
      var generatedKey = context.PreservePrimaryKeys ? null : table.GeneratedKeyColumn;
      var skipped = SkippedColumns(generatedKey);
      var references = ReferencesByColumn(table);
      // Collected across all rows and resolved only after the last insert, when every row this
      // table can point at has its new key.
      var deferred = new List<DeferredReference>();
      try {
         var rows = 0L;
         foreach (var row in context.Rows.EnumerateArray()) {
            var columns = PresentColumns(table, row, skipped);
            // A row with no known cell inserts nothing and is not counted. An example is {"Id": 5}
            // when Id is the generated key.
            if (columns.Count == 0) {
               continue;
            }

            // This row's deferred references. They join the table-wide list only once the row's
            // own new key is known.
            var pending = new List<DeferredReference>();
            var values = ResolveValues(context, columns, row, references, generatedKey, pending);

            await using var command = CreateInsert(context, connection, dialect, helper, table, columns, values, generatedKey);
            await WriteRowAsync(context, command, row, table, generatedKey, pending, deferred, cancellationToken);
            rows++;
         }

         await ResolveAsync(context, connection, helper, deferred, generatedKey, references, cancellationToken);
         return rows;
      }
      finally {
         if (opened) {
            await connection.CloseAsync();
         }
      }
   }

   /// <summary>
   /// The generated key is left for the provider to assign unless the backup
   /// is meant to preserve keys: writing the literal from the backup would
   /// insert into a column EF never writes and would defeat
   /// PreservePrimaryKeys=false.
   /// </summary>
   private static HashSet<string> SkippedColumns(string? generatedKey) {
      return generatedKey is null
         ? new HashSet<string>(StringComparer.Ordinal)
         : new HashSet<string>(new[] { generatedKey }, StringComparer.Ordinal);
   }

   /// <summary>
   /// Foreign keys indexed by their column; where several share a column, the
   /// first one wins.
   /// </summary>
   private static Dictionary<string, BackupForeignKey> ReferencesByColumn(BackupTable table) {
      return table.ForeignKeys
         .GroupBy(foreignKey => foreignKey.Column, StringComparer.Ordinal)
         .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);
   }

   /// <summary>
   /// The columns this row carries a cell for.
   /// </summary>
   private static List<BackupColumn> PresentColumns(BackupTable table, JsonElement row, HashSet<string> skipped) {
      // A cell missing from the row leaves its column out of the INSERT, so the column's database
      // default applies. Cells naming no known column are ignored.
      return table.Columns
         .Where(column => !skipped.Contains(column.ColumnName) && row.TryGetProperty(column.ColumnName, out _))
         .ToList();
   }

   private static string Placeholder(int index) {
      return "@p" + index.ToString(CultureInfo.InvariantCulture);
   }

   private List<object?> ResolveValues(TableImportContext context, IReadOnlyList<BackupColumn> columns, JsonElement row, Dictionary<string, BackupForeignKey> references, string? generatedKey, List<DeferredReference> pending) {
      var values = new List<object?>(columns.Count);
      foreach (var column in columns) {
         values.Add(ResolveValue(context, column, row, references, generatedKey, pending));
      }
      return values;
   }

   /// <summary>
   /// A foreign key pointing at a row of this same table is deferred when the
   /// keys are not preserved: inserting a batch in backup order can reference
   /// a row that has not been written yet, and the provider allocates keys
   /// only as rows arrive.
   /// </summary>
   private object? ResolveValue(TableImportContext context, BackupColumn column, JsonElement row, Dictionary<string, BackupForeignKey> references, string? generatedKey, List<DeferredReference> pending) {
      var value = ReadValue(column, row.GetProperty(column.ColumnName));
      if (value is DBNull || !references.TryGetValue(column.ColumnName, out var foreignKey)) {
         return value;
      }

      // The backup's key when the keys are preserved, the new one otherwise.
      if (context.Keys.TryTranslate(foreignKey.ReferencedTable, value, out var translated)) {
         return translated;
      }

      // The column is inserted as NULL and set later by ResolveAsync, so it must accept NULL for
      // the length of the import.
      if (foreignKey.SelfReference && generatedKey is not null) {
         pending.Add(new DeferredReference(column.ColumnName, value, null));
         return DBNull.Value;
      }

      // A row of a table that was not backed up: the value goes in unchanged
      // and the constraint, where the provider can still see one, will object.
      return value;
   }

   /// <summary>
   /// The INSERT for one row: parameterized values, and the generated key read
   /// back through the dialect when it is meant to be remapped.
   /// </summary>
   private static DbCommand CreateInsert(TableImportContext context, DbConnection connection, IImportDialect dialect, ISqlGenerationHelper helper, BackupTable table, IReadOnlyList<BackupColumn> columns, IReadOnlyList<object?> values, string? generatedKey) {
      var command = connection.CreateCommand();
      Enlist(context.Context, command);

      var columnList = string.Join(", ", columns.Select(column => helper.DelimitIdentifier(column.ColumnName)));
      // Placeholders are numbered by position among the present columns, matching values[i]. Three
      // columns give @p0, @p1, @p2.
      var placeholders = string.Join(", ", columns.Select((_, index) => Placeholder(index)));
      command.CommandText = dialect.BuildInsert(context.Context, table, columnList, placeholders, generatedKey);

      for (var i = 0; i < columns.Count; i++) {
         var parameter = command.CreateParameter();
         parameter.ParameterName = Placeholder(i);
         // Without a snapshot DbType, the provider infers the type from the value's CLR type.
         if (columns[i].ParameterType is { } type) {
            parameter.DbType = type;
         }
         parameter.Value = values[i];
         command.Parameters.Add(parameter);
      }
      return command;
   }

   /// <summary>
   /// Writes the row, remembering the key it was assigned when the generated
   /// key is being remapped so foreign keys deferred for it can be resolved.
   /// </summary>
   private async Task WriteRowAsync(TableImportContext context, DbCommand command, JsonElement row, BackupTable table, string? generatedKey, List<DeferredReference> pending, List<DeferredReference> deferred, CancellationToken cancellationToken) {
      if (generatedKey is null) {
         await command.ExecuteNonQueryAsync(cancellationToken);
         return;
      }

      // The dialect's RETURNING clause yields the new key as the single scalar.
      var scalar = await command.ExecuteScalarAsync(cancellationToken);
      if (scalar is null || scalar is DBNull || !row.TryGetProperty(generatedKey, out var oldKey) || oldKey.ValueKind == JsonValueKind.Null) {
         return;
      }

      var key = table.Columns.First(column => column.ColumnName == generatedKey);
      // The old key goes through the same conversion as the foreign key cells, so recorded values
      // and later lookups share a CLR type. A JSON 7 in an int column is int 7 both times.
      var oldValue = ReadValue(key, oldKey);
      // Recorded under table.Name while lookups use ReferencedTable, so a foreign key's
      // ReferencedTable must name the table exactly as table.Name does.
      context.Keys.Record(table.Name, oldValue!, scalar);
      foreach (var reference in pending) {
         // Each pending reference is queued against the key this row was just given. That key
         // becomes the WHERE value of its UPDATE.
         deferred.Add(reference.For(scalar));
      }
   }

   private async Task ResolveAsync(TableImportContext context, DbConnection connection, ISqlGenerationHelper helper, List<DeferredReference> deferred, string? generatedKey, Dictionary<string, BackupForeignKey> references, CancellationToken cancellationToken) {
      if (deferred.Count == 0 || generatedKey is null) {
         return;
      }

      var table = context.Table;
      var qualified = helper.DelimitIdentifier(table.Name, table.Schema);
      foreach (var reference in deferred) {
         // Every row of this table has been recorded by now, so a miss means the backup never held
         // the referenced row. The exception ends the import, and inside the context's transaction
         // it rolls the import back.
         if (!context.Keys.TryTranslate(references[reference.Column].ReferencedTable, reference.OldValue, out var key)) {
            throw new InvalidOperationException($"'{table.Name}.{reference.Column}' points at a row of '{table.Name}' that the backup does not contain, so it cannot be repointed at a new key.");
         }

         await using var command = connection.CreateCommand();
         Enlist(context.Context, command);
         command.CommandText = $"UPDATE {qualified} SET {helper.DelimitIdentifier(reference.Column)} = @value WHERE {helper.DelimitIdentifier(generatedKey)} = @key";

         var value = command.CreateParameter();
         value.ParameterName = "@value";
         // @value is the referenced row's new key.
         value.Value = key;
         command.Parameters.Add(value);

         // @key is the new key of the row that holds the reference.
         var where = command.CreateParameter();
         where.ParameterName = "@key";
         where.Value = reference.NewKey;
         command.Parameters.Add(where);

         await command.ExecuteNonQueryAsync(cancellationToken);
      }
   }

   /// <summary>
   /// The command runs inside the context's transaction when there is one, so
   /// a failure rolls the whole import back.
   /// </summary>
   internal static void Enlist(DbContext context, DbCommand command) {
      // Assigned on every command, null included. SQL Server and some other providers reject a
      // command whose Transaction differs from the one open on its connection.
      command.Transaction = context.Database.CurrentTransaction?.GetDbTransaction();
   }

   /// <summary>
   /// A JSON cell read back to the CLR type the column was written from, so it
   /// is queued with the type the provider expects rather than whatever the
   /// JSON literal implies.
   /// </summary>
   protected virtual object? ReadValue(BackupColumn column, JsonElement value) {
      var type = column.StoreType;
      // JSON null becomes DBNull.Value, the value ADO.NET parameters take for SQL NULL.
      if (value.ValueKind == JsonValueKind.Null) {
         return DBNull.Value;
      }

      if (type == typeof(byte[])) {
         return value.GetBytesFromBase64();
      }
      if (type == typeof(bool)) {
         // Value converters can store bools as numbers, not JSON bools.
         return value.ValueKind == JsonValueKind.Number ? value.GetInt64() != 0 : value.GetBoolean();
      }
      if (type == typeof(Guid)) {
         return value.GetGuid();
      }
      if (type == typeof(DateTime)) {
         return value.GetDateTime();
      }
      if (type == typeof(DateTimeOffset)) {
         return value.GetDateTimeOffset();
      }
      if (type == typeof(TimeSpan)) {
         // Parses the constant-format text written on export, e.g. "1.02:03:04" for one day, two
         // hours, three minutes and four seconds.
         return TimeSpan.Parse(value.GetString()!, CultureInfo.InvariantCulture);
      }
      if (type == typeof(string)) {
         // A cell that is not a JSON string keeps its raw JSON text, so the number 12 goes in as
         // "12".
         return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
      }
      if (type == typeof(decimal)) {
         return value.GetDecimal();
      }
      if (type == typeof(double)) {
         return value.GetDouble();
      }
      if (type == typeof(float)) {
         return value.GetSingle();
      }
      if (type == typeof(long)) {
         return value.GetInt64();
      }
      if (type == typeof(int)) {
         // Out-of-range numbers throw rather than wrap. For example, 3000000000 in an int column
         // fails the import.
         return value.GetInt32();
      }
      if (type == typeof(short)) {
         return value.GetInt16();
      }
      if (type == typeof(byte)) {
         return value.GetByte();
      }

      return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
   }

   /// <summary>
   /// Skips the open when the context already holds the connection open, for
   /// instance inside a transaction the caller began.
   /// </summary>
   private static async Task<bool> OpenAsync(DbConnection connection, CancellationToken cancellationToken) {
      if (connection.State == ConnectionState.Open) {
         return false;
      }
      await connection.OpenAsync(cancellationToken);
      return true;
   }

   /// <summary>
   /// Writes one cell, read back as the CLR type the column was snapshotted
   /// from so the value round-trips: a <see cref="DateTimeOffset"/> column
   /// comes off the SQLite connection as a bare string.
   /// </summary>
   protected virtual void WriteValue(Utf8JsonWriter writer, BackupColumn column, DbDataReader reader, int index) {
      // Checked first because the typed getters below do not accept a NULL cell.
      if (reader.IsDBNull(index)) {
         writer.WriteNullValue();
         return;
      }

      var type = column.StoreType;
      if (type == typeof(DateTime)) {
         writer.WriteStringValue(reader.GetDateTime(index));
         return;
      }
      if (type == typeof(DateTimeOffset)) {
         writer.WriteStringValue(reader.GetFieldValue<DateTimeOffset>(index));
         return;
      }
      if (type == typeof(Guid)) {
         writer.WriteStringValue(reader.GetGuid(index));
         return;
      }
      if (type == typeof(TimeSpan)) {
         // TimeSpan.ToString() uses the constant "c" format, which does not vary by culture and is
         // what ReadValue parses.
         writer.WriteStringValue(reader.GetFieldValue<TimeSpan>(index).ToString());
         return;
      }

      var value = reader.GetValue(index);
      switch (value) {
         // Written as a JSON boolean, while ReadValue also accepts numbers, with 0 as false.
         case bool boolean:
            writer.WriteBooleanValue(boolean);
            break;
         case byte[] bytes:
            writer.WriteBase64StringValue(bytes);
            break;
         case string text:
            writer.WriteStringValue(text);
            break;
         case DateTime date:
            writer.WriteStringValue(date);
            break;
         case DateTimeOffset offset:
            writer.WriteStringValue(offset);
            break;
         case Guid guid:
            writer.WriteStringValue(guid);
            break;
         case decimal number:
            writer.WriteNumberValue(number);
            break;
         case double number:
            writer.WriteNumberValue(number);
            break;
         case float number:
            writer.WriteNumberValue(number);
            break;
         case long number:
            writer.WriteNumberValue(number);
            break;
         case int number:
            writer.WriteNumberValue(number);
            break;
         case short number:
            // short and byte are widened to int, and ReadValue narrows them back with GetInt16 and
            // GetByte.
            writer.WriteNumberValue((int)number);
            break;
         case byte number:
            writer.WriteNumberValue((int)number);
            break;
         default:
            // Written as invariant-culture text, so its form does not depend on the machine's
            // culture.
            writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            break;
      }
   }
}
