namespace TerminalManagementsystem.Data;

/// <summary>
/// Die hochgeladene Datei ist kein Backup oder stammt aus einer Version, aus der
/// sich nicht übernehmen lässt. Die Meldung ist für die Anzeige bestimmt.
/// </summary>
public sealed class BackupFileException : Exception
{
    /// <summary>
    /// Private, so every message comes from the factories below and stays fit for display.
    /// </summary>
    private BackupFileException(string message) : base(message)
    {
    }

    public static BackupFileException Invalid(string name) =>
        new($"Die Datei \"{name}\" ist kein gültiges Backup.");

    /// <summary>
    /// Both versions are inserted into the text as given; no comparison happens here.
    /// </summary>
    public static BackupFileException TooOld(string version, string minimum) =>
        new($"Das Backup wurde mit Version {version} erstellt. Eingespielt werden nur Backups ab Version {minimum}.");
}
