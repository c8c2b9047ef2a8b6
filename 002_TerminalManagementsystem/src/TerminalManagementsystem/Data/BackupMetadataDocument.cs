using System.Text.Json.Serialization;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Beschreibung einer Sicherung: mit welcher Version sie erstellt wurde und
/// welche Funktionen diese Version kannte. Was eine Funktion bedeutet, steht in
/// <c>Data/BackupFeatures.json</c>.
/// </summary>
public sealed class BackupMetadataDocument
{
    /// <summary>
    /// Version der TMS, die das Backup erstellt hat.
    /// </summary>
    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Funktionen samt der dort zum Zeitpunkt der Sicherung stehenden Tabellen.
    /// </summary>
    [JsonPropertyName("features")]
    public BackupFeatureGroup[] Features { get; set; } = [];
}
