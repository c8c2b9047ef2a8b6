namespace BRIRENEX.Backup.Handlers;

/// <summary>
/// Old key to new key, per table, filled while rows are imported with
/// generated keys so that foreign keys of later rows and tables follow them.
/// </summary>
public sealed class KeyMap {

   private readonly Dictionary<string, Dictionary<object, object>> _tables = new(StringComparer.OrdinalIgnoreCase);

   public void Record(string table, object oldKey, object newKey) {
      if (!_tables.TryGetValue(table, out var keys)) {
         keys = new Dictionary<object, object>();
         _tables[table] = keys;
      }
      keys[oldKey] = newKey;
   }

   public bool TryTranslate(string table, object? oldKey, out object? newKey) {
      newKey = null;
      return oldKey is not null && _tables.TryGetValue(table, out var keys) && keys.TryGetValue(oldKey, out newKey);
   }
}
