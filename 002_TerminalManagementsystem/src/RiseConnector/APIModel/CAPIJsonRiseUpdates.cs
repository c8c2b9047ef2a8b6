/*
 * Update schedule request: update type, strategy and current firmware version, the chosen package
 * by vendor, product code and update id, and target devices by ctId, host name and IP.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseUpdateCardTerminalSchedule
{
    public string updateType { get; set; }
    public List<CAPIJsonRiseUpdateDeviceidentifier> deviceIdentifiers { get; set; }
    public CAPIJsonRiseUpdateSelectedfirmwarepackage selectedFirmwarePackage { get; set; }
    public string updateStrategy { get; set; }
    public string currentFwVersion { get; set; }
}

public class CAPIJsonRiseUpdateSelectedfirmwarepackage
{
    /// <summary>
    /// Spelled productVendorId here but productVendorID in the update sections, so the two bind
    /// different keys under case-sensitive matching.
    /// </summary>
    public string productVendorId { get; set; }
    public string productCode { get; set; }
    public string updateId { get; set; }
}

public class CAPIJsonRiseUpdateDeviceidentifier
{
    public string ctId { get; set; }
    public string hostName { get; set; }
    public string ipAddress { get; set; }
}
