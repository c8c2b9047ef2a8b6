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

internal sealed class RequestedTable(string name, DependencyMode mode, IReadOnlyList<string> dependencies) {
    public string Name { get; } = name;
    public DependencyMode Mode { get; } = mode;
    public IReadOnlyList<string> Dependencies { get; } = dependencies;
}
