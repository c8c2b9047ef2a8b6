/*
 * Managed SMC-B entry: its ICCSN and an HSM flag.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseManagedSMCB
{
    public string iccsn { get; set; }
    public bool isHsm { get; set; }
}
