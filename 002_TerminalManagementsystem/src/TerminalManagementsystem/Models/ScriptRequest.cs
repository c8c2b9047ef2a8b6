/*
 * Shape of a script brick and of a terminal's answer to it. Every ScriptRequest member is
 * nullable, so a brick can set just the member for its kind while the rest stay null. Query bricks
 * are bool? switches, and setting bricks hold request payload objects. Answers are collected in
 * ScriptResponse as a flat list of field and value strings.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models;

/// <summary>
/// The content of one script brick: one member per brick id.
/// </summary>
public class ScriptRequest
{
    /// <summary>
    /// A count of seconds as int?; null means the brick carries no wait.
    /// </summary>
    [Display(Name = "Wartezeit")]
    public int? DelayInSec { get; set; }

    [Display(Name = "Geräteinformationen abfragen")]
    public bool? GetDeviceInformation { get; set; }

    [Display(Name = "Gerätestatus abfragen")]
    public bool? GetDeviceStatus { get; set; }

    [Display(Name = "NTP-Konfiguration abfragen")]
    public bool? GetNtpConfiguration { get; set; }

    /// <summary>
    /// Setting bricks hold a whole payload object; here the non-nullable poll intervals are sent as
    /// 0 when left out.
    /// </summary>
    [Display(Name = "NTP-Konfiguration setzen")]
    public CTAPISetNtpConfigurationRequest? SetNtpConfiguration { get; set; }

    [Display(Name = "Werksreset")]
    public bool? MakeFactoryReset { get; set; }

    [Display(Name = "Reboot")]
    public bool? MakeReboot { get; set; }

    [Display(Name = "gSMC-KT prüfen")]
    public bool? CheckCard { get; set; }

    [Display(Name = "SMC-B Informationen abfragen")]
    public bool? GetSMCBCardInfos { get; set; }

    /// <summary>
    /// A request object with an int which, not a bool like the other queries.
    /// </summary>
    [Display(Name = "Umgebung abfragen")]
    public CTAPIGetSicctEnvironmentRequest? GetSicctEnvironment { get; set; }

    [Display(Name = "Umgebung setzen")]
    public CTAPISetEnvironmentRequest? SetEnvironment { get; set; }

    [Display(Name = "Idle-Text setzen")]
    public CTAPIDeviceNameRequest? SetIdle { get; set; }

    [Display(Name = "Abmeldezeit setzen")]
    public CTAPISetTerminSignOffRequest? SetTerminalSignOff { get; set; }

    [Display(Name = "Kiosk-Mode setzen")]
    public CTAPISetKioskModeRequest? SetKioskMode { get; set; }

    [Display(Name = "Netzwerkkonfiguration abfragen")]
    public CTAPIGetNetworkConfigurationRequest? GetNetworkConfiguration { get; set; }

    [Display(Name = "Netzwerkkonfiguration setzen")]
    public CTAPINetworkConfigurationRequest? SetNetworkConfiguration { get; set; }

    /// <summary>
    /// A bool switch of its own, separate from useDhcp inside SetNetworkConfiguration.
    /// </summary>
    [Display(Name = "Netzwerk-Modus setzen")]
    public bool? DHCPEnabled { get; set; }

    /// <summary>
    /// Uses CTAPIInitiateFwUpdate, the wider type with updateFile and condition, not
    /// CTAPIInitiateFwUpdateRequest.
    /// </summary>
    [Display(Name = "Firmware-Update")]
    public CTAPIInitiateFwUpdate? InitiateUpdate { get; set; }

    [Display(Name = "Update-Status abfragen")]
    public bool? GetUpdateStatus { get; set; }

    [Display(Name = "Display-Einstellungen setzen")]
    public CTAPISetDisplaySettingsRequest? SetDisplaySettings { get; set; }

    [Display(Name = "Sound-Einstellungen setzen")]
    public OrgaCTAPISoundParameter? SetSoundSettings { get; set; }

    [Display(Name = "PIN-Eingabe setzen")]
    public CTAPISetPinEntryRequest? SetPinEntry { get; set; }

    [Display(Name = "PIN-Eingabe abfragen")]
    public bool? GetPinEntry { get; set; }

    [Display(Name = "Pairing-Informationen abfragen")]
    public bool? GetPairingInformation { get; set; }

    [Display(Name = "Pairing-Block löschen")]
    public BrickDeleteParing? DeletePairing { get; set; }

    [Display(Name = "Remote-PIN Slots setzen")]
    public CTAPISetRemotePinRequest? SetRemotePin { get; set; }

    [Display(Name = "Remote-PIN und Remote-Pairing setzen")]
    public RemoteParameter? SetRemoteParameter { get; set; }

    [Display(Name = "Service Announcement abfragen")]
    public bool? GetServiceAnnouncement { get; set; }

    [Display(Name = "Service Announcement setzen")]
    public CTAPIServiceAnnouncement? SetServiceAnnouncement { get; set; }

    [Display(Name = "PinPad-Informationen abfragen")]
    public bool? GetPinpadInformation { get; set; }

    [Display(Name = "PinPad-Konfiguration setzen")]
    public CTAPISetPinpadConfigurationRequest? SetPinpadConfiguration { get; set; }

    [Display(Name = "PinPad Pairing löschen")]
    public bool? DeletePinpadPairing { get; set; }

    /// <summary>
    /// Picks checks through the nullable flags of CTAPIGetSelftestStatusRequest, whose reply type
    /// keeps only the slot and battery results.
    /// </summary>
    [Display(Name = "Selbsttest-Status abfragen")]
    public CTAPIGetSelftestStatusRequest? GetSelftestStatus { get; set; }

    [Display(Name = "Ping auslösen")]
    public CTAPITriggerPingRequest? TriggerPing { get; set; }

    [Display(Name = "Announcement senden")]
    public SendAnnouncement? SendAnnouncement { get; set; }

    [Display(Name = "Benutzer und Passwort setzen")]
    public SetUserPassword? SetUserAndPassword { get; set; }

    [Display(Name = "Betriebszustände abfragen")]
    public bool? GetCardterminalStatus { get; set; }

    [Display(Name = "Wireguard Konfiguration abfragen")]
    public bool? GetWireguardInformation { get; set; }

    [Display(Name = "Wireguard ein-/ausschalten")]
    public bool? SwitchWireguard { get; set; }
}

/// <summary>
/// What a terminal answered to one brick.
/// </summary>
public class ScriptResponse
{
    /// <summary>
    /// A new response starts with an empty list rather than null.
    /// </summary>
    public List<ScriptResponseField> Responses { get; set; } = new();
}

public class ScriptResponseField
{
    /// <summary>
    /// Both are strings, so numbers and flags from a reply are stored as text; one brick can add
    /// several pairs.
    /// </summary>
    public string? Field { get; set; }
    public string? Value { get; set; }
}
