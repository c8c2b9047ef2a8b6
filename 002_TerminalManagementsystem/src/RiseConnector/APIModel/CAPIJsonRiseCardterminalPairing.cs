/*
 * Pairing data for one card terminal: its ctId, a fingerprint and a TLS session id.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardterminalPairing
{
    public string ctId { get; set; }
    public string fingerprint { get; set; }
    public string tlsSessionId { get; set; }
}
