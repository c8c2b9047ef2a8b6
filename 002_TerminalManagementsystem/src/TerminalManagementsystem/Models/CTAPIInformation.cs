/*
 * Reply types for pairing keys, WireGuard state, self-tests, ping results and update checks, with
 * no behavior of their own. Every member except isUsed is nullable, so a key missing from the
 * payload leaves null rather than a default.
 */
namespace TerminalManagementsystem.Models;

// Replies of the card terminal (Cherry dialect) that the card terminal attributes carry.
// Member names are the JSON keys of the payload.

public class CTAPIPairingInformationResponse
{
    /// <summary>
    /// Both members are nullable, so a reply may carry only error, only pairingBlocks, or neither.
    /// </summary>
    public CTAPIPairingBlocks? pairingBlocks { get; set; }
    public string? error { get; set; }
}

public class CTAPIPairingBlocks
{
    /// <summary>
    /// The three blocks, and the three keys in each, are fixed named members rather than arrays, so
    /// an extra block in the payload has no member to land in.
    /// </summary>
    public CTAPIPairingBlock? pairingBlock1 { get; set; }
    public CTAPIPairingBlock? pairingBlock2 { get; set; }
    public CTAPIPairingBlock? pairingBlock3 { get; set; }
}

public class CTAPIPairingBlock
{
    /// <summary>
    /// Non-nullable: a block whose payload omits isUsed reads as false.
    /// </summary>
    public bool isUsed { get; set; }
    public CTAPIPairingBlockKey? key1 { get; set; }
    public CTAPIPairingBlockKey? key2 { get; set; }
    public CTAPIPairingBlockKey? key3 { get; set; }
}

public class CTAPIPairingBlockKey
{
    public string? certificateFingerprint { get; set; }
    public string? key { get; set; }
}

public class CTAPIGetWireguardInformationResponse
{
    public string? status { get; set; }
    public string? clientIp { get; set; }
    public string? information { get; set; }
    public bool? webinterfaceAlwaysOn { get; set; }
    public bool? sicctinterfaceLocal { get; set; }
    public string? error { get; set; }
}

public class CTAPIGetSelftestStatusResponse
{
    /// <summary>
    /// Each slot and the battery get their own nullable result object, so a check that is not
    /// reported stays null.
    /// </summary>
    public CTAPISelftestResult? slot1 { get; set; }
    public CTAPISelftestResult? slot2 { get; set; }
    public CTAPISelftestResult? slot3 { get; set; }
    public CTAPISelftestResult? slot4 { get; set; }
    public CTAPISelftestResult? battery { get; set; }
    public string? error { get; set; }
}

public class CTAPISelftestResult
{
    public string? status { get; set; }
    public string? message { get; set; }
}

public class CTAPIGetPingStatusResponse
{
    public string? pingResult { get; set; }
    public string? error { get; set; }
}

/// <summary>
/// Each flag is nullable, so an absent check stays null instead of reading as passed or failed.
/// </summary>
public class OrgaCTAPIUpdateResultValidity
{
    public bool? size { get; set; }
    public bool? format { get; set; }
    public bool? checksum { get; set; }
    public bool? signature { get; set; }
    public bool? compatibility { get; set; }
    public bool? effectivity { get; set; }
    public bool? version { get; set; }
}
