/*
 * Password change pair: the current password and the new one.
 */
namespace RiseConnector.APIModel;

public class CAPIJsonRiseChangePassword
{
	public string currentPassword { get; set; }
	public string newPassword { get; set; }
}
