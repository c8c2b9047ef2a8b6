/*
 * Client certificate types: a generate request, a response that adds a base64 PKCS#12 store and an
 * id, and a stored certificate with id, PEM text and readable text.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseGenClientCertificateRequest
{
    public string algorithm { get; set; }
    public string clientSystemId { get; set; }
    public string keystorePassword { get; set; }
    public string pemCertificate { get; set; }
    public string readableCertificate { get; set; }
}

public class CAPIJsonRiseGenClientCertificateResponse
{
    /// <summary>
    /// PKCS#12 data held as base64 text. It must be base64-decoded before it is used as a key
    /// store.
    /// </summary>
    public string base64EncodedPKCS12 { get; set; }
    public string clientSystemId { get; set; }
    public string id { get; set; }
    /// <summary>
    /// The response repeats the keystore password next to the store it belongs to.
    /// </summary>
    public string keystorePassword { get; set; }
    public string pemCertificate { get; set; }
    public string readableCertificate { get; set; }
}

public class CAPIJsonRiseClientCertificate
{
    public string clientSystemId { get; set; }
    public string pemCertificate { get; set; }
    public string readableCertificate { get; set; }
    public string id { get; set; }
}
