using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup.Model;

namespace BRIRENEX.Backup.Dialects;

/// <summary>
/// Refuses. For a provider whose mechanism BRIRENEX.Backup has not been taught — saying so beats restoring
/// rows whose constraints cannot be handled.
/// </summary>
public sealed class UnsupportedImportDialect : IImportDialect
{
    /// <summary>
    /// This is used only to name the provider in the error message.
    /// </summary>
    private readonly string _provider;

    /// <param name="provider">Named in the error, so it identifies the unsupported provider.</param>
    public UnsupportedImportDialect(string provider)
    {
        _provider = provider;
    }

    public Task DisableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken)
    {
        // With no tables there is nothing to refuse.
        if (tables.Count > 0)
            throw Unsupported("disable foreign keys");

        return Task.CompletedTask;
    }

    /// <summary>
    /// As with disabling, an empty table list passes without error.
    /// </summary>
    public Task EnableForeignKeysAsync(DbContext context, IReadOnlyList<BackupTable> tables, CancellationToken cancellationToken)
    {
        if (tables.Count > 0)
            throw Unsupported("enable foreign keys");

        return Task.CompletedTask;
    }

    /// <summary>
    /// Preserved keys and reseeding do nothing here, so only the foreign key steps refuse.
    /// </summary>
    public Task BeginPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) => Task.CompletedTask;

    public Task EndPreservedKeysAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) => Task.CompletedTask;

    public Task ResetKeySequenceAsync(DbContext context, BackupTable table, CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Inserts use the shared ImportDialect.Returning form rather than refusing.
    /// </summary>
    public string BuildInsert(DbContext context, BackupTable table, string columns, string placeholders, string? generatedKeyColumn)
        => ImportDialect.Returning(context, table, columns, placeholders, generatedKeyColumn);

    private NotSupportedException Unsupported(string operation)
        => new(
            $"BRIRENEX.Backup cannot {operation} on provider '{_provider}'. " +
            "Implement IImportDialect for it.");
}
