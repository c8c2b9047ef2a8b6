/*
 * Card list under an upper-case key. Each card gives its handle, holder name, terminal id, host
 * name and slot, card type and versions, ICCSN, KVNR and session objects.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseKarteVersion
{
    public string cardDataStructureVersion { get; set; }
    public string cosVersion { get; set; }
    public string objectSystemVersion { get; set; }
}

public class CAPIJsonRiseKarte
{
    public string cardHandle { get; set; }
    public string cardHolderName { get; set; }
    public List<CAPIJsonRiseCardSessionObject> cardSessionObjects { get; set; }
    public string cardTerminalHostname { get; set; }
    public string cardTerminalId { get; set; }
    /// <summary>
    /// Non-nullable int, so a missing slot key reads as 0.
    /// </summary>
    public int cardTerminalSlotNumber { get; set; }
    public string cardType { get; set; }
    public CAPIJsonRiseKarteVersion cardVersion { get; set; }
    /// <summary>
    /// Expiry, insert and update times stay unparsed strings.
    /// </summary>
    public string certExpirationDate { get; set; }
    public string iccsn { get; set; }
    public string insertTime { get; set; }
    public string kvnr { get; set; }
    public string lastUpdateTime { get; set; }
}

public class CAPIJsonRiseKartenListe
{
    /// <summary>
    /// The upper-case key wraps the whole list.
    /// </summary>
    public List<CAPIJsonRiseKarte> CM_CARD_LIST { get; set; }
}
