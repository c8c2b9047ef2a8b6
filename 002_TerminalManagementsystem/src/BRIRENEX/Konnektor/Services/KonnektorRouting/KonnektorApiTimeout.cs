/*
 * Resolves the connector REST timeout in milliseconds from the KonnektorAPITimeout parameter,
 * using 30000 as the fallback.
 */
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Services.KonnektorRouting;

/// <summary>
/// Timeout der Konnektor-REST-Aufrufe aus dem Parameter KonnektorAPITimeout (ms, Standard 30000).
/// </summary>
public static class KonnektorApiTimeout
{
    public static async Task<int> ResolveMsAsync(TMSContext context)
    {
        int konnektorApiTimeout = 30000;
        string? timeout = await Parameters.GetParameter(context, "KonnektorAPITimeout", konnektorApiTimeout.ToString(), konnektorApiTimeout.ToString());
        // A non-numeric value keeps 30000, while any parsed integer is used as is, zero and
        // negative values included.
        if (int.TryParse(timeout, out int result))
        {
            konnektorApiTimeout = result;
        }
        return konnektorApiTimeout;
    }
}
