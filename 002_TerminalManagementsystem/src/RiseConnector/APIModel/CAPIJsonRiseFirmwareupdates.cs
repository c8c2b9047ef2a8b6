/*
 * Firmware update data as nested types. CAPIJsonRiseUpdatesState is the root, with one konnektor
 * section, a list of card terminal sections and a DNS resolver error string. Each section lists
 * its available packages and the devices it covers. A package carries group data and update
 * information, and the update information holds approval, deployment dates and firmware with its
 * files. Update jobs form a separate list under CAPIJsonRiseUpdateJobs.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseUpdateInformationGroupType
{
    public string FirmwareGroupID { get; set; }
    public string FirmwareGroupReleaseNotes { get; set; }
    public string FirmwareGroupVersion { get; set; }
}

public class CAPIJsonRiseApprovalStatus
{
    /// <summary>
    /// Timestamps and dates throughout these types stay strings, so any parsing or comparison falls
    /// to the caller.
    /// </summary>
    public string approvalTimestamp { get; set; }
    public bool approved { get; set; }
    public string approvedBy { get; set; }
}

public class CAPIJsonRiseDeploymentInformation
{
    public string Deadline { get; set; }
    public string StartDate { get; set; }
}

public class CAPIJsonRiseFiles
{
    /// <summary>
    /// Held as long, so file sizes above the int range of about 2 GiB still bind.
    /// </summary>
    public long FileSize { get; set; }
    public string Filename { get; set; }
    public string Notes { get; set; }
}

public class CAPIJsonFirmware
{
    /// <summary>
    /// Documentation files and firmware files use the same file type, with name, size and notes.
    /// </summary>
    public List<CAPIJsonRiseFiles> Documentationfiles { get; set; }
    public string FWPriority { get; set; }
    public string FWVersion { get; set; }
    public string FirmwareReleaseNotes { get; set; }
    public List<CAPIJsonRiseFiles> Firmwarefiles { get; set; }
}

public class CAPIJsonRiseUpdateInformationType
{
    public CAPIJsonRiseApprovalStatus ApprovalStatus { get; set; }
    public string CreationDate { get; set; }
    public CAPIJsonRiseDeploymentInformation DeploymentInformation { get; set; }
    public CAPIJsonFirmware Firmware { get; set; }
    public string HWVersion { get; set; }
    public string ProductCode { get; set; }
    public string ProductName { get; set; }
    public string ProductVendorID { get; set; }
    public string UpdateID { get; set; }
    /// <summary>
    /// Typed object, so the signature's shape is not fixed here. If it is read with
    /// System.Text.Json, it arrives as a JsonElement.
    /// </summary>
    public object UpdateInformationSignature { get; set; }
}

public class CAPIJsonRiseDeviceData
{
    public string ctId { get; set; }
    public string hostName { get; set; }
    public string ipAddress { get; set; }
}

public class CAPIJsonRiseAvailableFirmwarePackage
{
    /// <summary>
    /// Package flags are non-nullable bools, so each missing key reads as false.
    /// </summary>
    public bool downgrade { get; set; }
    public bool localCardTerminalPackage { get; set; }
    public bool remoteCardTerminalPackage { get; set; }
    public string trialId { get; set; }
    public CAPIJsonRiseUpdateInformationGroupType updateInformationGroupType { get; set; }
    public CAPIJsonRiseUpdateInformationType updateInformationType { get; set; }
}

public class CAPIJsonRiseUpdateSection
{
    public List<CAPIJsonRiseAvailableFirmwarePackage> availableFirmwarePackages { get; set; }
    /// <summary>
    /// The capital C here, against nonCriticalUpdateCount below, binds a different key when keys
    /// are matched case-sensitively. A missing count reads as 0.
    /// </summary>
    public int CriticalUpdateCount { get; set; }
    public List<CAPIJsonRiseDeviceData> deviceDataList { get; set; }
    public string fwVersion { get; set; }
    public string hwVersion { get; set; }
    public int nonCriticalUpdateCount { get; set; }
    public string productCode { get; set; }
    public string productName { get; set; }
    public string productVendorID { get; set; }
    /// <summary>
    /// Spelled trialID here but trialId in the package type, so the two bind different keys under
    /// case-sensitive matching.
    /// </summary>
    public string trialID { get; set; }
}

public class CAPIJsonRiseUpdateJob
{
    /// <summary>
    /// Each job carries its own deletable and editable flags, both false when absent.
    /// </summary>
    public bool deletable { get; set; }
    public string deviceName { get; set; }
    public bool editable { get; set; }
    public string jobId { get; set; }
    public bool localCardTerminalPackage { get; set; }
    public string newFirmwareVersion { get; set; }
    public string oldFirmwareVersion { get; set; }
    /// <summary>
    /// The schedule time and both firmware versions are strings, kept as sent.
    /// </summary>
    public string scheduledAt { get; set; }
    public string updateId { get; set; }
    public string updateStatus { get; set; }
    public string updateType { get; set; }
}

public class CAPIJsonRiseUpdateJobs
{
    public List<CAPIJsonRiseUpdateJob> firmwareUpdateJobs { get; set; }
}

public class CAPIJsonRiseUpdatesState
{
    public List<CAPIJsonRiseUpdateSection> cardTerminalUpdateSections { get; set; }
    /// <summary>
    /// A plain string kept beside the sections, not nested in them.
    /// </summary>
    public string dnsResolverError { get; set; }
    /// <summary>
    /// A single section object, unlike the card terminal sections above, which form a list.
    /// </summary>
    public CAPIJsonRiseUpdateSection konnektorUpdateSection { get; set; }
}
