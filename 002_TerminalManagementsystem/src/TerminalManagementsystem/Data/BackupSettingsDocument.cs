/*
 * Holds the backup settings: an on/off flag, a run interval that defaults to 24 hours, a retention
 * count that defaults to 10, and a table selection filled from BackupFeatures' standard keys.
 */
using System.Text.Json.Serialization;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Backup settings document.
    /// </summary>
    public class BackupSettingsDocument
    {
        public bool Active { get; set; }
        public int IntervalInHours { get; set; } = 24;
        public int Keep { get; set; } = 10;

        /// <summary>Selected tables by name.</summary>
        public string[] Tables { get; set; } =
            [
                .. BackupFeatures.TablesOf(BackupFeatures.StandardKeys),
            ];
    }
}
