namespace BRIRENEX.Backup.Handlers;

/// <summary>
/// A self-referencing foreign key cell written as NULL and set once the row it
/// points at has its new key: the column, the key it held in the backup and the
/// new key of the row that holds it.
/// </summary>
internal sealed record DeferredReference(string Column, object? OldValue, object? NewKey) {
   public DeferredReference For(object newKey) => this with { NewKey = newKey };
}
