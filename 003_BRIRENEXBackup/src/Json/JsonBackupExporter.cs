/*
 * Writes the selected tables of a DbContext as one JSON document. The document starts with a
 * header: format, UTC creation time, provider name, optional metadata, and each table's name, row
 * count and foreign-key flag. A "data" object follows, holding one array per table. The method
 * rejects selections with dangling references. It counts every table before writing anything, so
 * the header can precede the data. Each table's handler then writes that table's rows, and the
 * method checks the count it returns.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup.Handlers;
using BRIRENEX.Backup.Model;

namespace BRIRENEX.Backup.Json;

/// <summary>
/// L'export JSON di EntityFramework: le tabelle vengono scritte nell'ordine di
/// <see cref="BackupSelection.Tables"/>, e le righe di ciascuna le scrive il suo handler.
/// </summary>
public sealed class JsonBackupExporter
{
    public const int FormatVersion = 1;
    private readonly BackupOptions _options;

    public JsonBackupExporter(BackupOptions? options = null)
    {
        _options = options ?? new BackupOptions();
    }

    public async Task ExportAsync(DbContext context, BackupSelection selection, Stream destination, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(selection);
        ArgumentNullException.ThrowIfNull(destination);

        // A dangling reference stops the export before any byte reaches the destination.
        if (!selection.IsComplete)
        {
            var missing = string.Join(", ", selection.MissingReferences.Select(reference => reference.ToString()));
            throw new InvalidOperationException(
                $"The selection leaves these references dangling: {missing}. Add the referenced tables or ignore the foreign keys of the referencing table.");
        }

        var withoutChecks = new HashSet<string>(selection.TablesWithoutForeignKeyChecks, StringComparer.OrdinalIgnoreCase);

        // Il numero di righe prima di scrivere i dati: il manifest sta in testa.
        var counts = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        // Every count is taken in a full pass before the writer is created, because the header's
        // row counts must come before any data.
        foreach (var table in selection.Tables)
        {
            counts[table.Name] = await Handler(table).CountAsync(context, table, cancellationToken);
        }

        await using var writer = new Utf8JsonWriter(destination, new JsonWriterOptions { Indented = _options.Indented });

        writer.WriteStartObject();
        writer.WriteNumber("format", FormatVersion);
        writer.WriteString("createdAt", DateTimeOffset.UtcNow);
        writer.WriteString("provider", context.Database.ProviderName);
        if (_options.Metadata is not null)
        {
            writer.WritePropertyName("metadata");
            // The runtime type is passed so that all members of the actual object are serialized,
            // not only those of object.
            JsonSerializer.Serialize(writer, _options.Metadata, _options.Metadata.GetType());
        }

        writer.WriteStartArray("tables");
        foreach (var table in selection.Tables)
        {
            writer.WriteStartObject();
            writer.WriteString("name", table.Name);
            writer.WriteNumber("rows", counts[table.Name]);
            if (withoutChecks.Contains(table.Name))
            {
                // The flag is written only when true, so readers should treat its absence as
                // false.
                writer.WriteBoolean("foreignKeysIgnored", true);
            }
            writer.WriteEndObject();
        }
        writer.WriteEndArray();

        writer.WriteStartObject("data");
        foreach (var table in selection.Tables)
        {
            writer.WriteStartArray(table.Name);
            // The handler writes one JSON value per row inside the array opened just above and
            // returns how many it wrote.
            var written = await Handler(table).ExportAsync(new TableExportContext(context, table, writer), cancellationToken);
            writer.WriteEndArray();

            // Example: a table counted at 10 rows whose handler writes 9 throws here, after those
            // 9 rows are already in the writer.
            if (written != counts[table.Name])
            {
                throw new InvalidOperationException($"The handler for '{table.Name}' announced {counts[table.Name]} rows but wrote {written}.");
            }
        }
        writer.WriteEndObject();

        writer.WriteEndObject();
        await writer.FlushAsync(cancellationToken);
    }

    private ITableHandler Handler(BackupTable table)
    {
        // A handler registered in the options wins, matched by table name; with the default
        // options dictionary the match ignores case.
        return _options.Handlers.TryGetValue(table.Name, out var handler)
            ? handler
            : ModelTableHandler.Default;
    }
}
