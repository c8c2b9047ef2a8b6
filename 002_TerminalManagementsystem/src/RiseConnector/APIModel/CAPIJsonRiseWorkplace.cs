/*
 * Workplace id with separate lists of local and remote card terminal ids.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseWorkplace
{
    public List<string> localCardTerminalIds { get; set; }
    public List<string> remoteCardTerminalIds { get; set; }
    public string workplaceId { get; set; }
}
