namespace BRIRENEX.Backup.Handlers;

using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using BRIRENEX.Backup.Model;

/// <summary>
/// What a handler needs to read one table back out: the context to read it
/// through, its snapshot, and the writer to write the rows with.
/// </summary>
public sealed class TableExportContext {

   public TableExportContext(DbContext context, BackupTable table, Utf8JsonWriter writer) {
      Context = context;
      Table = table;
      Writer = writer;
   }

   public DbContext Context { get;  }
   public BackupTable Table { get;  }
   /// <summary>
   /// The handler writes only row objects into it. Any enclosing array and the flushing are left to
   /// the caller.
   /// </summary>
   public Utf8JsonWriter Writer { get;  }
}
