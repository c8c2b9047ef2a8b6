using System.IO.Compression;

namespace BRIRENEX.Backup.Storage;

/// <summary>
/// Un backup e uno Zip con una sola voce: l'estensione resta <c>.tmsbak</c>, e cosi' ogni strumento standard lo
/// apre e lo scompatta, anche senza l'applicazione che lo ha scritto.
/// </summary>
public static class BackupArchive
{
    public const string EntryName = "backup.json";

    /// <summary>
    /// Scrive <paramref name="content"/> nell'unica voce. L'archivio viene chiuso prima di tornare, mentre
    /// <paramref name="destination"/> resta aperto.
    /// </summary>
    public static async Task PackAsync(Stream destination, Func<Stream, CancellationToken, Task> content, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(destination);
        ArgumentNullException.ThrowIfNull(content);

        // leaveOpen keeps the caller's stream alive. The central directory is written only when
        // the archive is disposed at the end of this method, so the Zip is complete only after
        // this returns.
        using var archive = new ZipArchive(destination, ZipArchiveMode.Create, leaveOpen: true);
        var entry = archive.CreateEntry(EntryName, CompressionLevel.Optimal);

        // This is declared after the archive, so it is disposed first: the entry has to be closed
        // before the archive writes its directory.
        await using var stream = entry.Open();
        await content(stream, cancellationToken);
    }

    /// <summary>
    /// Restituisce il testo della voce. <c>ZipArchive</c> va letto su uno stream seekabile: un <paramref name="source"/>
    /// non seekabile viene copiato in un buffer prima.
    /// </summary>
    public static async Task<Stream> UnpackAsync(Stream source, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        Stream seekable = source;
        MemoryStream? buffered = null;
        if (!source.CanSeek)
        {
            buffered = new MemoryStream();
            await source.CopyToAsync(buffered, cancellationToken);
            buffered.Position = 0;
            seekable = buffered;
        }

        try
        {
            using var archive = new ZipArchive(seekable, ZipArchiveMode.Read, leaveOpen: true);
            // Falls back to the first entry, so a single entry under another name still opens.
            // Only an archive with no entries at all is rejected.
            var entry = archive.GetEntry(EntryName)
                ?? archive.Entries.FirstOrDefault()
                ?? throw new InvalidDataException("The backup archive is empty.");

            // Copied into memory because the archive and the entry are disposed on return. The
            // caller owns and disposes the returned stream.
            var content = new MemoryStream();
            await using var reader = entry.Open();
            await reader.CopyToAsync(content, cancellationToken);
            content.Position = 0;
            return content;
        }
        catch (InvalidDataException exception)
        {
            // Corrupt or non-Zip data, and the empty-archive case above, all reach the caller as
            // this one exception type.
            throw new InvalidOperationException("The file is not a backup archive.", exception);
        }
        finally
        {
            buffered?.Dispose();
        }
    }
}
