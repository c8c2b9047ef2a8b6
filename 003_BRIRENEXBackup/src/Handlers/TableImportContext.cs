namespace BRIRENEX.Backup.Handlers;

using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup.Json;
using BRIRENEX.Backup.Model;

/// <summary>
/// What a handler needs to write one table's rows back, and to carry the key
/// map between tables so foreign keys follow rows that changed key.
/// </summary>
public sealed class TableImportContext {

   public TableImportContext(DbContext context, BackupTable table, JsonElement rows, bool preservePrimaryKeys, KeyMap keys) {
      Context = context;
      Table = table;
      Rows = rows;
      PreservePrimaryKeys = preservePrimaryKeys;
      Keys = keys;
   }

   /// <summary>
   /// The old keys the rows' cells were read as and the new keys they are
   /// written under. Populated while the rows are imported, so a handler-
   /// written table can translate the keys of a table imported earlier.
   /// </summary>
   public KeyMap Keys { get;  }

   public DbContext Context { get;  }
   public BackupTable Table { get;  }
   /// <summary>
   /// Must be a JSON array: the handler walks it with EnumerateArray, which throws for any other
   /// kind.
   /// </summary>
   public JsonElement Rows { get;  }
   /// <summary>
   /// When false, the generated key column is left out of each insert and its new value is recorded
   /// in Keys.
   /// </summary>
   public bool PreservePrimaryKeys { get;  }
}
