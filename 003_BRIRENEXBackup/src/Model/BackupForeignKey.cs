/*
 * Records one foreign-key column, its referenced table and whether it points to its own table.
 * ToString gives e.g. "ParentId -> Categories".
 */
namespace BRIRENEX.Backup.Model;

public sealed class BackupForeignKey
{
    public BackupForeignKey(string column, string referencedTable, bool selfReference)
    {
        Column = column;
        ReferencedTable = referencedTable;
        SelfReference = selfReference;
    }

    public string Column { get; }

    public string ReferencedTable { get; }

    /// <summary>Punta alla tabella stessa.</summary>
    public bool SelfReference { get; }

    public override string ToString() => $"{Column} -> {ReferencedTable}";
}
