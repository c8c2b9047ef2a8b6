using System.Globalization;
using System.Text.RegularExpressions;

namespace BRIRENEX.Backup.Storage;

/// <summary>Un backup sul disco: dove sta, chi e' e quando e' stato scritto.</summary>
public sealed class BackupFile
{
    public BackupFile(string path, string name, DateTimeOffset createdAt, long length)
    {
        Path = path;
        Name = name;
        CreatedAt = createdAt;
        Length = length;
    }

    public string Path { get; }

    /// <summary>Il nome col quale e' conservato, timestamp compreso.</summary>
    public string Name { get; }

    public DateTimeOffset CreatedAt { get; }

    public long Length { get; }

    public override string ToString() => Name;
}

/// <summary>
/// I backup in una cartella: scrittura attraverso un file di servizio e rinomina finale (un fermo a meta' non lascia
/// ne' un'estensione riconosciuta ne' un archivio monco), elenco dal piu recente e potatura al limite.
/// </summary>
public sealed class FileSystemBackupStore
{
    public const string Extension = ".tmsbak";
    /// <summary>
    /// Second resolution: two writes within the same second make Reserve move the later one
    /// forward.
    /// </summary>
    private const string Stamp = "yyyy-MM-dd-HHmmss";
    private readonly Func<DateTimeOffset> _clock;
    private readonly string _prefix;
    private readonly Regex _pattern;

    /// <param name="directory">Cartella assoluta dei backup.</param>
    /// <param name="prefix">Inizio del nome dei file di backup.</param>
    /// <param name="keep">Quanti backup conservare; <c>0</c> li conserva tutti.</param>
    public FileSystemBackupStore(string directory, string prefix, int keep, Func<DateTimeOffset>? clock = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);
        ArgumentException.ThrowIfNullOrWhiteSpace(prefix);

        Directory = directory;
        Keep = keep;
        _prefix = prefix;
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
        // Only prefix-stamp.tmsbak names match, case-insensitively. Staging files end in .writing,
        // so they are never listed or pruned.
        _pattern = new Regex($"^{Regex.Escape(prefix)}-(?<stamp>\\d{{4}}-\\d{{2}}-\\d{{2}}-\\d{{6}}){Regex.Escape(Extension)}$", RegexOptions.IgnoreCase);
    }

    public string Directory { get; }

    public int Keep { get; }

    /// <summary>
    /// Scrive un backup nuovo. Se il nome con lo stesso timestamp e' gia preso (anche da un file di servizio
    /// rimasto), il timestamp avanza di un secondo finche non se ne trova uno libero.
    /// </summary>
    public async Task<BackupFile> WriteAsync(Func<Stream, CancellationToken, Task> content, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(content);

        // Checked on every write, not in the constructor, so a relative directory fails only when
        // a backup is attempted.
        if (!Path.IsPathRooted(Directory))
        {
            throw new InvalidOperationException(
                $"The backup directory '{Directory}' is no absolute path on this machine, so the backup would land next to the running program.");
        }

        System.IO.Directory.CreateDirectory(Directory);

        // UTC, because List reads the stamp back with offset zero. A local time would come back
        // shifted.
        var timestamp = _clock().ToUniversalTime();
        var path = Reserve(ref timestamp);
        // Not ending in the recognised extension, an interrupted write never shows up as a backup.
        var staging = path + ".writing";

        try
        {
            await using (var stream = new FileStream(staging, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await BackupArchive.PackAsync(stream, content, cancellationToken);
                await stream.FlushAsync(cancellationToken);
            }

            // The stream is already closed, as FileShare.None requires. Move fails if another
            // writer took the name after Reserve; the staging file is then discarded.
            File.Move(staging, path);
        }
        catch
        {
            Discard(staging);
            throw;
        }

        // Runs after the new file is in place, so the new backup counts toward Keep.
        Prune();

        var info = new FileInfo(path);
        // The returned timestamp can be later than the clock value if Reserve had to advance it.
        return new BackupFile(path, info.Name, timestamp, info.Length);
    }

    /// <summary>Restituisce il testo del backup: l'archivio viene scompattato in un buffer in memoria.</summary>
    public async Task<Stream> OpenAsync(BackupFile file, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(file);

        // Disposing this right after the call is fine: UnpackAsync has already copied the content
        // into memory.
        await using var stream = new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.Read);
        return await BackupArchive.UnpackAsync(stream, cancellationToken);
    }

    /// <summary>I backup gia presenti, dal piu recente al piu vecchio; i file che non li riguardano vengono ignorati.</summary>
    public IReadOnlyList<BackupFile> List()
    {
        if (!System.IO.Directory.Exists(Directory))
        {
            return [];
        }

        var existing = new List<BackupFile>();
        foreach (var path in System.IO.Directory.EnumerateFiles(Directory))
        {
            var name = System.IO.Path.GetFileName(path);
            var match = _pattern.Match(name);
            // A name that matches the digits but holds an impossible date, such as month 13, is
            // skipped.
            if (!match.Success || !DateTime.TryParseExact(match.Groups["stamp"].Value, Stamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
            {
                continue;
            }

            // CreatedAt comes from the name rather than from file system times, so it survives
            // copying the file.
            existing.Add(new BackupFile(path, name, new DateTimeOffset(parsed, TimeSpan.Zero), new FileInfo(path).Length));
        }

        // Name breaks ties on equal stamps, so the order and the choice of files to prune stay
        // stable.
        return existing
            .OrderByDescending(file => file.CreatedAt)
            .ThenByDescending(file => file.Name, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>Cancella i piu vecchi oltre <see cref="Keep"/> e restituisce quelli tolti; <c>0</c>, non toglie nulla.</summary>
    public IReadOnlyList<BackupFile> Prune()
    {
        // A negative Keep also keeps everything.
        if (Keep <= 0)
        {
            return [];
        }

        var removed = new List<BackupFile>();
        // The list is newest first. With Keep 3 and five backups, the two oldest are deleted.
        foreach (var file in List().Skip(Keep))
        {
            try
            {
                File.Delete(file.Path);
                removed.Add(file);
            }
            catch (IOException)
            {
                // File in uso: si riprova alla prossima potatura.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        return removed;
    }

    /// <summary>
    /// Checks both the final name and its staging name. Each pass moves one second forward, so the
    /// loop always ends.
    /// </summary>
    private string Reserve(ref DateTimeOffset timestamp)
    {
        while (true)
        {
            var path = System.IO.Path.Combine(Directory, $"{_prefix}-{timestamp.ToString(Stamp, CultureInfo.InvariantCulture)}{Extension}");
            if (!File.Exists(path) && !File.Exists(path + ".writing"))
            {
                return path;
            }

            timestamp = timestamp.AddSeconds(1);
        }
    }

    /// <summary>
    /// Errors are swallowed so the caller's original exception is the one that propagates.
    /// </summary>
    private static void Discard(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
