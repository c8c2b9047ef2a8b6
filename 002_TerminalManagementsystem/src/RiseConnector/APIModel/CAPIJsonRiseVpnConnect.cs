/*
 * VPN request naming a target VPN and the action to take, both as strings.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseVPNConnect
{
    public string targetVpn { get; set; }
    public string requestedAction { get; set; }
}
