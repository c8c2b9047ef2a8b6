/*
 * Stores the backup configuration as rows of the general parameter table: the directory under
 * BackupDirectory, the minimum restorable version under BackupMinimumVersion, and the schedule as
 * serialized JSON under BackupSettings. ReadAsync turns those rows into BackupScheduleSettings,
 * with fallbacks for blank or out-of-range values. Validate, ValidateDirectory and WriteAsync
 * guard the values being saved. Options, Store and Select then build the backup library objects
 * from the settings, and Seed and MinimumVersionSeed provide the initial rows.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup;
using BRIRENEX.Backup.Catalog;
using BRIRENEX.Backup.Model;
using BRIRENEX.Backup.Storage;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Parameter mit den Einstellungen des Backups. Sie liegen bei den übrigen Parametern
/// und lassen sich wie jeder andere ändern.
/// </summary>
public static class BackupParameters
{
    public const string Settings = "BackupSettings";
    public const string Directory = "BackupDirectory";
    public const string MinimumVersion = "BackupMinimumVersion";

    public const string ParameterTable = "Parameter";

    public const string DefaultMinimumVersion = "3.2.6";

    public const int DefaultIntervalInHours = 24;

    public const int DefaultKeep = 10;

    /// <summary>
    /// Präfix der Backup-Dateien, hartkodiert.
    /// </summary>
    public const string Prefix = "Backup";

    private const string IntervalTooSmall = "Das Backup-Intervall muss mindestens eine Stunde betragen.";
    private const string KeepTooSmall = "Es muss mindestens ein Backup aufbewahrt werden.";

    /// <summary>
    /// Fixed negative ids of the two seeded parameter rows.
    /// </summary>
    public const int SeedParameterId = -1;
    public const int MinimumVersionSeedParameterId = -2;

    /// <summary>
    /// Standardprofil: die als Standard markierten Funktionen.
    /// Was dazugehört steht in <c>Data/BackupFeatures.json</c>.
    /// </summary>
    public static IReadOnlyList<string> DefaultFeatures => BackupFeatures.StandardKeys;

    public static Task<string> MinimumVersionAsync(TMSContext context) =>
        Parameters.GetParameter(context, MinimumVersion, DefaultMinimumVersion, DefaultMinimumVersion);

    public static async Task WriteDirectoryAsync(TMSContext context, string directory) => await Parameters.SetParameter(
        context, Directory, directory, DefaultDirectory, ParameterBeschreibungDictionary.GetParameterBeschreibung(Directory));

    /// <summary>
    /// Prüft, ob ein Backup eingespielt werden darf. Backups unter der Mindestversion sind
    /// zu alt, eine nicht lesbare Backup-Version ist unbekannt, eine nicht lesbare
    /// Mindestversion lässt jedes Backup durch.
    /// </summary>
    public static BackupVersionVerdict Check(string version, string minimum)
    {
        // Version.TryParse needs at least major.minor, so "3" yields Unknown. "3.2.5" against
        // "3.2.6" is TooOld, and any parsable backup version against an unparsable minimum is Ok.
        if (!Version.TryParse(version, out var backupVersion)) {
            return BackupVersionVerdict.Unknown;
        }
        if (!Version.TryParse(minimum, out var required)) {
            return BackupVersionVerdict.Ok;
        }
        // A version with fewer parts ranks lower, so "3.2" is below "3.2.0" and counts as TooOld
        // against it.
        return backupVersion < required ? BackupVersionVerdict.TooOld : BackupVersionVerdict.Ok;
    }

    public static async Task<BackupScheduleSettings> ReadAsync(TMSContext context)
    {
        var directory = await Parameters.GetParameter(
            context, Directory, DefaultDirectory, DefaultDirectory);
        var document = Deserialize(await Parameters.GetParameter(
            context, Settings, DefaultSettings, DefaultSettings));

        // Out-of-range stored values are replaced, not rejected. An interval below 1 becomes 24
        // hours, keep below 1 becomes 10, and a blank directory becomes DefaultDirectory. A null
        // table list becomes empty, which Select reads as all tables.
        return new BackupScheduleSettings {
            Enabled = document.Active,
            Directory = string.IsNullOrWhiteSpace(directory) ? DefaultDirectory : directory.Trim(),
            Prefix = Prefix,
            Interval = TimeSpan.FromHours(document.IntervalInHours >= 1
                ? document.IntervalInHours
                : DefaultIntervalInHours),
            Keep = document.Keep >= 1 ? document.Keep : DefaultKeep,
            Tables = document.Tables ?? [],
            Dependencies = DependencyMode.All
        };
    }

    /// <summary>
    /// Prüft den Verzeichnispfad: Er muss eingetragen, für das Betriebssystem dieses
    /// Servers passend und absolut sein.
    /// </summary>
    public static string? ValidateDirectory(string directory)
    {
        if (string.IsNullOrWhiteSpace(directory)) {
            return "Es ist kein Backup-Verzeichnis eingetragen.";
        }
        // The foreign-path check runs before the rooted check so a path from the other operating
        // system gets its own message instead of the generic one.
        if (IsForeign(directory)) {
            return OperatingSystem.IsWindows()
                ? $"Das Backup-Verzeichnis \"{directory}\" ist ein Linux-Pfad, dieser Server läuft unter Windows."
                : $"Das Backup-Verzeichnis \"{directory}\" ist ein Windows-Pfad, dieser Server läuft unter Linux.";
        }
        return Path.IsPathRooted(directory)
            ? null
            : $"Das Backup-Verzeichnis \"{directory}\" ist auf diesem Server kein absoluter Pfad. Es wird über den Parameter BackupDirectory gesetzt.";
    }

    private static bool IsForeign(string directory)
    {
        // On Windows a leading slash is foreign. Elsewhere any backslash, or a drive form such as
        // "D:" at the start, is foreign, so "D:/Backup" is rejected on Linux.
        return OperatingSystem.IsWindows() ? directory.StartsWith('/') : directory.Contains('\\') || directory.Length > 1 && directory[1] == ':' && char.IsLetter(directory[0]);
    }

    /// <summary>
    /// Prüft Intervall und Anzahl der aufzubewahrenden Backups und liefert die Meldung
    /// zum ersten Fehler.
    /// </summary>
    public static string? Validate(int intervalInHours, int keep)
    {
        // Same checks and messages as WriteAsync, returned instead of thrown so a form can show
        // them. Any hour count of at least one passes, not only the keys of Intervals.
        if (intervalInHours < 1) {
            return IntervalTooSmall;
        }
        if (keep < 1) {
            return KeepTooSmall;
        }
        return null;
    }

    /// <param name="tables">
    /// <see langword="null"/> speichert eine leere Liste.
    /// </param>
    public static async Task WriteAsync(
        TMSContext context, bool enabled, int intervalInHours, int keep,
        IReadOnlyList<string>? tables)
    {
        if (intervalInHours < 1) {
            throw new ArgumentOutOfRangeException(nameof(intervalInHours), IntervalTooSmall);
        }
        if (keep < 1) {
            throw new ArgumentOutOfRangeException(nameof(keep), KeepTooSmall);
        }

        // Tables is copied into a new array, and null stores an empty list, which later means
        // every table.
        var document = new BackupSettingsDocument {
            Active = enabled,
            IntervalInHours = intervalInHours,
            Keep = keep,
            Tables = [.. tables ?? []]
        };

        await Parameters.SetParameter(
            context, Settings, Serialize(document), DefaultSettings,
            ParameterBeschreibungDictionary.GetParameterBeschreibung(Settings));
    }

    /// <summary>
    /// Optionen der Sicherung: die Beschreibung der Funktionen als Metadaten und für
    /// jede Tabelle mit geschützten Spalten ein eigener Handler.
    /// </summary>
    public static BackupOptions Options()
    {
        var options = new BackupOptions {
            Metadata = BackupFeatures.Metadata
        };

        // Each table in ProtectedColumns gets its own handler; the indexer replaces any handler
        // already set for that table name.
        foreach (var (table, columns) in BackupSecrets.ProtectedColumns) {
            options.Handlers[table] = new ProtectedColumnHandler(columns);
        }
        return options;
    }

    public static FileSystemBackupStore Store(BackupScheduleSettings settings) =>
        new(settings.Directory, settings.Prefix, settings.Keep);

    public static BackupSelection Select(DbContext context, BackupScheduleSettings settings)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(settings);

        var catalog = BackupCatalog.Create(context);
        var request = new BackupRequest();
        // An empty table list includes every catalog table. Each table is added with the
        // configured dependency mode, which ReadAsync always sets to All.
        var tables = settings.Tables.Count > 0
            ? settings.Tables
            : catalog.Tables.Select(table => table.Name);

        foreach (var table in tables) {
            request.Include(table, settings.Dependencies);
        }
        // Settings produced by ReadAsync leave this list empty, so the loop does nothing for them.
        foreach (var foreignKey in settings.IgnoreForeignKeys) {
            request.IgnoreForeignKeys(foreignKey);
        }

        return catalog.Select(request);
    }

    private static string Serialize(BackupSettingsDocument document) =>
        JsonSerializer.Serialize(document);

    /// <summary>
    /// Ein leerer oder nicht lesbarer Wert ergibt die Vorgaben.
    /// </summary>
    private static BackupSettingsDocument Deserialize(string value)
    {
        // Blank text, invalid JSON and the JSON literal null all fall back to a new document;
        // ReadAsync then applies its own range fallbacks.
        if (string.IsNullOrWhiteSpace(value)) {
            return new BackupSettingsDocument();
        }
        try {
            return JsonSerializer.Deserialize<BackupSettingsDocument>(value) ?? new BackupSettingsDocument();
        }
        catch (JsonException) {
            return new BackupSettingsDocument();
        }
    }

    /// <summary>
    /// Die Intervalle in Stunden, die man wählen kann.
    /// </summary>
    public static IReadOnlyDictionary<int, string> Intervals { get; } =
        new Dictionary<int, string> {
            [1] = "Stündlich",
            [6] = "Alle 6 Stunden",
            [12] = "Alle 12 Stunden",
            [24] = "Täglich",
            [48] = "Alle 2 Tage",
            [168] = "Wöchentlich"
        };

    /// <summary>
    /// Verzeichnis Backup neben der Anwendung.
    /// </summary>
    public static string DefaultDirectory { get; } =
        Path.Combine(AppContext.BaseDirectory, "Backup");

    /// <summary>
    /// Serialized form of a new document; serves both as the read fallback and as the seeded
    /// default of BackupSettings.
    /// </summary>
    public static string DefaultSettings { get; } = Serialize(new BackupSettingsDocument());

    /// <summary>
    /// If no description is registered for the parameter name, the seed row gets the text Keine
    /// Beschreibung.
    /// </summary>
    public static Parameter Seed { get; } = new() {
        ParameterId = SeedParameterId,
        Parametername = Settings,
        Parameterwert = DefaultSettings,
        ParameterDefault = DefaultSettings,
        Parameterbeschreibung = ParameterBeschreibungDictionary.GetParameterBeschreibung(Settings) ?? "Keine Beschreibung"
    };

    public static Parameter MinimumVersionSeed { get; } = new() {
        ParameterId = MinimumVersionSeedParameterId,
        Parametername = MinimumVersion,
        Parameterwert = DefaultMinimumVersion,
        ParameterDefault = DefaultMinimumVersion,
        Parameterbeschreibung = ParameterBeschreibungDictionary.GetParameterBeschreibung(MinimumVersion) ?? "Keine Beschreibung"
    };
}
