using System.Text.Json;
using BRIRENEX.Konnektor.Data;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Die im Backup auswählbaren Funktionen. Ihre Form liegt als
/// <c>Data/BackupFeatures.json</c> neben der Anwendung und wird beim ersten Zugriff
/// gelesen. Dort steht je Funktion ein Block aus zusammengehörenden Tabellen.
/// Hier steht also nichts über Tabellen.
/// </summary>
public static class BackupFeatures
{
    /// <summary>
    /// Dateiname der gebundenen Definition.
    /// </summary>
    public const string FileName = "BackupFeatures.json";

    /// <summary>
    /// Kennung eines frei gewählten Restes: das Präfix vor dem Namen der Tabelle.
    /// </summary>
    public const string RestKeyPrefix = "Tabelle_";

    public const string RestTitle = "Einzelne Tabellen";

    /// <summary>
    /// Loaded once, on first use. Lazy caches a failure, so a missing or broken file keeps throwing
    /// on every access until the process restarts.
    /// </summary>
    private static readonly Lazy<BackupFeatureDefinition> Definition = new(Load);

    /// <summary>
    /// Die Definition in ihrer Reihenfolge, wie sie in der Anzeige erscheinen.
    /// </summary>
    public static IReadOnlyList<BackupFeatureGroup> Groups => Definition.Value.Groups;

    public static IEnumerable<BackupFeature> All => Groups.SelectMany(group => group.Features);

    /// <summary>
    /// Funktionen, die zum Standardprofil gehören.
    /// </summary>
    public static IReadOnlyList<string> StandardKeys =>
        [.. All.Where(feature => feature.Standard).Select(feature => feature.Key)];

    /// <summary>
    /// Tabellen je im Profil markierter Funktion. Tabellen, die zu keiner
    /// Funktion gehören, werden nicht berücksichtigt.
    /// </summary>
    public static IReadOnlyList<string> TablesOf(IEnumerable<string> keys)
    {
        // Keys are compared ignoring case, and unknown keys are skipped. A table shared by two
        // features appears once, in the spelling it first has in the definition.
        var wanted = new HashSet<string>(keys, StringComparer.OrdinalIgnoreCase);
        return [.. All.Where(feature => wanted.Contains(feature.Key)).SelectMany(feature => feature.Tables).Distinct(StringComparer.OrdinalIgnoreCase)];
    }

    /// <summary>
    /// Welche Funktionen in einer Sicherung vorkommen. Zählt als vorhanden, wer alle
    /// Tabellen der Funktion enthält. Fehlt auch nur eine, bleibt die Funktion ungenannt.
    /// </summary>
    public static IReadOnlyList<string> KeysOf(IEnumerable<string> tables)
    {
        var present = new HashSet<string>(tables, StringComparer.OrdinalIgnoreCase);
        // Length > 0 matters here: All over an empty table list is true, which would report the
        // feature present in every backup.
        return [.. All
            .Where(feature => feature.Tables.Length > 0 && feature.Tables.All(present.Contains))
            .Select(feature => feature.Key)];
    }

    /// <summary>
    /// Beschreibung der in dieser TMS-Version verfügbaren Funktionen, wie sie in
    /// jedes Backup aufgenommen wird.
    /// </summary>
    public static BackupMetadataDocument Metadata =>
        new() { Version = AppRelease.Version, Features = [.. Groups] };

    /// <summary>
    /// Die Version, mit der ein Backup erstellt wurde.
    /// </summary>
    public static string? VersionOf(JsonElement? metadata)
    {
        return Read(metadata)?.Version;
    }

    public static IReadOnlyList<BackupFeatureGroup> GroupsOf(JsonElement? metadata)
    {
        // Missing, non-object or unreadable metadata gives an empty list, not an error.
        return Read(metadata)?.Features ?? [];
    }

    private static BackupMetadataDocument? Read(JsonElement? metadata)
    {
        // This covers both a null element and JSON values other than an object, such as an array
        // or a string.
        if (metadata is not { ValueKind: JsonValueKind.Object }) {
            return null;
        }
        try {
            return JsonSerializer.Deserialize<BackupMetadataDocument>(metadata.Value);
        }
        catch (JsonException) {
            return null;
        }
    }

    /// <summary>
    /// Die Auswahl einer Sicherung: je Funktion die, deren Tabellen alle enthalten sind.
    /// Was übrig bleibt, liegt als eigener Eintrag dahinter, einzeln anzuhaken.
    /// </summary>
    public static IReadOnlyList<BackupFeatureGroup> Offer(
        IReadOnlyList<BackupFeatureGroup> groups, IEnumerable<string> tables)
    {
        // Example: the backup holds A, B and C, with feature X = {A, B} and Y = {B, D}. X is
        // offered and Y is dropped. C alone becomes "Tabelle_C" under RestTitle.
        var present = new HashSet<string>(tables, StringComparer.OrdinalIgnoreCase);
        var covered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var offer = new List<BackupFeatureGroup>();

        foreach (var group in groups) {
            var features = group.Features
                .Where(feature => feature.Tables.Length > 0 && feature.Tables.All(present.Contains))
                .ToArray();
            if (features.Length == 0) {
                continue;
            }
            // Only tables of offered features count as covered. Tables of an incomplete feature
            // end up in the rest.
            foreach (var table in features.SelectMany(feature => feature.Tables)) {
                covered.Add(table);
            }
            offer.Add(new BackupFeatureGroup { Titel = group.Titel, Features = features });
        }

        // Sorted ordinally, so the rest list has a stable order independent of the order of tables
        // in the backup.
        var remainder = present
            .Except(covered, StringComparer.OrdinalIgnoreCase)
            .OrderBy(table => table, StringComparer.Ordinal)
            .ToArray();
        if (remainder.Length > 0) {
            offer.Add(new BackupFeatureGroup {
                Titel = RestTitle,
                Features = [.. remainder.Select(table => new BackupFeature {
                    Key = RestKeyPrefix + table,
                    Titel = table,
                    Tables = [table]
                })]
            });
        }
        return offer;
    }

    /// <summary>
    /// Tabellen der in <paramref name="keys"/> benannten Funktionen, für die
    /// Wiederherstellung aus einer Sicherung, deren Inhalt über
    /// <see cref="Offer"/> ausgewählt wurde.
    /// </summary>
    public static IReadOnlyList<string> TablesOf(
        IEnumerable<BackupFeatureGroup> groups, IEnumerable<string> keys)
    {
        // Takes the groups built by Offer, so rest keys like "Tabelle_C" resolve to their single
        // table. The overload without groups searches only the definition and would skip them.
        var wanted = new HashSet<string>(keys, StringComparer.OrdinalIgnoreCase);
        return [.. groups
            .SelectMany(group => group.Features)
            .Where(feature => wanted.Contains(feature.Key))
            .SelectMany(feature => feature.Tables)
            .Distinct(StringComparer.OrdinalIgnoreCase)];
    }

    /// <summary>
    /// Pfad der Definitionsdatei im Verzeichnis Data neben der Anwendung.
    /// </summary>
    public static string Path =>
        System.IO.Path.Combine(AppContext.BaseDirectory, "Data", FileName);

    /// <summary>
    /// Liest die Definition dieser Version. Fehlt sie oder ist sie nicht lesbar,
    /// wird eine Ausnahme geworfen.
    /// </summary>
    private static BackupFeatureDefinition Load()
    {
        var path = Path;
        if (!File.Exists(path)) {
            throw new FileNotFoundException(
                $"Die Definition der Backup-Bereiche fehlt: {path}", path);
        }

        // Deserialize returns null only when the file holds the JSON literal null. Malformed JSON
        // throws JsonException instead.
        return JsonSerializer.Deserialize<BackupFeatureDefinition>(
                   File.ReadAllText(path))
               ?? throw new InvalidOperationException(
                   $"Die Definition der Backup-Bereiche in {path} konnte nicht gelesen werden.");
    }
}
