/*
 * Generic result holding a success flag and a message string.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseSuccessResponse
{
    public bool success { get; set; }
    public string message { get; set; }
}
