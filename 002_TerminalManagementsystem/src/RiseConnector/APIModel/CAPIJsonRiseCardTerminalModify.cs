/*
 * Terminal fields for host name, IP, port, ctId and login credentials, named differently from the
 * terminal record.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardTerminalModify
{
    public string hostname { get; set; }
    public string ip { get; set; }
    public int port { get; set; }
    public string ctId { get; set; }
    public string username { get; set; }
    public string password { get; set; }
}
