/*
 * Client system with its id and a list of auth properties. Each property is an id, a property type
 * string and free additional info.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseClientSystemauthProperty
{
    public string additionalInfo { get; set; }
    public string csAuthId { get; set; }
    public string csAuthPropertyType { get; set; }
}

public class CAPIJsonRiseClientSystem
{
    public List<CAPIJsonRiseClientSystemauthProperty> authProperties { get; set; }
    public string clientSystemId { get; set; }
}
