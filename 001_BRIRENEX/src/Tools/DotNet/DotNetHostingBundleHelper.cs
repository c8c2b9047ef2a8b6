using System.IO;

namespace Tools.DotNet;

public static class DotNetHostingBundleHelper
{
    /// <summary>
    /// DOTNET_ROOT, if set, replaces the default Program Files\dotnet location.
    /// </summary>
    private static readonly string DotNetRoot = Environment.GetEnvironmentVariable("DOTNET_ROOT")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "dotnet");

    /// <summary>
    /// Prueft, ob das .NET Hosting Bundle einer bestimmten Hauptversion auf diesem System installiert ist.
    /// Optional wird zusaetzlich geprueft, ob das IIS-bezogene ANCM-Modul vorhanden ist.
    /// </summary>
    public static bool IsHostingBundleInstalled(int majorVersion = 9, bool requireIisModule = true)
    {
        if (!OperatingSystem.IsWindows()) return false;

        var sharedDir = Path.Combine(DotNetRoot, "shared");

        bool hasRuntime = HasMajorVersion(Path.Combine(sharedDir, "Microsoft.NETCore.App"), majorVersion);
        bool hasAspNet = HasMajorVersion(Path.Combine(sharedDir, "Microsoft.AspNetCore.App"), majorVersion);

        // The hosting bundle needs both the base runtime and ASP.NET Core at the same major
        // version.
        if (!hasRuntime || !hasAspNet) return false;

        if (!requireIisModule) return true;

        // The IIS module is checked at its fixed Program Files location, not under DotNetRoot.
        var ancmDll = Path.Combine([
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "IIS", "Asp.Net Core Module", "V2", "aspnetcorev2.dll"
        ]);

        return File.Exists(ancmDll);
    }

    private static bool HasMajorVersion(string runtimeFolder, int majorVersion)
    {
        if (!Directory.Exists(runtimeFolder)) return false;

        // Ordnernamen koennen Pre-Release-/Build-Suffixe tragen (z. B. "9.0.20-foo+bar"),
        // der Versions-Label wird deshalb bis zum ersten Bindestrich getrennt.
        foreach (var folder in Directory.GetDirectories(runtimeFolder))
        {
            var versionLabel = Path.GetFileName(folder).Split('-', 2)[0];

            // Folders whose label does not parse as a version are skipped; "9.0.20" gives Major 9.
            if (Version.TryParse(versionLabel, out var v) && v.Major == majorVersion)
            {
                return true;
            }
        }

        return false;
    }
}
