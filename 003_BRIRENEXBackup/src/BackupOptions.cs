using BRIRENEX.Backup.Handlers;

namespace BRIRENEX.Backup;

/// <summary>
/// Opzioni dell'export.
/// </summary>
public sealed class BackupOptions
{
    public bool PreservePrimaryKeys { get; set; } = true;

    /// <summary>
    /// Off by default, so the JSON is written without whitespace. Turning it on makes the backup
    /// easier to read but larger.
    /// </summary>
    public bool Indented { get; set; }

    /// <summary>Metadati liberi che l'export scrive nel manifest.</summary>
    public object? Metadata { get; set; }

    /// <summary>Handler per tabella: l'export li consulta per nome.</summary>
    public IDictionary<string, ITableHandler> Handlers { get; } = new Dictionary<string, ITableHandler>(StringComparer.OrdinalIgnoreCase);
}
