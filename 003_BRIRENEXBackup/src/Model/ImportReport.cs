/*
 * Holds an import's format, creation time, provider and a row count per table name, all set only
 * at construction.
 */
namespace BRIRENEX.Backup.Model;

public sealed class ImportReport
{
    public ImportReport(int format, DateTimeOffset createdAt, string? provider, IReadOnlyDictionary<string, long> rows)
    {
        Format = format;
        CreatedAt = createdAt;
        Provider = provider;
        Rows = rows;
    }

    public int Format { get; }

    public DateTimeOffset CreatedAt { get; }

    public string? Provider { get; }

    public IReadOnlyDictionary<string, long> Rows { get; }
}
