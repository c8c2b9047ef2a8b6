namespace BRIRENEX.Backup.Model;

/// <summary>Un riferimento a una tabella che manca dalla selezione.</summary>
public sealed class MissingReference
{
    public MissingReference(string table, string referencedTable)
    {
        Table = table;
        ReferencedTable = referencedTable;
    }

    public string Table { get; }

    public string ReferencedTable { get; }

    /// <summary>
    /// This is the 'table -&gt; table' form the exporter joins into its error message.
    /// </summary>
    public override string ToString() => $"{Table} -> {ReferencedTable}";
}
