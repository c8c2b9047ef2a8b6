/*
 * Protocol message with severity, topic and type, plus a list of string key and value parameters.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseSystemProtocolParameter
{
    public string key { get; set; }
    public string value { get; set; }
}

public class CAPIJsonRiseSystemProtocolMsg
{
    public List<CAPIJsonRiseSystemProtocolParameter> parameters { get; set; }
    public string severity { get; set; }
    public string topic { get; set; }
    public string type { get; set; }
}
