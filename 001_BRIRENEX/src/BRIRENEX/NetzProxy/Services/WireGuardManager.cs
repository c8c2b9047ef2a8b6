/*
 * Locates the WireGuard command-line tool and GUI executable by probing fixed folders under the
 * system's program and shared-data locations, and reports WireGuard as installed only when both
 * are found. Each lookup caches its first hit in a static field, so later calls skip the disk
 * check. A miss is not cached, so a failed lookup probes the disk again on the next call.
 */
using System.IO;

namespace BRIRENEX.NetzProxy.Services;

/// <summary>
/// Prüft das lokal installierte WireGuard und ermittelt dessen Programmpfade.
/// </summary>
public static class WireGuardManager
{
    /// <summary>
    /// Cached path of wg.exe; it stays null until a probe succeeds.
    /// </summary>
    private static string? _wgPath;
    /// <summary>
    /// Cached path of wireguard.exe; it stays null until a probe succeeds.
    /// </summary>
    private static string? _wireguardPath;

    public static string? GetWgExecutablePath()
    {
        if (_wgPath is not null)
        {
            return _wgPath;
        }

        // Candidates are tried in list order, so a copy under Program Files wins over one in the
        // x86 folder or in a shared folder.
        var candidatePaths = new List<string>
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WireGuard", "wg.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "WireGuard", "wg.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "WireGuard", "wg.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "WireGuard", "wg.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "WireGuard", "wg.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WireGuard", "wg.exe"),
        };

        foreach (var candidatePath in candidatePaths)
        {
            if (File.Exists(candidatePath))
            {
                _wgPath = candidatePath;
                return _wgPath;
            }
        }

        return null;
    }

    public static string? GetWireGuardExecutablePath()
    {
        if (_wireguardPath is not null)
        {
            return _wireguardPath;
        }

        // The GUI executable is looked for only in the two program folders, unlike wg.exe.
        var candidatePaths = new List<string>
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WireGuard", "wireguard.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "WireGuard", "wireguard.exe"),
        };

        foreach (var candidatePath in candidatePaths)
        {
            if (File.Exists(candidatePath))
            {
                _wireguardPath = candidatePath;
                return _wireguardPath;
            }
        }

        return null;
    }

    public static bool IsWireGuardInstalled()
    {
        // Short-circuits: if wg.exe is missing, wireguard.exe is not probed at all.
        return GetWgExecutablePath() is not null && GetWireGuardExecutablePath() is not null;
    }
}
