/*
 * Serves as a backup table handler that passes the listed columns through BackupSecrets, calling
 * Protect on write and Unprotect on read. All other columns go straight to the base handler.
 * Column names match case-sensitively, and the handler must list the same columns for backup and
 * restore.
 */
using System.Data.Common;
using System.Text.Json;
using BRIRENEX.Backup.Handlers;
using BRIRENEX.Backup.Model;

namespace TerminalManagementsystem.Data;

public class ProtectedColumnHandler : ModelTableHandler
{
    private readonly HashSet<string> _columns;

    public ProtectedColumnHandler(params string[] columns)
    {
        _columns = new HashSet<string>(columns, StringComparer.Ordinal);
    }

    protected override void WriteValue(Utf8JsonWriter writer, BackupColumn column, DbDataReader reader, int index)
    {
        // Only non-null string values are protected. Nulls and non-string values in listed columns
        // are written by the base handler unchanged.
        if (_columns.Contains(column.ColumnName) && !reader.IsDBNull(index) && reader.GetValue(index) is string s)
        {
            writer.WriteStringValue(BackupSecrets.Protect(s));
            return;
        }

        base.WriteValue(writer, column, reader, index);
    }

    protected override object ReadValue(BackupColumn column, JsonElement value)
    {
        // The base conversion runs first, so Unprotect receives the string the base handler
        // produced from the JSON value.
        var result = base.ReadValue(column, value);
        if (_columns.Contains(column.ColumnName) && result is string s)
            return BackupSecrets.Unprotect(s);
        return result;
    }
}
