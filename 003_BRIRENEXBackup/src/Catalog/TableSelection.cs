using BRIRENEX.Backup.Model;

namespace BRIRENEX.Backup.Catalog;

/// <summary>
/// How far a requested table's dependencies are followed when selecting tables.
/// </summary>
public enum DependencyMode {
    None,
    Direct,
    All
}

// Kept out of the build: the record RequestedTable in BackupRequest.cs is the one used.
#if false
internal sealed class RequestedTable(string name, DependencyMode mode, IReadOnlyList<string> dependencies) {
    public string Name { get; } = name;
    public DependencyMode Mode { get; } = mode;
    public IReadOnlyList<string> Dependencies { get; } = dependencies;
}
#endif
