/*
 * Error body: a nested message with a numeric code, component type, severity, text and type, plus
 * flat detail and exception strings.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseErrorMessage
{
    /// <summary>
    /// Non-nullable int, so a missing code key reads as 0 rather than as no code.
    /// </summary>
    public int code { get; set; }
    public string compType { get; set; }
    public string severity { get; set; }
    public string text { get; set; }
    public string type { get; set; }
}

public class CAPIJsonRiseError
{
    public CAPIJsonRiseErrorMessage errorMessage { get; set; }
    public string errorDetail { get; set; }
    public string exceptionDetail { get; set; }
    public string exceptionMessage { get; set; }
    public string exceptionName { get; set; }
}
