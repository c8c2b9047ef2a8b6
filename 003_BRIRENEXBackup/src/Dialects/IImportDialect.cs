/*
 * Declares the database-specific steps of an import: switching foreign keys off and on, handling
 * preserved keys and key sequences per table, and producing insert SQL.
 */
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup.Model;

namespace BRIRENEX.Backup.Dialects;

public interface IImportDialect {
    Task DisableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken);
    Task EnableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken);
    Task BeginPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken);
    Task EndPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken);
    Task ResetKeySequenceAsync(DbContext context, BackupTable table, CancellationToken cancellationToken);
    /// <summary>
    /// The only synchronous member; it returns SQL text built from column and placeholder strings
    /// the caller has already formatted.
    /// </summary>
    string BuildInsert(DbContext context, BackupTable table, string columns, string placeholders, string generatedKeyColumn);
}
