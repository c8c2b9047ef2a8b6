/*
 * Restores tables from a JSON backup into an EF Core context. ImportAsync parses the whole stream
 * and reads the header through Manifest. It checks the format and that every requested table
 * exists both in the backup and in the catalog. Then, in one transaction (its own unless the
 * caller already has one), it deletes the chosen tables in reverse catalog order and refills them
 * in catalog order, each through the handler from the options or the model default. The dialect
 * wraps this with foreign-key switching for tables flagged in the header and, when keys are
 * preserved, with steps before and after each table; one KeyMap is shared by every table of a run.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup.Catalog;
using BRIRENEX.Backup.Dialects;
using BRIRENEX.Backup.Handlers;
using BRIRENEX.Backup.Model;

namespace BRIRENEX.Backup.Json;

/// <summary>
/// L'import di quanto scrive <see cref="JsonBackupExporter"/>: le tabelle scelte vengono svuotate
/// e riempite di nuovo nell'ordine del catalogo, tutto in una transazione. Le righe di ciascuna
/// le scrive il suo handler.
/// </summary>
public sealed class JsonBackupImporter
{
    private readonly BackupOptions _options;

    public JsonBackupImporter(BackupOptions? options = null)
    {
        // A null argument falls back to a default BackupOptions, so _options is never null.
        _options = options ?? new BackupOptions();
    }

    /// <summary>
    /// Reads only the header. Throws <see cref="JsonException"/> for text that is no JSON object and
    /// <see cref="KeyNotFoundException"/> when a header field is missing.
    /// </summary>
    public static async Task<BackupManifest> ReadManifestAsync(Stream source, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);
        using var document = await JsonDocument.ParseAsync(source, cancellationToken: cancellationToken);
        // The stream is parsed in full even though only the header fields are read from it.
        return Manifest(document.RootElement);
    }

    /// <param name="tables">The tables to restore; null restores every table of the backup.</param>
    public async Task<ImportReport> ImportAsync(DbContext context, Stream source, IReadOnlyList<string>? tables, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(source);

        using var document = await JsonDocument.ParseAsync(source, cancellationToken: cancellationToken);
        var manifest = Manifest(document.RootElement);
        // Only newer formats are refused: with FormatVersion 3, a backup of format 2 passes and
        // one of format 4 throws before any table is touched.
        if (manifest.Format > JsonBackupExporter.FormatVersion)
        {
            throw new InvalidOperationException($"The backup has format {manifest.Format}; this version reads up to {JsonBackupExporter.FormatVersion}.");
        }

        // Names match case-insensitively, so ToDictionary throws ArgumentException when the header
        // lists two names differing only in case.
        var inBackup = manifest.Tables.ToDictionary(table => table.Name, StringComparer.OrdinalIgnoreCase);
        // Null wants every backup table. An empty list passes all checks and still opens and
        // commits a transaction that deletes nothing, returning an empty row map.
        var wanted = tables ?? manifest.Tables.Select(table => table.Name).ToList();
        var missing = wanted.Where(name => !inBackup.ContainsKey(name)).ToList();
        if (missing.Count > 0)
        {
            throw new InvalidOperationException($"The backup does not contain these tables: {string.Join(", ", missing)}.");
        }

        var catalog = BackupCatalog.Create(context);
        var unknown = wanted.Where(name => catalog.Find(name) is null).ToList();
        if (unknown.Count > 0)
        {
            throw new InvalidOperationException($"The database has no tables named {string.Join(", ", unknown)}.");
        }

        // Catalog order: every table comes after the tables its foreign keys point at.
        var selected = new HashSet<string>(wanted, StringComparer.OrdinalIgnoreCase);
        // The order comes from catalog.Tables, not from the caller's list, so duplicate names in
        // tables collapse into one import.
        var ordered = catalog.Tables.Where(table => selected.Contains(table.Name)).ToList();
        var withoutChecks = ordered.Where(table => inBackup[table.Name].ForeignKeysIgnored).ToList();
        var data = document.RootElement.GetProperty("data");
        var dialect = ImportDialect.For(context);
        var keys = new KeyMap();
        var rows = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        // Eine eigene Transaktion nur, wenn der Aufrufer keine offen hat.
        await using var transaction = context.Database.CurrentTransaction is null
            ? await context.Database.BeginTransactionAsync(cancellationToken)
            : null;

        if (withoutChecks.Count > 0)
        {
            await dialect.DisableForeignKeysAsync(context, withoutChecks, cancellationToken);
        }

        // Emptied in reverse order so no row is removed before the rows that point at it.
        for (var i = ordered.Count - 1; i >= 0; i--)
        {
            await context.Database.ExecuteSqlRawAsync("DELETE FROM " + ImportDialect.Delimit(context, ordered[i]), cancellationToken);
        }

        foreach (var table in ordered)
        {
            // The data key is looked up with the header's spelling, because GetProperty is
            // case-sensitive while the catalog name may differ in case; an absent key throws
            // KeyNotFoundException.
            var tableRows = data.GetProperty(inBackup[table.Name].Name);
            if (_options.PreservePrimaryKeys)
            {
                await dialect.BeginPreservedKeysAsync(context, table, cancellationToken);
            }
            var importContext = new TableImportContext(context, table, tableRows, _options.PreservePrimaryKeys, keys);
            // The handler's return value is stored as the row count under the catalog's spelling
            // of the name.
            rows[table.Name] = await Handler(table).ImportAsync(importContext, cancellationToken);
            if (_options.PreservePrimaryKeys)
            {
                await dialect.EndPreservedKeysAsync(context, table, cancellationToken);
                await dialect.ResetKeySequenceAsync(context, table, cancellationToken);
            }
        }

        if (withoutChecks.Count > 0)
        {
            await dialect.EnableForeignKeysAsync(context, withoutChecks, cancellationToken);
        }
        // With a caller's transaction nothing is committed here. If an exception escapes, the
        // transaction owned here is disposed without commit, which rolls it back.
        if (transaction is not null)
        {
            await transaction.CommitAsync(cancellationToken);
        }

        return new ImportReport(manifest.Format, manifest.CreatedAt, manifest.Provider, rows);
    }

    private static BackupManifest Manifest(JsonElement root)
    {
        if (root.ValueKind != JsonValueKind.Object)
        {
            throw new JsonException("A backup is a JSON object.");
        }

        // A missing foreignKeysIgnored counts as false; name, rows, format and createdAt are
        // required and throw KeyNotFoundException when absent.
        var tables = root.GetProperty("tables").EnumerateArray()
            .Select(table => new BackupManifestTable(
                table.GetProperty("name").GetString()!,
                table.GetProperty("rows").GetInt64(),
                table.TryGetProperty("foreignKeysIgnored", out var ignored) && ignored.GetBoolean()))
            .ToList();
        // The metadata is cloned so it stays valid after the JsonDocument that owns it is
        // disposed.
        JsonElement? metadata = root.TryGetProperty("metadata", out var meta) ? meta.Clone() : null;
        var provider = root.TryGetProperty("provider", out var name) ? name.GetString() : null;

        return new BackupManifest(root.GetProperty("format").GetInt32(), root.GetProperty("createdAt").GetDateTimeOffset(), provider, tables, metadata);
    }

    private ITableHandler Handler(BackupTable table)
    {
        // Tables without a registered handler share the single ModelTableHandler.Default.
        return _options.Handlers.TryGetValue(table.Name, out var handler)
            ? handler
            : ModelTableHandler.Default;
    }
}
