/*
 * Data for adding a terminal. tcpPort is nullable, so the port can be left out.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardterminalAdd
{
    public string ipAddress { get; set; }
    public string macAddress { get; set; }
    public string hostname { get; set; }
    public int? tcpPort { get; set; }
}
