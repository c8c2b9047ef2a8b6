using System.Text.Json;
using LizenzServer.Models;

namespace TerminalManagementsystem.Data;

/// <summary>
/// The licence of the installation: its name is the parameter Lizenz, its file (package and
/// card terminal tokens) lies as JSON in the folder Lizenz beside the program.
/// </summary>
public static class StoredLicence
{
    private const string LicenceParameter = "Lizenz";

    private static string LicencePath(string licenceName)
    {
        return Path.Combine(AppContext.BaseDirectory, "Lizenz", Path.GetFileName(licenceName) + ".lic");
    }

    public static async Task<(LizenzDatei? lizenzDatei, string? licenceName, string? error)> GetStoredLicence(TMSContext context)
    {
        var licenceName = await Parameters.GetParameter(context, LicenceParameter);
        if (string.IsNullOrEmpty(licenceName))
        {
            // No licence stored is no error: the callers show their no-licence branch.
            return (null, null, null);
        }
        try
        {
            var json = await File.ReadAllTextAsync(LicencePath(licenceName));
            return (JsonSerializer.Deserialize<LizenzDatei>(json), licenceName, null);
        }
        catch (Exception ex)
        {
            return (null, licenceName, "Die Lizenz \"" + licenceName + "\" kann nicht gelesen werden: " + ex.Message);
        }
    }

    /// <summary>
    /// Stores the licence file and makes it the licence of the installation; returns an error text or null.
    /// </summary>
    public static async Task<string?> StoreLicence(TMSContext context, LizenzDatei lizenzDatei, string licenceName)
    {
        try
        {
            var path = LicencePath(licenceName);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await File.WriteAllTextAsync(path, JsonSerializer.Serialize(lizenzDatei));
            await Parameters.SetParameter(context, LicenceParameter, licenceName);
            return null;
        }
        catch (Exception ex)
        {
            return "Die Lizenz \"" + licenceName + "\" konnte nicht gespeichert werden: " + ex.Message;
        }
    }
}
