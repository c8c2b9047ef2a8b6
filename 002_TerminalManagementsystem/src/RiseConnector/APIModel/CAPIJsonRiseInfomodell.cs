/*
 * Info model: top-level lists of card terminals, client systems, managed SMC-Bs, mandants and
 * workplaces. A card entry carries a handle, an ICCSN, type, HSM and managed flags, and its
 * sessions.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardInfomodell
{
    public string cardHandle { get; set; }
    /// <summary>
    /// Reuses the card session type, so the authentication states nested here have the same shape
    /// as elsewhere.
    /// </summary>
    public List<CAPIJsonRiseCardSession> cardSessions { get; set; }
    public string iccsn { get; set; }
    public bool isHSM { get; set; }
    public bool isManaged { get; set; }
    public string type { get; set; }
}

public class CAPIJsonRiseInfomodell
{
    public List<CAPIJsonRiseCardTerminal> cardTerminals { get; set; }
    public List<CAPIJsonRiseClientSystem> clientSystems { get; set; }
    public List<CAPIJsonRiseManagedSMCB> managedSmbs { get; set; }
    public List<CAPIJsonRiseMandant> mandants { get; set; }
    public List<CAPIJsonRiseWorkplace> workplaces { get; set; }
}
