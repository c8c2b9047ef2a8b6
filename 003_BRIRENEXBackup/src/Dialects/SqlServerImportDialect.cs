using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using BRIRENEX.Backup.Model;

namespace BRIRENEX.Backup.Dialects;

/// <summary>
/// SQL Server. A restore inserts rows with the key values they were saved with, so the table's IDENTITY
/// handling, constraint checks and reseeding are done the SQL Server way.
/// </summary>
public sealed class SqlServerImportDialect : IImportDialect
{
    /// <summary>
    /// SQL Server has no RETURNING clause: the generated key is read back with OUTPUT INSERTED.
    /// </summary>
    public string BuildInsert(DbContext context, BackupTable table, string columns, string placeholders, string? generatedKeyColumn)
    {
        string tableName = ImportDialect.Delimit(context, table);

        if (generatedKeyColumn is null)
            return $"INSERT INTO {tableName} ({columns}) VALUES ({placeholders})";

        // OUTPUT INSERTED takes the bare column name, so only the key column is delimited here,
        // without the table.
        string key = context.GetService<ISqlGenerationHelper>().DelimitIdentifier(generatedKeyColumn);

        // In T-SQL the OUTPUT clause must sit between the column list and VALUES.
        return $"INSERT INTO {tableName} ({columns}) OUTPUT INSERTED.{key} VALUES ({placeholders})";
    }

    /// <summary>SQL Server switches a table's constraints off with NOCHECK CONSTRAINT, one statement per table.</summary>
    public async Task DisableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken)
    {
        // NOCHECK CONSTRAINT ALL also switches off the table's CHECK constraints, not only its
        // foreign keys.
        foreach (BackupTable table in tables)
            await ImportDialect.ExecuteDelimitedAsync(context, "ALTER TABLE " + ImportDialect.Delimit(context, table) + " NOCHECK CONSTRAINT ALL", cancellationToken);
    }

    public async Task EnableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken)
    {
        foreach (BackupTable table in tables)
            await ImportDialect.ExecuteDelimitedAsync(context, "ALTER TABLE " + ImportDialect.Delimit(context, table) + " CHECK CONSTRAINT ALL", cancellationToken);
    }

    /// <summary>SQL Server accepts preserved key values once SET IDENTITY_INSERT is on for the table.</summary>
    public async Task BeginPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken)
    {
        // A table with no generated key column gets no IDENTITY_INSERT statement, because SQL
        // Server rejects it on a table without an identity column.
        if (ImportDialect.GeneratedKeyColumns(table).Count == 0)
            return;

        await ImportDialect.ExecuteDelimitedAsync(context, "SET IDENTITY_INSERT " + ImportDialect.Delimit(context, table) + " ON", cancellationToken);
    }

    /// <summary>
    /// SQL Server allows IDENTITY_INSERT ON for only one table per session at a time, so this must
    /// run before the next table's BeginPreservedKeysAsync.
    /// </summary>
    public async Task EndPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken)
    {
        // This skips exactly the tables BeginPreservedKeysAsync skipped, so ON and OFF stay
        // paired.
        if (ImportDialect.GeneratedKeyColumns(table).Count == 0)
            return;

        await ImportDialect.ExecuteDelimitedAsync(context, "SET IDENTITY_INSERT " + ImportDialect.Delimit(context, table) + " OFF", cancellationToken);
    }

    /// <summary>SQL Server reseeds an IDENTITY column explicitly: DBCC CHECKIDENT ... RESEED moves its next value past the preserved ones.</summary>
    public async Task ResetKeySequenceAsync(DbContext context, BackupTable table, CancellationToken cancellationToken)
    {
        if (ImportDialect.GeneratedKeyColumns(table).Count == 0)
            return;

        // RESEED without a new value moves the identity to the highest value in the column when
        // the current seed is below it.
        await ImportDialect.ExecuteDelimitedAsync(context, "DBCC CHECKIDENT ({0}, RESEED)", [ImportDialect.Delimit(context, table)], cancellationToken);
    }
}
