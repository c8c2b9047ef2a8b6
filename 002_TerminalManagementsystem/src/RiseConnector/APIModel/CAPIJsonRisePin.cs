/*
 * PIN types: a verify context naming a card handle and mandant, client system and workplace ids, a
 * verify result, and a PIN status.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseVerifyKontext
{
    public string cardHandle { get; set; }
    public string mandantId { get; set; }
    public string csId { get; set; }
    public string workplaceId { get; set; }
    public bool verifyAllContexts { get; set; }
}

public class CAPIJsonRiseVerifyResponse
{
    public int errorCode { get; set; }
    /// <summary>
    /// Nullable, so a missing count stays null rather than 0. This tells "unknown" apart from "no
    /// tries left".
    /// </summary>
    public int? leftTries { get; set; }
    public string pinOperationResultType { get; set; }
}

public class CAPIJsonRisePinStatus
{
    public int? leftTries { get; set; }
    public string pinStatusType { get; set; }
}
