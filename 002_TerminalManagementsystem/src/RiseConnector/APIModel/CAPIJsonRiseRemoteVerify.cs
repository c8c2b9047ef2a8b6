/*
 * Archive verification types: an archive as base64 with a password, a verify request that adds
 * selected terminals, and a verified result with a terminal list, certificate, manifest and pass
 * flag.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseArchive
{
    public string base64EncodedArchive { get; set; }
    public string password { get; set; }
}

public class CAPIJsonRiseCardTerminalListItem
{
    /// <summary>
    /// Each list item pairs display text with an identifier string.
    /// </summary>
    public string display { get; set; }
    public string identifier { get; set; }
}

public class CAPIJsonRiseCardManifest
{
    public string date { get; set; }
    public string exporter { get; set; }
    public string exporterContactInfo { get; set; }
    public string firmwareVersion { get; set; }
    public string hardwareVersion { get; set; }
}

public class CAPIJsonRiseArchiveVerified
{
    public List<CAPIJsonRiseCardTerminalListItem> cardTerminalList { get; set; }
    public string certificate { get; set; }
    public CAPIJsonRiseCardManifest manifest { get; set; }
    /// <summary>
    /// A missing key leaves false, the same value as a failed check.
    /// </summary>
    public bool verificationPassed { get; set; }
}

public class CAPIJsonRiseArchiveVerify
{
    public string base64EncodedArchive { get; set; }
    public string password { get; set; }
    public List<string> selectedCardTerminals { get; set; }
}
