/*
 * Describes one exported column with its property name, store column name, CLR store type and
 * optional DbType. ToString returns ColumnName.
 */
using System.Data;

namespace BRIRENEX.Backup.Model;

public sealed class BackupColumn
{
    public BackupColumn(string name, string columnName, Type storeType, DbType? parameterType = null)
    {
        Name = name;
        ColumnName = columnName;
        StoreType = storeType;
        ParameterType = parameterType;
    }

    public string Name { get; }

    public string ColumnName { get; }

    public Type StoreType { get; }

    public DbType? ParameterType { get; }

    public override string ToString() => ColumnName;
}
