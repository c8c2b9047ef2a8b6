/*
 * Card session object that reuses the authentication state type and adds a context of client
 * system, mandant, user and workplace ids.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseCardContext
{
    public string csId { get; set; }
    public string mandantId { get; set; }
    public string userId { get; set; }
    public string workplaceId { get; set; }
}

public class CAPIJsonRiseCardSessionObject
{
    public List<CAPIJsonRiseCardAuthState> authStates { get; set; }
    public CAPIJsonRiseCardContext cardContext { get; set; }
}
