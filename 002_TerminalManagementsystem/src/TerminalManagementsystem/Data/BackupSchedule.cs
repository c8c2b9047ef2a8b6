using BRIRENEX.Backup;
using BRIRENEX.Backup.Catalog;
using BRIRENEX.Backup.Storage;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Entscheidet, ob eine Sicherung fällig ist.
/// </summary>
public static class BackupSchedule
{
    public static bool IsEnabled(BackupScheduleSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // A blank directory disables the schedule even when Enabled is set.
        return settings.Enabled && !string.IsNullOrWhiteSpace(settings.Directory);
    }

    /// <summary>
    /// Fällig ist die Sicherung, wenn es noch keine gibt oder die neueste älter als das Intervall ist.
    /// </summary>
    public static BackupRun Next(BackupScheduleSettings settings, BackupFile? newest, DateTimeOffset now)
    {
        if (!IsEnabled(settings)) {
            return BackupRun.Disabled;
        }
        // Example: a newest backup at 08:00 UTC with a 24-hour interval is not due at 07:59 the
        // next day, but is due from 08:00 on. With no backup at all, a run is always due.
        if (newest is not null && newest.CreatedAt + settings.Interval > now.ToUniversalTime()) {
            return BackupRun.NotDue;
        }
        return BackupRun.Due;
    }
}

/// <summary>
/// Wie oft die Sicherung laufen soll, wo sie liegt und was gesichert wird.
/// </summary>
public class BackupScheduleSettings
{
    public bool Enabled { get; set; }
    public string Directory { get; set; } = string.Empty;

    /// <summary>
    /// Immer <see cref="BackupParameters.Prefix"/>.
    /// </summary>
    public string Prefix { get; set; } = BackupParameters.Prefix;

    public int Keep { get; set; } = BackupParameters.DefaultKeep;
    /// <summary>
    /// 24 / 24.0 gives one day, the same span as DefaultIntervalInHours.
    /// </summary>
    public TimeSpan Interval { get; set; } = TimeSpan.FromDays(BackupParameters.DefaultIntervalInHours / 24.0);

    /// <summary>
    /// Die zu sichernden Tabellen. Leer sichert alle Tabellen des Katalogs.
    /// </summary>
    public IReadOnlyList<string> Tables { get; set; } = [];

    public DependencyMode Dependencies { get; set; } = DependencyMode.All;
    public IReadOnlyList<string> IgnoreForeignKeys { get; set; } = [];
}
