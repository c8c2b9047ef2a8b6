/*
 * Wraps a list of terminal states and a list of supported terminal version strings.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardTerminalStateList
{
    public List<CAPIJsonRiseCardTerminalState> CTM_CT_LIST { get; set; }
    public List<string> CTM_SUPPORTED_KT_VERSIONS { get; set; }
}
