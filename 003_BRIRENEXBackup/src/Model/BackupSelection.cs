namespace BRIRENEX.Backup.Model;

/// <summary>
/// Il piano dell'export: le tabelle nel loro ordine, i riferimenti mancanti e quelli ignorati.
/// </summary>
public sealed class BackupSelection
{
    /// <summary>
    /// The lists are stored as given. The order of tables is the order of export.
    /// </summary>
    public BackupSelection(
        IReadOnlyList<BackupTable> tables,
        IReadOnlyList<MissingReference> missingReferences,
        IReadOnlyList<MissingReference> suppressedReferences,
        IReadOnlyList<string> tablesWithoutForeignKeyChecks)
    {
        Tables = tables;
        MissingReferences = missingReferences;
        SuppressedReferences = suppressedReferences;
        TablesWithoutForeignKeyChecks = tablesWithoutForeignKeyChecks;
    }

    /// <summary>Le tabelle nell'ordine in cui vengono esportate.</summary>
    public IReadOnlyList<BackupTable> Tables { get; }

    /// <summary>
    /// Any entry here makes IsComplete false, and the exporter then refuses to write.
    /// </summary>
    public IReadOnlyList<MissingReference> MissingReferences { get; }

    /// <summary>
    /// References let go on purpose. Unlike MissingReferences, they do not block the export.
    /// </summary>
    public IReadOnlyList<MissingReference> SuppressedReferences { get; }

    /// <summary>Le tabelle le cui chiavi esterne sono ignorate; l'export le segna nel manifest.</summary>
    public IReadOnlyList<string> TablesWithoutForeignKeyChecks { get; }

    /// <summary>
    /// Nessun riferimento mancante: solo allora l'export procede.
    /// </summary>
    public bool IsComplete => MissingReferences.Count == 0;
}
