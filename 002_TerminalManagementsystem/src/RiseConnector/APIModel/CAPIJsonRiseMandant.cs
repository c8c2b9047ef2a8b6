/*
 * Mandant with id lists for card terminals, client systems, workplaces and managed SMC-Bs, plus
 * pairs that link client systems and remote PIN terminals to workplaces.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseClientSystemWorkplace
{
    public string clientSystemId { get; set; }
    public string workplaceId { get; set; }
}

public class CAPIJsonRiseRemotePinCardTerminal
{
    public string cardTerminalId { get; set; }
    public string workplaceId { get; set; }
}

public class CAPIJsonRiseMandant
{
    public List<string> cardTerminalIds { get; set; }
    public List<string> clientSystemIds { get; set; }
    public List<CAPIJsonRiseClientSystemWorkplace> clientSystemWorkplaces { get; set; }
    public List<string> managedSmbIccns { get; set; }
    public string mandantId { get; set; }
    public string pnwKeySeed { get; set; }
    /// <summary>
    /// Remote PIN terminals arrive as pairs of terminal and workplace ids, not as plain ids.
    /// </summary>
    public List<CAPIJsonRiseRemotePinCardTerminal> remotePinCardTerminals { get; set; }
    public List<string> workplaceIds { get; set; }
}
