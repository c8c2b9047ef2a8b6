namespace RiseConnector.APIModel;

/// <summary>
/// Neustart-Status ("no_reboot_required"/"reboot_required") und laufende Dienste des Konnektors.
/// </summary>
public class CAPIJsonRiseSystemInformation
{
    public string RebootState { get; set; }
    public List<string> Services { get; set; }
}
