using System.Text.Json;

namespace BRIRENEX.Backup.Model;

/// <summary>La testa di un backup: formato, data, provider, tabelle e metadati liberi.</summary>
public sealed class BackupManifest
{
    /// <summary>
    /// Mirrors the header the exporter writes: format, createdAt, provider, tables and optional
    /// metadata.
    /// </summary>
    public BackupManifest(int format, DateTimeOffset createdAt, string? provider, IReadOnlyList<BackupManifestTable> tables, JsonElement? metadata = null)
    {
        Format = format;
        CreatedAt = createdAt;
        Provider = provider;
        Tables = tables;
        Metadata = metadata;
    }

    public int Format { get; }

    public DateTimeOffset CreatedAt { get; }

    public string? Provider { get; }

    public IReadOnlyList<BackupManifestTable> Tables { get; }

    /// <summary>
    /// Null when the backup carried no metadata. Kept as raw JSON because its shape is free.
    /// </summary>
    public JsonElement? Metadata { get; }
}

/// <summary>Una tabella del manifest con il numero delle sue righe.</summary>
public sealed class BackupManifestTable
{
    public BackupManifestTable(string name, long rows, bool foreignKeysIgnored)
    {
        Name = name;
        Rows = rows;
        ForeignKeysIgnored = foreignKeysIgnored;
    }

    public string Name { get; }

    public long Rows { get; }

    /// <summary>
    /// The exporter writes this flag only when it is true, so when it is absent it reads as false.
    /// </summary>
    public bool ForeignKeysIgnored { get; }

    public override string ToString() => $"{Name} ({Rows})";
}
