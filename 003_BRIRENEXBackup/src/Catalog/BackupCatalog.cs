using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using BRIRENEX.Backup.Model;

namespace BRIRENEX.Backup.Catalog;

/// <summary>
/// The EF Core model, reduced to the part a backup needs: each mapped table, its columns,
/// its primary key and the foreign keys that must be satisfied on restore.
///
/// Tables arrive in dependency order. A backup is only ever restorable if rows can be inserted as they are
/// read, which is only possible when every table appears after the tables its foreign keys point at.
/// </summary>
public sealed class BackupCatalog
{
    private readonly Dictionary<string, BackupTable> _byName;

    private BackupCatalog(IReadOnlyList<BackupTable> tables)
    {
        Tables = tables;
        // Create throws on names that repeat ignoring case before it gets here, so this
        // ToDictionary never sees a duplicate key.
        _byName = tables.ToDictionary(table => table.Name, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Every backed-up table, in an order that inserting them one by one satisfies.</summary>
    public IReadOnlyList<BackupTable> Tables { get; }

    public static BackupCatalog Create(DbContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // Entity types grouped by the schema-qualified table they map to.
        Dictionary<string, List<IEntityType>> mapped = new(StringComparer.Ordinal);

        foreach (IEntityType entityType in context.Model.GetEntityTypes())
        {
            // An entity type without a table or a primary key has no rows of its own to back up.
            if (entityType.GetTableName() is null || entityType.FindPrimaryKey() is null)
                continue;

            string qualifiedName = QualifiedName(entityType);

            // Several entity types can map to one table, for example through inheritance or table
            // splitting, and they are collected as members of that table.
            if (!mapped.TryGetValue(qualifiedName, out List<IEntityType>? members))
            {
                members = [];
                mapped.Add(qualifiedName, members);
            }

            members.Add(entityType);
        }

        List<BackupTable> tables = [];

        foreach (KeyValuePair<string, List<IEntityType>> entry in mapped)
        {
            // The member the table is described by.
            IEntityType representative = Representative(entry.Value);
            // This cannot be null, because entity types without a primary key were skipped above.
            IKey primaryKey = representative.FindPrimaryKey()!;

            // The set is sorted and ordinal, so DependsOn has a stable order and collapses
            // dependencies named by several members.
            SortedSet<string> dependencies = new(StringComparer.Ordinal);
            List<BackupForeignKey> foreignKeys = [];
            HashSet<string> foreignKeyColumns = new(StringComparer.Ordinal);
            bool hasSelfReference = false;
            // Column names are resolved against this table, because a property can map to
            // different columns in different tables.
            StoreObjectIdentifier store = StoreObjectIdentifier.Table(representative.GetTableName()!, representative.GetSchema());

            foreach (IEntityType member in entry.Value)
            {
                foreach (IForeignKey foreignKey in member.GetForeignKeys())
                {
                    // Owned navigations stored in the owner's row are part of it, not of some
                    // other table a foreign key could point at.
                    if (foreignKey.IsOwnership
                        && string.Equals(QualifiedName(foreignKey.PrincipalEntityType), entry.Key, StringComparison.Ordinal))
                        continue;

                    IEntityType principal = foreignKey.PrincipalEntityType;

                    // A principal without a table of its own holds nothing to point a foreign key at.
                    if (principal.GetTableName() is null)
                        continue;

                    string principalName = QualifiedName(principal);
                    // The full names are compared, so a principal with the same table name in
                    // another schema is not a self reference.
                    bool selfReference = string.Equals(principalName, entry.Key, StringComparison.Ordinal);

                    // A self reference stays out of DependsOn, otherwise Sort would never find the
                    // table ready. A principal that is not in the catalog is dropped entirely.
                    if (selfReference)
                        hasSelfReference = true;
                    else if (!mapped.ContainsKey(principalName))
                        continue;
                    else
                        dependencies.Add(principal.GetTableName()!);

                    // Only single-column foreign keys are recorded, each column once.
                    if (foreignKey.Properties.Count != 1)
                        continue;

                    string? column = foreignKey.Properties[0].GetColumnName(store);

                    // A column shared by two foreign keys is recorded for the first one only.
                    if (column is null || !foreignKeyColumns.Add(column))
                        continue;

                    foreignKeys.Add(new BackupForeignKey(column, principal.GetTableName()!, selfReference));
                }
            }

            tables.Add(new BackupTable(
                representative.GetTableName()!,
                representative.GetSchema(),
                representative,
                primaryKey.Properties.Select(property => property.Name).ToList(),
                dependencies.ToList(),
                hasSelfReference,
                Columns(entry.Value, representative),
                GeneratedKeyColumns(representative, store),
                foreignKeys));
        }

        // Two mappings of one name in different schemas would be indistinguishable in the file.
        foreach (IGrouping<string, BackupTable> duplicate in tables.GroupBy(table => table.Name, StringComparer.OrdinalIgnoreCase).Where(candidate => candidate.Count() > 1))
            throw new InvalidOperationException(
                $"Table name '{duplicate.Key}' is mapped in more than one schema, which the backup format cannot represent.");

        return new BackupCatalog(Sort(tables));
    }

    /// <summary>Finds a table by its unqualified name, ignoring case.</summary>
    /// <returns>null when the model maps no such table.</returns>
    public BackupTable? Find(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        return _byName.TryGetValue(name, out BackupTable? table) ? table : null;
    }

    /// <summary>
    /// Picks tables by name, without their dependencies; what the selection still refers to is reported
    /// as missing.
    /// </summary>
    /// <exception cref="ArgumentException">A name names no mapped table.</exception>
    public BackupSelection Select(IEnumerable<string> tableNames)
    {
        ArgumentNullException.ThrowIfNull(tableNames);

        BackupRequest request = new();

        foreach (string table in tableNames)
            request.Include(table);

        return Select(request);
    }

    /// <summary>
    /// Picks tables according to <paramref name="request"/> and returns the result in the order rows are
    /// written, so a restore's inserts never name a row that has not been backed up yet.
    /// </summary>
    /// <exception cref="ArgumentException">A name names no mapped table, or a dependency is not one of the table's own.</exception>
    public BackupSelection Select(BackupRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        HashSet<string> selected = new(StringComparer.OrdinalIgnoreCase);

        foreach (RequestedTable requested in request.Tables)
        {
            BackupTable table = Require(requested.Name);
            selected.Add(table.Name);

            // An empty dependency list still takes this branch: the table alone, with its mode
            // ignored.
            if (requested.Dependencies is not null)
            {
                // Explicit dependencies replace what the mode would bring in. Each named one must be a
                // dependency the table actually has.
                foreach (string dependency in requested.Dependencies)
                {
                    BackupTable dependencyTable = Require(dependency);

                    // DependsOn holds only direct dependencies, so naming a dependency's
                    // dependency is rejected.
                    if (!table.DependsOn.Contains(dependencyTable.Name, StringComparer.OrdinalIgnoreCase))
                        throw new ArgumentException(
                            $"Table '{table.Name}' has no foreign key to '{dependencyTable.Name}', so it cannot be taken as one of its dependencies.",
                            nameof(request));

                    selected.Add(dependencyTable.Name);
                }

                continue;
            }

            // Any other mode, None included, adds nothing.
            switch (requested.Mode)
            {
                case DependencyMode.Direct:
                    // No recursion: every table the chosen one depends on, without the tables those
                    // dependencies depend on in turn.
                    foreach (string dependency in table.DependsOn)
                        selected.Add(dependency);

                    break;

                case DependencyMode.All:
                    AddClosure(table, selected);
                    break;
            }
        }

        // Tables whose foreign keys a restore should not check must be part of the selection.
        List<string> withoutChecks = [];

        foreach (string name in request.WithoutForeignKeyChecks)
        {
            BackupTable table = Require(name);

            // This is checked after every requested table has been added, so the order of the
            // request does not matter.
            if (!selected.Contains(table.Name))
                throw new ArgumentException(
                    $"Table '{table.Name}' is not part of the selection, so its foreign keys cannot be ignored.",
                    nameof(request));

            withoutChecks.Add(table.Name);
        }

        // Sorted so the order does not depend on the order the request named them in.
        withoutChecks.Sort(StringComparer.Ordinal);

        HashSet<string> withoutReferenceChecks = new(withoutChecks, StringComparer.OrdinalIgnoreCase);

        // Kept in catalog order, so each table still follows the tables it depends on.
        List<BackupTable> included = Tables.Where(table => selected.Contains(table.Name)).ToList();

        // What the selection still refers to but does not contain, named table by table so the request can
        // be fixed without walking the model. A reference from a table whose checks are turned off is
        // listed as tolerated instead.
        List<MissingReference> missing = [];
        List<MissingReference> toleratedMissing = [];

        foreach (BackupTable table in included)
        {
            foreach (string dependency in table.DependsOn)
            {
                if (selected.Contains(dependency))
                    continue;

                MissingReference reference = new(table.Name, dependency);

                // A reference is tolerated only when the referring table's checks are off, not the
                // referenced table's.
                if (withoutReferenceChecks.Contains(table.Name))
                    toleratedMissing.Add(reference);
                else
                    missing.Add(reference);
            }
        }

        return new BackupSelection(included, missing, toleratedMissing, withoutChecks);
    }

    private BackupTable Require(string name)
        => Find(name) ?? throw new ArgumentException($"Table '{name}' does not exist in this model.", nameof(name));

    /// <summary>
    /// Breadth-first walk. When selected.Add returns false the table is not queued again, so a
    /// shared dependency is expanded only once.
    /// </summary>
    private void AddClosure(BackupTable table, HashSet<string> selected)
    {
        Queue<BackupTable> pending = new();
        pending.Enqueue(table);

        while (pending.Count > 0)
        {
            foreach (string dependency in pending.Dequeue().DependsOn)
            {
                if (!selected.Add(dependency))
                    continue;

                // This cannot throw, because DependsOn only names tables that are in the catalog.
                pending.Enqueue(Require(dependency));
            }
        }
    }

    private static string QualifiedName(IEntityType entityType)
        => (entityType.GetSchema() ?? string.Empty) + "." + entityType.GetTableName();

    private static List<BackupColumn> Columns(List<IEntityType> members, IEntityType representative)
    {
        StoreObjectIdentifier table = StoreObjectIdentifier.Table(representative.GetTableName()!, representative.GetSchema());

        // Members are visited in a fixed order so the column order of a backup never depends on the order
        // the model happened to be built in.
        List<BackupColumn> columns = [];
        HashSet<string> seen = new(StringComparer.Ordinal);

        // When two members map the same column, the member first by name supplies it.
        foreach (IEntityType member in members.OrderBy(member => member.Name, StringComparer.Ordinal))
        {
            foreach (IProperty property in member.GetProperties())
            {
                string? column = property.GetColumnName(table);

                // A property with no column is stored in another table; it does not belong to this row.
                if (column is null || !seen.Add(column))
                    continue;

                columns.Add(Describe(property, column));
            }
        }

        return columns;
    }

    private static List<string> GeneratedKeyColumns(IEntityType representative, StoreObjectIdentifier store)
    {
        List<string> columns = [];

        foreach (IProperty property in representative.FindPrimaryKey()!.Properties)
        {
            // Any generation other than Never counts, including values generated on add and
            // computed values.
            if (property.ValueGenerated == ValueGenerated.Never)
                continue;

            string? column = property.GetColumnName(store);

            if (column is not null)
                columns.Add(column);
        }

        return columns;
    }

    private static BackupColumn Describe(IProperty property, string columnName)
    {
        // A property whose type mapping cannot be resolved is recorded without one rather than failing here.
        RelationalTypeMapping? mapping;

        try
        {
            mapping = property.GetRelationalTypeMapping();
        }
        catch (InvalidOperationException)
        {
            mapping = null;
        }

        // The provider type of the mapping's converter, else the mapping's or the property's CLR type.
        Type clrType = mapping?.Converter?.ProviderClrType ?? mapping?.ClrType ?? property.ClrType;

        return new BackupColumn(property.Name, columnName, Nullable.GetUnderlyingType(clrType) ?? clrType, mapping?.DbType);
    }

    /// <summary>
    /// The member of <paramref name="members"/> the table is described by: the first by name that is
    /// neither owned nor derived, else the first by name.
    /// </summary>
    private static IEntityType Representative(List<IEntityType> members)
    {
        List<IEntityType> ordered = members.OrderBy(member => member.Name, StringComparer.Ordinal).ToList();

        // ordered[0] always exists, because a member list is created only when an entity type is
        // added to it.
        return ordered.FirstOrDefault(member => !member.IsOwned() && member.BaseType is null) ?? ordered[0];
    }

    /// <summary>
    /// Orders tables so each one is restored after the tables its foreign keys point at.
    ///
    /// Ties are broken by name, so the order of a backup does not vary with the order the model was built
    /// in. A cycle between tables cannot be restored in this format and is reported as such.
    /// </summary>
    private static List<BackupTable> Sort(List<BackupTable> tables)
    {
        Dictionary<string, BackupTable> remaining = tables.ToDictionary(table => table.Name, StringComparer.OrdinalIgnoreCase);
        List<BackupTable> ordered = new(tables.Count);

        while (remaining.Count > 0)
        {
            // The next table is the smallest name whose dependencies have all been placed.
            // Example: A and B are ready and C depends on A, which gives A, B, C.
            BackupTable? next = remaining.Values
                .Where(table => table.DependsOn.All(dependency => !remaining.ContainsKey(dependency)))
                .OrderBy(table => table.Name, StringComparer.Ordinal)
                .FirstOrDefault();

            // The error lists every remaining table, including tables that only depend on a cycle
            // without being part of it.
            if (next is null)
            {
                string cycle = string.Join(", ", remaining.Keys.OrderBy(name => name, StringComparer.Ordinal));

                throw new InvalidOperationException(
                    $"The foreign keys between these tables form a cycle, so no insert order exists: {cycle}.");
            }

            ordered.Add(next);
            remaining.Remove(next.Name);
        }

        return ordered;
    }
}
