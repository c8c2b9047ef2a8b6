namespace TerminalManagementsystem.Data;

/// <summary>
/// Was der Zeitplan fuer die zyklische Sicherung ergibt.
/// </summary>
public enum BackupRun
{
    Disabled,
    NotDue,
    Due
}

/// <summary>
/// Ob ein Backup nach seiner Version eingespielt werden darf.
/// </summary>
public enum BackupVersionVerdict
{
    Ok,
    Unknown,
    TooOld
}
