/*
 * Pairs a correlation value with the ctId it belongs to.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardterminalChangeCorrelation
{
    public string correlation { get; set; }
    public string ctId { get; set; }
}
