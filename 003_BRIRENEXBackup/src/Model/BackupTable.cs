using Microsoft.EntityFrameworkCore.Metadata;

namespace BRIRENEX.Backup.Model;

/// <summary>Una tabella del modello con chiave, colonne e dipendenze.</summary>
public sealed class BackupTable
{
    public BackupTable(
        string name,
        string? schema,
        IEntityType entityType,
        IReadOnlyList<string> primaryKey,
        IReadOnlyList<string> dependsOn,
        bool selfReferencing,
        IReadOnlyList<BackupColumn> columns,
        IReadOnlyList<string> generatedKeyColumns,
        IReadOnlyList<BackupForeignKey> foreignKeys)
    {
        Name = name;
        Schema = schema;
        EntityType = entityType;
        PrimaryKey = primaryKey;
        DependsOn = dependsOn;
        SelfReferencing = selfReferencing;
        Columns = columns;
        GeneratedKeyColumns = generatedKeyColumns;
        ForeignKeys = foreignKeys;
    }

    public string Name { get; }

    public string? Schema { get; }

    public IEntityType EntityType { get; }

    /// <summary>
    /// The cast reaches ClrType through the read-only base interface.
    /// </summary>
    public Type ClrType => ((global::Microsoft.EntityFrameworkCore.Metadata.IReadOnlyTypeBase)EntityType).ClrType;

    /// <summary>
    /// Column names in key order; empty for a table without a key.
    /// </summary>
    public IReadOnlyList<string> PrimaryKey { get; }

    /// <summary>
    /// Le tabelle da cui questa dipende.
    /// </summary>
    public IReadOnlyList<string> DependsOn { get; }

    /// <summary>
    /// Set together with any ForeignKeys entry whose SelfReference is true.
    /// </summary>
    public bool SelfReferencing { get; }

    public IReadOnlyList<BackupColumn> Columns { get; }

    /// <summary>
    /// Le colonne della chiave generate dal database.
    /// </summary>
    public IReadOnlyList<string> GeneratedKeyColumns { get; }

    /// <summary>La colonna generata, solo se ce n'e' esattamente una.</summary>
    public string? GeneratedKeyColumn => GeneratedKeyColumns.Count == 1 ? GeneratedKeyColumns[0] : null;

    public IReadOnlyList<BackupForeignKey> ForeignKeys { get; }

    public override string ToString() => Name;
}
