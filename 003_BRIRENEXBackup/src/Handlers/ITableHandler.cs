/*
 * Counts, exports and imports one table, each yielding a long; export and import take dedicated
 * context objects, not a DbContext and table.
 */
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup.Dialects;
using BRIRENEX.Backup.Model;

namespace BRIRENEX.Backup.Handlers;

public interface ITableHandler {
    Task<long> CountAsync(DbContext context, BackupTable table, CancellationToken cancellationToken);
    Task<long> ExportAsync(TableExportContext context, CancellationToken cancellationToken);
    Task<long> ImportAsync(TableImportContext context, CancellationToken cancellationToken);
}
