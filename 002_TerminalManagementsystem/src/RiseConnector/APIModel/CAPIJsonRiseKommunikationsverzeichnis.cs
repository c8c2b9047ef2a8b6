/*
 * Single-string holders for a CRL and for a TSL, each in one field.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCrl
{
    public string crl { get; set; }
}

public class CAPIJsonRiseTsl
{
    public string tsl { get; set; }
}
