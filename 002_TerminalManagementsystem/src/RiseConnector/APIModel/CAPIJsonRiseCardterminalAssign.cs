/*
 * Carries only the id of a card terminal, ctId.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardterminalAssign
{
    public string ctId { get; set; }
}
