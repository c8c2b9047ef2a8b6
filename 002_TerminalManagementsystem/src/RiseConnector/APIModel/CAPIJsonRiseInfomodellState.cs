/*
 * Holds the same lists as the info model, plus cards and card sessions at top level, reusing the
 * same element types.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseInfomodellState
{
    /// <summary>
    /// A top-level session list, separate from the sessions nested inside each card.
    /// </summary>
    public List<CAPIJsonRiseCardSession> cardSessions { get; set; }
    public List<CAPIJsonRiseCardTerminal> cardTerminals { get; set; }
    public List<CAPIJsonRiseCardInfomodell> cards { get; set; }
    public List<CAPIJsonRiseClientSystem> clientSystems { get; set; }
    public List<CAPIJsonRiseManagedSMCB> managedSmbs { get; set; }
    public List<CAPIJsonRiseMandant> mandants { get; set; }
    public List<CAPIJsonRiseWorkplace> workplaces { get; set; }
}
