/*
 * One protocol entry: offset, report time, severity, log type, correlation id, error code and
 * message. All are strings except the int offset.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseSystemProtocol
{
    public int offset { get; set; }
    public string timeReported { get; set; }
    public string gematikSeverity { get; set; }
    public string logtype { get; set; }
    public string corrid { get; set; }
    public string errorCode { get; set; }
    public string msg { get; set; }
}
