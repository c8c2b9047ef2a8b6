using System.Text.Json.Serialization;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Eine im Backup wählbare Funktion: Ein Block aus zusammengehörenden Tabellen.
/// </summary>
public sealed class BackupFeature
{
    /// <summary>
    /// Die im Backup gespeicherte Kennung. Wer sie hier ändert, macht alte Backups
    /// stumm, weil deren Rest dann als gewöhnliche Tabellen behandelt wird.
    /// </summary>
    [JsonPropertyName("key")]
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// Text shown in the selection. It plays no part in matching.
    /// </summary>
    [JsonPropertyName("titel")]
    public string Titel { get; set; } = string.Empty;

    /// <summary>
    /// Standardmäßig im Backup enthalten; "Standardprofil" trifft genau die Markierten.
    /// </summary>
    [JsonPropertyName("standard")]
    public bool Standard { get; set; }

    /// <summary>
    /// Matched against backup table names ignoring case. A feature with no tables is never counted
    /// as present in a backup.
    /// </summary>
    [JsonPropertyName("tables")]
    public string[] Tables { get; set; } = [];
}

/// <summary>
/// Lookups flatten all groups together, so the grouping only shapes the display.
/// </summary>
public sealed class BackupFeatureGroup
{
    [JsonPropertyName("titel")]
    public string Titel { get; set; } = string.Empty;

    [JsonPropertyName("features")]
    public BackupFeature[] Features { get; set; } = [];
}

/// <summary>
/// Form der Tabellenliste. Als Objekt statt nacktem Array, damit sie später wachsen kann.
/// </summary>
public sealed class BackupFeatureDefinition
{
    [JsonPropertyName("groups")]
    public BackupFeatureGroup[] Groups { get; set; } = [];
}
