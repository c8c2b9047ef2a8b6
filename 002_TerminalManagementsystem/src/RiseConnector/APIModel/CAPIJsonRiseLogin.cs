/*
 * Login body carrying a user name and a password.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseLogin
{
    public string user { get; set; }
    public string password { get; set; }
}
