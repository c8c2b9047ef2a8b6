using System.Diagnostics.CodeAnalysis;

namespace BRIRENEX.Backup.Catalog;

/// <summary>
/// What to back up, and which of the tables they depend on the named tables bring with them.
/// </summary>
public sealed class BackupRequest
{
    /// <summary>
    /// This is a list, so one table may be requested twice; Select takes the union.
    /// </summary>
    private readonly List<RequestedTable> _tables = [];
    /// <summary>
    /// Repeats collapse ignoring case. Names are checked against the model only in Select.
    /// </summary>
    private readonly HashSet<string> _withoutForeignKeyChecks = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Takes one more table, without its dependencies.</summary>
    public BackupRequest Include(string table)
        => Include(table, DependencyMode.None);

    /// <summary>Takes one more table; <paramref name="mode"/> decides which of its dependencies come with it.</summary>
    public BackupRequest Include(string table, DependencyMode mode)
    {
        ArgumentNullException.ThrowIfNull(table);
        _tables.Add(new RequestedTable(table, mode, null));

        return this;
    }

    /// <summary>
    /// Takes one more table and exactly these of its dependencies. Each one must be a table the selected
    /// table actually has a foreign key to.
    /// </summary>
    public BackupRequest Include(string table, IEnumerable<string> dependencies)
    {
        ArgumentNullException.ThrowIfNull(table);
        ArgumentNullException.ThrowIfNull(dependencies);

        // The dependencies are copied now, so later changes to the caller's sequence are not seen.
        _tables.Add(new RequestedTable(table, DependencyMode.None, [.. dependencies]));

        return this;
    }

    /// <summary>
    /// Leaves the table's foreign keys out of a restore's checks. The rows are still backed up with
    /// their references.
    /// </summary>
    public BackupRequest IgnoreForeignKeys(string table)
    {
        ArgumentNullException.ThrowIfNull(table);
        _withoutForeignKeyChecks.Add(table);

        return this;
    }

    internal IReadOnlyList<RequestedTable> Tables => _tables;

    internal IReadOnlyCollection<string> WithoutForeignKeyChecks => _withoutForeignKeyChecks;
}

/// <summary>
/// A null Dependencies lets Mode decide. A non-null one, even empty, overrides Mode.
/// </summary>
internal sealed record RequestedTable(string Name, DependencyMode Mode, List<string>? Dependencies);
