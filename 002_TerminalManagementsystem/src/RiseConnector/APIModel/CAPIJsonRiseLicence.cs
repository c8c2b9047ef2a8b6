/*
 * Licence with title, number, and start and expiry times kept as strings.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseLicence
{
    public string title { get; set; }
	public string number { get; set; }
    public string startsAt { get; set; }
    public string expiresAt { get; set; }
}
