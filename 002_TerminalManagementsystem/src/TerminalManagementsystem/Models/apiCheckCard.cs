namespace TerminalManagementsystem.Models;

/// <summary>
/// One certificate found on the card. All values, including the expiry date, are kept as strings as
/// received.
/// </summary>
public class ApiCheckCertificate
{
    /// <summary>
    /// Display name of the certificate on the smart card
    /// </summary>
    public string? Zertifikatsname { get; set; }

    /// <summary>
    /// The end date of the certificate
    /// </summary>
    public string? Ablaufdatum { get; set; }

    /// <summary>
    /// SHA256 certificate fingerprint
    /// </summary>
    public string? Hash { get; set; }
}

/// <summary>
/// Result of a card check, holding identity, status and certificates. Every member may be null, so
/// readers must check each one.
/// </summary>
public class ApiCheckCard
{
    /// <summary>
    /// The ICCSN of the smart card
    /// </summary>
    public string? ICCSN { get; set; }

    /// <summary>
    /// The smart card status
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// A information of the smart card status
    /// </summary>
    public string? StatusInformation { get; set; }

    /// <summary>
    /// The generation of the smart card
    /// </summary>
    public string? Generation { get; set; }

    /// <summary>
    /// All certificates on the smart card
    /// </summary>
    public List<ApiCheckCertificate>? Zertifikate { get; set; }
}
