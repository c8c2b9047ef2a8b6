/*
 * Card session data: a list of authentication states, each a reference and a type, plus a logical
 * channel of unfixed type.
 */
using System.Text.Json.Serialization;

namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardAuthState
{
    /// <summary>
    /// Binds the JSON key ref, which is a C# keyword, to the property cardref.
    /// </summary>
    [JsonPropertyName("ref")]
    public string cardref { get; set; }
    public string type { get; set; }
}

public class CAPIJsonRiseCardSession
{
    public List<CAPIJsonRiseCardAuthState> authStates { get; set; }
    public object logicalChannel { get; set; }
}
