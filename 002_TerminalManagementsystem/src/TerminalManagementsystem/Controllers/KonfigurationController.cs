/*
 * Lets a signed-in user build, save, schedule, import and export configuration scripts for card
 * terminals, where a script is an ordered list of Brick objects and each Brick's content is a
 * ScriptRequest with one operation set. Index puts together the editor view: a palette of preset
 * bricks, one per ScriptRequest property, plus the current script, which is read back from a
 * terminal, loaded from the user's saved Konfiguration rows, or started empty. Bricks already in
 * the script are removed from the palette by brickId. SubmitScript and Export both renumber posted
 * BrickTransport items and serialize them with the shared _jsonOptions, and ShowImportedBricks
 * reads an exported file back with the same UTF-16 encoding. Saved scripts are always looked up by
 * the current user's name together with the script name, and getStatus, resetStatus and
 * DeleteMyScript work from the InExecution flag and the LastExecution and NextExecution dates.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using TerminalManagementsystem.Services;
using System.Security.Claims;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using Microsoft.AspNetCore.Authorization;

namespace TerminalManagementsystem.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user. Index, SubmitScript, DeleteMyScript and
    /// SetUpdateFile also require both the "Konfiguration.Read" and "Konfiguration.Create"
    /// permissions.
    /// </summary>
    [Authorize]
    public class KonfigurationController : Controller
    {
        /// <summary>
        /// Database context used by every query and save here, and handed to MasterData and
        /// Parameters.
        /// </summary>
        private readonly TMSContext _context;
        /// <summary>
        /// Options for every JSON that this controller writes to the database or to an export file.
        /// Null properties are left out, so a brick's ScriptRequest only stores the operation that
        /// is set. Reading uses the default options.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;
        /// <summary>
        /// Supplies ContentRootPath, the folder where SetUpdateFile writes uploaded files.
        /// </summary>
        private readonly IWebHostEnvironment _env;

        public KonfigurationController(TMSContext context, IWebHostEnvironment env)
        {
            _context = context;
            _jsonOptions = new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                WriteIndented = true,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.All)
            };
            _env = env;
        }

        /// <summary>
        /// Returns the permission names granted to the user, as produced by
        /// MasterData.getGrantedFunctionList. Callers test this list with Contains for
        /// "Konfiguration.Read" and "Konfiguration.Create".
        /// </summary>
        private async Task<List<string>> getBerechtigungen(string user)
        {
            MasterData masterData = new MasterData(_context);
            return await masterData.getGrantedFunctionList(user);
        }

        /// <summary>
        /// Builds the palette of preset bricks, one per public property of ScriptRequest. Each
        /// matching branch creates a new ScriptRequest with only that property set to a preset
        /// value, so each palette brick carries a single operation.
        /// </summary>
        private List<Brick> getStandardScript()
        {
            List<Brick> bricks = new List<Brick>();
            ScriptRequest tempScript = new ScriptRequest();
            // The property list comes from reflection, so a new ScriptRequest property gets a
            // palette brick on its own. A matching branch below must be added to give it a preset
            // value.
            List<string> properties = tempScript.GetType().GetProperties().Select(p => p.Name).ToList();
            foreach (string property in properties)
            {
                // A new request is created for each property instead of reusing one object, so the
                // bricks never share content. Saved with _jsonOptions, every other property is
                // left out as null.
                if (property == "DelayInSec") tempScript = new ScriptRequest() { DelayInSec = 30 };
                else if (property == "GetDeviceInformation") tempScript = new ScriptRequest() { GetDeviceInformation = true };
                else if (property == "GetDeviceStatus") tempScript = new ScriptRequest() { GetDeviceStatus = true };
                else if (property == "GetNtpConfiguration") tempScript = new ScriptRequest() { GetNtpConfiguration = true };
                else if (property == "MakeFactoryReset") tempScript = new ScriptRequest() { MakeFactoryReset = false };
                else if (property == "MakeReboot") tempScript = new ScriptRequest() { MakeReboot = true };
                else if (property == "CheckCard") tempScript = new ScriptRequest() { CheckCard = true };
                else if (property == "GetSMCBCardInfos") tempScript = new ScriptRequest() { GetSMCBCardInfos = true };
                else if (property == "GetSicctEnvironment") tempScript = new ScriptRequest() { GetSicctEnvironment = new CTAPIGetSicctEnvironmentRequest { which = 15 } };
                else if (property == "SetEnvironment") tempScript = new ScriptRequest() { SetEnvironment = new CTAPISetEnvironmentRequest { environment = "PU" } };
                else if (property == "SetNtpConfiguration") tempScript = new ScriptRequest() { SetNtpConfiguration = new CTAPISetNtpConfigurationRequest { active = "on", serverList = Network.GetFirstHub(), minPollInterval = 6, maxPollInterval = 10 } };
                else if (property == "SetIdle") tempScript = new ScriptRequest() { SetIdle = new CTAPIDeviceNameRequest { deviceName = "-", idleScreenMessage = "" } };
                else if (property == "SetTerminalSignOff") tempScript = new ScriptRequest() { SetTerminalSignOff = new CTAPISetTerminSignOffRequest { terminalSignOffTimeout = 120 } };
                else if (property == "SetKioskMode") tempScript = new ScriptRequest() { SetKioskMode = new CTAPISetKioskModeRequest { kioskMode = true } };
                else if (property == "GetNetworkConfiguration") tempScript = new ScriptRequest() { GetNetworkConfiguration = new CTAPIGetNetworkConfigurationRequest { activeInterface = "ethernet" } };
                else if (property == "SetNetworkConfiguration") tempScript = new ScriptRequest() { SetNetworkConfiguration = new CTAPINetworkConfigurationRequest { activeInterface = "ethernet", useDhcp = true, networkMode = "Dhcp", tcpPort = 4742, udpPort = 4742 } };
                else if (property == "InitiateUpdate") tempScript = new ScriptRequest() { InitiateUpdate = new CTAPIInitiateFwUpdate { updateUrl = null, condition = "Alle Versionen", updateFile = null } };
                else if (property == "DHCPEnabled") tempScript = new ScriptRequest() { DHCPEnabled = true };
                else if (property == "GetUpdateStatus") tempScript = new ScriptRequest() { GetUpdateStatus = true };
                else if (property == "SetDisplaySettings") tempScript = new ScriptRequest() { SetDisplaySettings = new CTAPISetDisplaySettingsRequest { timeout = 180, brightness = 50, touchSound = "on" } };
                else if (property == "SetSoundSettings") tempScript = new ScriptRequest() { SetSoundSettings = new OrgaCTAPISoundParameter { sound_keyClickEnabled = true, sound_acousticSignalingEnabled = true, sound_jingleEnabled = true, sound_pinNoiseVolume = 50, sound_volume = 50 } };
                else if (property == "SetPinEntry") tempScript = new ScriptRequest() { SetPinEntry = new CTAPISetPinEntryRequest { mode = "unscrambled" } };
                else if (property == "GetPinEntry") tempScript = new ScriptRequest() { GetPinEntry = true };
                else if (property == "GetPairingInformation") tempScript = new ScriptRequest() { GetPairingInformation = true };
                else if (property == "DeletePairing") tempScript = new ScriptRequest() { DeletePairing = new BrickDeleteParing { blockId = 1 } };
                else if (property == "SetRemotePin") tempScript = new ScriptRequest() { SetRemotePin = new CTAPISetRemotePinRequest { remotepin1 = "2", remotepin2 = "1", remotepin3 = "0", remotepin4 = "0" } };
                else if (property == "SetRemoteParameter") tempScript = new ScriptRequest() { SetRemoteParameter = new RemoteParameter { remotePairing = true, remotePin = true } };
                else if (property == "GetServiceAnnouncement") tempScript = new ScriptRequest() { GetServiceAnnouncement = true };
                else if (property == "SetServiceAnnouncement") tempScript = new ScriptRequest() { SetServiceAnnouncement = new CTAPIServiceAnnouncement { active = "on", interval = 5, unicast = "off", unicastIp = "0.0.0.0", unicastPort = 4742 } };
                else if (property == "GetPinpadInformation") tempScript = new ScriptRequest() { GetPinpadInformation = true };
                else if (property == "SetPinpadConfiguration") tempScript = new ScriptRequest() { SetPinpadConfiguration = new CTAPISetPinpadConfigurationRequest { enabled = "enabled", udpPort = 64742 } };
                else if (property == "DeletePinpadPairing") tempScript = new ScriptRequest() { DeletePinpadPairing = true };
                else if (property == "GetSelftestStatus") tempScript = new ScriptRequest() { GetSelftestStatus = new CTAPIGetSelftestStatusRequest { seAppletVersion = true, seAppletAuthenticate = true, seAppletSelftest = true, seAppletEntropy = true, openSsl = true, configStore = true, rootFs = true, battery = true, tslPu = true, tslRu = true, tslTu = true, tslSicctliteclient = true, slot1 = true, slot2 = true, slot3 = true, slot4 = true } };
                else if (property == "TriggerPing") tempScript = new ScriptRequest() { TriggerPing = new CTAPITriggerPingRequest { targetIp = "" } };
                else if (property == "SendAnnouncement") tempScript = new ScriptRequest() { SendAnnouncement = new SendAnnouncement { ipAddress = "", udpPort = 4742 } };
                else if (property == "SetUserAndPassword") tempScript = new ScriptRequest() { SetUserAndPassword = new SetUserPassword { user = "admin", oldPassword = null, newPassword = String.Empty, passwordType = "Remote Management" } };
                else if (property == "GetCardterminalStatus") tempScript = new ScriptRequest() { GetCardterminalStatus = true };
                else if (property == "GetWireguardInformation") tempScript = new ScriptRequest() { GetWireguardInformation = true };
                else if (property == "SwitchWireguard") tempScript = new ScriptRequest() { SwitchWireguard = true };
                // brickId is the property name, which is the key Index uses to match palette
                // bricks against script bricks. brickDescription is the display name
                // AttributeGetter returns for that property.
                bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = tempScript });
            }
            // Sorting by the shown description keeps the palette in alphabetical order of its
            // labels, not in reflection order.
            return bricks.OrderBy(b => b.brickDescription).ToList();
        }

        /// <summary>
        /// Reads the current settings of the terminal whose SICCTName matches and turns some of
        /// them into bricks that would set the same values again. Returns an empty list when no
        /// terminal matches or the device reports an errormessage, and Index treats an empty list
        /// as nothing read.
        /// </summary>
        private async Task<List<Brick>> getScriptFromKT(string kartenterminalname)
        {
            List<Brick> bricks = new List<Brick>();
            ScriptRequest script = new ScriptRequest();
            // When several terminals share a SICCTName, only the first row returned is used.
            Kartenterminal? kt = await _context.Kartenterminal.Where(k => k.SICCTName == kartenterminalname).FirstOrDefaultAsync();
            if (kt != null)
            {
                // Declared as object so that both manufacturers' result types fit in one variable.
                // Every later branch checks GetType to choose the cast.
                object attributes = null;
                // Terminals whose Hersteller equals the Cherry provider value are queried through
                // CherryKTAttributes with the argument 5000. All other manufacturers go through
                // OrgaKTAttributes.
                if (kt.Hersteller == MACAddress.getProviderCherry())
                {
                    KartenterminalAttributes result = await CherryKTAttributes.getDeviceInfo(kt, 5000);
                    attributes = result;
                }
                else
                {
                    OrgaCTAPIDevicePropertyList result = await OrgaKTAttributes.getDeviceInfo(kt);
                    attributes = result;
                }
                // The error text sits on a different type for each manufacturer, so the runtime
                // type decides which cast is read.
                string? error = attributes.GetType() == typeof(KartenterminalAttributes) ? ((KartenterminalAttributes)attributes).errormessage : ((OrgaCTAPIDevicePropertyList)attributes).errormessage;
                if (attributes != null && error == null)
                {
                    // Only the properties handled below become bricks. SetTerminalSignOff,
                    // SetNetworkConfiguration, SetDisplaySettings, SetPinEntry and SetRemotePin
                    // are built only from Cherry attributes, DHCPEnabled and SetSoundSettings only
                    // from the Orga property list, and the remaining cases from either.
                    List<string> properties = script.GetType().GetProperties().Select(p => p.Name).ToList();
                    foreach (string property in properties)
                    {
                        if (property == "SetEnvironment")
                        {
                            // The Orga path takes sicct_tls_caList in upper case, so a device
                            // value "pu" becomes "PU", the same form as the palette default.
                            script = new ScriptRequest() { SetEnvironment = new CTAPISetEnvironmentRequest { environment = attributes.GetType() == typeof(KartenterminalAttributes) ? ((KartenterminalAttributes)attributes).environment : ((OrgaCTAPIDevicePropertyList)attributes).sicct_tls_caList.ToUpper() } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetNtpConfiguration")
                        {
                            // The conditional operator groups to the right, so the Orga "on"/"off"
                            // choice applies only when the attributes are not Cherry's. A missing
                            // sys_ntp_enabled gives "off". Cherry poll intervals fall back to 6
                            // and 10 when null, and the Orga path always uses 6 and 10.
                            script = new ScriptRequest() { SetNtpConfiguration = new CTAPISetNtpConfigurationRequest { active = attributes.GetType() == typeof(KartenterminalAttributes) ? ((KartenterminalAttributes)attributes).ntpActive : ((OrgaCTAPIDevicePropertyList)attributes).sys_ntp_enabled.GetValueOrDefault() ? "on" : "off", serverList = attributes.GetType() == typeof(KartenterminalAttributes) ? ((KartenterminalAttributes)attributes).ntpServerList : ((OrgaCTAPIDevicePropertyList)attributes).sys_ntp_serverIpAddr, minPollInterval = attributes.GetType() == typeof(KartenterminalAttributes) ? ((KartenterminalAttributes)attributes).ntpMinPollInterval ?? 6 : 6, maxPollInterval = attributes.GetType() == typeof(KartenterminalAttributes) ? ((KartenterminalAttributes)attributes).ntpMaxPollInterval ?? 10 : 10 } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetIdle")
                        {
                            // deviceName is always "-", as in the palette preset. Only the idle
                            // message is taken from the device.
                            script = new ScriptRequest() { SetIdle = new CTAPIDeviceNameRequest { deviceName = "-", idleScreenMessage = attributes.GetType() == typeof(KartenterminalAttributes) ? ((KartenterminalAttributes)attributes).idleScreenMessage : ((OrgaCTAPIDevicePropertyList)attributes).gui_idleMessage } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetTerminalSignOff" && attributes.GetType() == typeof(KartenterminalAttributes))
                        {
                            // A missing sign-off timeout becomes 0.
                            script = new ScriptRequest() { SetTerminalSignOff = new CTAPISetTerminSignOffRequest { terminalSignOffTimeout = ((KartenterminalAttributes)attributes).terminalSignOffTimeout ?? 0 } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetKioskMode")
                        {
                            // For Orga devices a missing gui_kioskModeEnabled counts as false.
                            script = new ScriptRequest() { SetKioskMode = new CTAPISetKioskModeRequest { kioskMode = attributes.GetType() == typeof(KartenterminalAttributes) ? ((KartenterminalAttributes)attributes).kioskMode : ((OrgaCTAPIDevicePropertyList)attributes).gui_kioskModeEnabled.GetValueOrDefault() } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetNetworkConfiguration" && attributes.GetType() == typeof(KartenterminalAttributes))
                        {
                            // Interface, DHCP use and network mode come from the device. TCP and
                            // UDP ports are fixed at 4742, like the palette preset.
                            script = new ScriptRequest() { SetNetworkConfiguration = new CTAPINetworkConfigurationRequest { activeInterface = ((KartenterminalAttributes)attributes).activeInterface, useDhcp = ((KartenterminalAttributes)attributes).useDhcp, networkMode = ((KartenterminalAttributes)attributes).networkMode, tcpPort = 4742, udpPort = 4742 } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "DHCPEnabled" && attributes.GetType() == typeof(OrgaCTAPIDevicePropertyList))
                        {
                            // The nullable device value is passed through unchanged, with no
                            // default applied.
                            script = new ScriptRequest() { DHCPEnabled = ((OrgaCTAPIDevicePropertyList)attributes).net_lan_dhcpEnabled };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetDisplaySettings" && attributes.GetType() == typeof(KartenterminalAttributes))
                        {
                            script = new ScriptRequest() { SetDisplaySettings = new CTAPISetDisplaySettingsRequest { timeout = ((KartenterminalAttributes)attributes).screentimeout, brightness = ((KartenterminalAttributes)attributes).brightness, touchSound = ((KartenterminalAttributes)attributes).touchSound } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetSoundSettings" && attributes.GetType() == typeof(OrgaCTAPIDevicePropertyList))
                        {
                            // Each nullable Orga sound value falls back to its default, false for
                            // the switches and 0 for the two volumes.
                            script = new ScriptRequest() { SetSoundSettings = new OrgaCTAPISoundParameter { sound_keyClickEnabled = ((OrgaCTAPIDevicePropertyList)attributes).sound_keyClickEnabled.GetValueOrDefault(), sound_acousticSignalingEnabled = ((OrgaCTAPIDevicePropertyList)attributes).sound_acousticSignalingEnabled.GetValueOrDefault(), sound_jingleEnabled = ((OrgaCTAPIDevicePropertyList)attributes).sound_jingleEnabled.GetValueOrDefault(), sound_pinNoiseVolume = ((OrgaCTAPIDevicePropertyList)attributes).sound_pinNoiseVolume.GetValueOrDefault(), sound_volume = ((OrgaCTAPIDevicePropertyList)attributes).sound_volume.GetValueOrDefault() } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetPinEntry" && attributes.GetType() == typeof(KartenterminalAttributes))
                        {
                            script = new ScriptRequest() { SetPinEntry = new CTAPISetPinEntryRequest { mode = ((KartenterminalAttributes)attributes).Pineingabe } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetRemotePin" && attributes.GetType() == typeof(KartenterminalAttributes))
                        {
                            // The Cherry remotePin string is split into four single-character
                            // fields and needs at least four characters. For example "2100" gives
                            // "2", "1", "0", "0", the same as the palette preset.
                            script = new ScriptRequest() { SetRemotePin = new CTAPISetRemotePinRequest { remotepin1 = ((KartenterminalAttributes)attributes).remotePin.Substring(0, 1), remotepin2 = ((KartenterminalAttributes)attributes).remotePin.Substring(1, 1), remotepin3 = ((KartenterminalAttributes)attributes).remotePin.Substring(2, 1), remotepin4 = ((KartenterminalAttributes)attributes).remotePin.Substring(3, 1) } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetRemoteParameter" && attributes.GetType() == typeof(KartenterminalAttributes))
                        {
                            // The remote PIN switch is derived from whether remotePin contains a
                            // "2". For example "2100" gives true and "0000" gives false.
                            script = new ScriptRequest() { SetRemoteParameter = new RemoteParameter { remotePin = ((KartenterminalAttributes)attributes).remotePin.Contains("2"), remotePairing = ((KartenterminalAttributes)attributes).remotePairing } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetRemoteParameter" && attributes.GetType() == typeof(OrgaCTAPIDevicePropertyList))
                        {
                            // The Orga switches come from the rmi_ flags, and a missing flag
                            // counts as false.
                            script = new ScriptRequest() { SetRemoteParameter = new RemoteParameter { remotePin = ((OrgaCTAPIDevicePropertyList)attributes).rmi_smcb_pinEnabled.GetValueOrDefault(), remotePairing = ((OrgaCTAPIDevicePropertyList)attributes).rmi_pairingEHealthTerminal_enabled.GetValueOrDefault() } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetServiceAnnouncement" && attributes.GetType() == typeof(KartenterminalAttributes))
                        {
                            // The Cherry booleans are turned into the "on"/"off" strings that
                            // CTAPIServiceAnnouncement uses.
                            script = new ScriptRequest() { SetServiceAnnouncement = new CTAPIServiceAnnouncement { active = ((KartenterminalAttributes)attributes).serviceAnnouncementActive ? "on" : "off", interval = ((KartenterminalAttributes)attributes).serviceAnnouncementIntervall, unicast = ((KartenterminalAttributes)attributes).serviceAnnouncementUnicast ? "on" : "off", unicastIp = ((KartenterminalAttributes)attributes).serviceAnnouncementIpAddress, unicastPort = ((KartenterminalAttributes)attributes).serviceAnnouncementPort } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SetServiceAnnouncement" && attributes.GetType() == typeof(OrgaCTAPIDevicePropertyList))
                        {
                            script = new ScriptRequest() { SetServiceAnnouncement = new CTAPIServiceAnnouncement { active = ((OrgaCTAPIDevicePropertyList)attributes).sicct_announcementIntervalSec.GetValueOrDefault() > 0 ? "on" : "off", interval = ((OrgaCTAPIDevicePropertyList)attributes).sicct_announcementIntervalSec.Value / 60, unicast = ((OrgaCTAPIDevicePropertyList)attributes).sicct_ipAddrUnicast == "0.0.0.0" ? "off" : "on", unicastIp = ((OrgaCTAPIDevicePropertyList)attributes).sicct_ipAddrUnicast, unicastPort = ((OrgaCTAPIDevicePropertyList)attributes).sicct_udpPort.Value } };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SwitchWireguard" && attributes.GetType() == typeof(KartenterminalAttributes))
                        {
                            if (((KartenterminalAttributes)attributes).multiWireguardConfigs != null)
                            {
                                // When the Cherry device lists several WireGuard configurations,
                                // the switch is on if any of them has a status other than "off".
                                // Otherwise the single wireguardInfos entry decides, and it is on
                                // only when its status is "up".
                                script = new ScriptRequest() { SwitchWireguard = ((KartenterminalAttributes)attributes).multiWireguardConfigs.Where(w => w.status != "off").Any() };
                            }
                            else if (((KartenterminalAttributes)attributes).wireguardInfos != null)
                            {
                                script = new ScriptRequest() { SwitchWireguard = ((KartenterminalAttributes)attributes).wireguardInfos.status == "up" };
                            }
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                        else if (property == "SwitchWireguard" && attributes.GetType() == typeof(OrgaCTAPIDevicePropertyList))
                        {
                            // On Orga devices the switch is on only when the VPN client is named
                            // "wireguard" and is enabled. A missing enabled flag counts as false.
                            script = new ScriptRequest() { SwitchWireguard = ((OrgaCTAPIDevicePropertyList)attributes).net_vpn_client_name == "wireguard" ? ((OrgaCTAPIDevicePropertyList)attributes).net_vpn_client_enabled.GetValueOrDefault() : false };
                            bricks.Add(new Brick { brickId = property, brickDescription = AttributeGetter.DisplayName<ScriptRequest>(property), brickContent = script });
                        }
                    }
                }
            }
            // Sorted by description, like the palette, so the two lists line up in the view.
            return bricks.OrderBy(b => b.brickDescription).ToList();
        }

        /// <summary>
        /// Renders the script editor in one of three modes. With a terminal name it shows bricks
        /// read from that terminal under a new unique script name. Otherwise, if the user has saved
        /// scripts, it loads the one chosen by parameter or cookie, or the alphabetically first.
        /// With no saved scripts it starts an empty script with a dated default name. Users lacking
        /// either permission are redirected to the login page.
        /// </summary>
        public async Task<IActionResult> Index(string? Skriptname, string? Kartenterminalname)
        {
            List<string> berechtigungen = await getBerechtigungen(this.User?.Identity?.Name!);
            if (!berechtigungen.Contains("Konfiguration.Read") || !berechtigungen.Contains("Konfiguration.Create"))
            {
                return RedirectToAction("Login", "Benutzer");
            }
            // The "mids" claim must exist and hold a JSON array of integers, for example "[1,3]".
            // Only terminals whose MandantId is in that array are used to build the group list.
            string mids_string = this.User.FindFirst("mids")!.Value;
            var mids = JsonSerializer.Deserialize<List<int>>(mids_string);
            List<int> ktIdList = await _context.Kartenterminal.Where(k => mids.Contains(k.MandantId)).Select(kt => kt.KartenterminalId).ToListAsync();
            // Names of the groups that contain at least one of those terminals, each name once.
            // They fill the group selection in every mode.
            List<string> gruppenNamenList = await _context.KartenterminalGruppe.Include(g => g.Gruppe).Where(g => ktIdList.Contains(g.KartenterminalId)).Select(g => g.Gruppe.Gruppenname).Distinct().ToListAsync();
            // The palette starts complete. Later steps remove the bricks that are already in the
            // script.
            KonfigurationView konfigurationView = new KonfigurationView { StandardBricks = getStandardScript(), Bricks = new List<Brick>() };
            // Only the current user's scripts, ordered by name. The fallback further down relies
            // on this order when it picks the first one.
            List<Konfiguration> konfigurationen = await _context.Konfiguration.Include(k => k.Gruppe).Where(kon => kon.Benutzer == this.User.Identity!.Name).OrderBy(k => k.Scriptname).ToListAsync();
            List<string> ScriptList = new List<string>();
            if (Kartenterminalname != null)
            {
                konfigurationView.Bricks = await getScriptFromKT(Kartenterminalname);
                if (konfigurationView.Bricks.Any())
                {
                    // Generated names have the form "Skript-<terminal>-<dd.MM.yyyy>-<n>". For
                    // example, if "-1" and "-2" already exist among the user's scripts for today,
                    // the loop stops at "-3".
                    int count = 1;
                    Skriptname = $"Skript-{Kartenterminalname}-{DateTime.Now.ToString("dd.MM.yyyy")}-{count}";
                    if (konfigurationen.Count > 0)
                    {
                        while (konfigurationen.Where(k => k.Scriptname == Skriptname).Any())
                        {
                            count++;
                            Skriptname = $"Skript-{Kartenterminalname}-{DateTime.Now.ToString("dd.MM.yyyy")}-{count}";
                        }
                    }
                    // Removes every palette brick whose brickId already appears in the script, so
                    // each operation shows in only one of the two lists.
                    konfigurationView.StandardBricks.RemoveAll(p => konfigurationView.Bricks.Select(a => a.brickId).ToList().Contains(p.brickId));
                    // Tells the view that the script came from a terminal and passes the generated
                    // name along.
                    ViewBag.SkriptKT = true;
                    ViewBag.Skriptname = Skriptname;
                }
                // Group list with nothing preselected, because a script read from a terminal has
                // no group yet.
                ViewData["Gruppenname"] = new SelectList(gruppenNamenList.OrderBy(g => g).ToList());
            }
            else
            if (konfigurationen.Count > 0)
            {
                // All saved script names of the user fill the script dropdown.
                ScriptList.AddRange(konfigurationen.Select(k => k.Scriptname).ToList());
                if (!konfigurationView.Bricks.Any())
                {
                    Konfiguration? konfig = null;
                    if (Skriptname == null)
                    {
                        // Without a requested name, the name remembered in the
                        // TMSKonfigurationSkriptname cookie is used.
                        Skriptname = Cookies.Get(Request, "TMSKonfigurationSkriptname");
                    }
                    if (Skriptname != null)
                    {
                        konfig = konfigurationen.Where(k => k.Scriptname == Skriptname).FirstOrDefault();
                    }
                    if (konfig == null)
                    {
                        // If the requested or remembered name matches no saved script, the
                        // alphabetically first script is shown instead.
                        konfig = konfigurationen.First();
                    }
                    Cookies.Set(Response, "TMSKonfigurationSkriptname", Skriptname!);
                    // The stored column holds the JSON array of Brick objects written by
                    // SubmitScript. Deserializing it can yield null, and the check below allows
                    // for that.
                    konfigurationView.Bricks = JsonSerializer.Deserialize<List<Brick>>(konfig.ScriptRequest);
                    konfigurationView.Scriptname = konfig.Scriptname;
                    konfigurationView.LastExecution = konfig.LastExecution;
                    konfigurationView.NextExecution = konfig.NextExecution;
                    if (konfigurationView.Bricks != null && konfigurationView.Bricks.Count > 0)
                    {
                        // Same palette pruning as in the terminal mode, keyed on brickId.
                        konfigurationView.StandardBricks.RemoveAll(p => konfigurationView.Bricks.Select(a => a.brickId).ToList().Contains(p.brickId));
                    }
                    if (konfig.Gruppe != null)
                    {
                        konfigurationView.Gruppenname = konfig.Gruppe.Gruppenname;
                    }
                }
                // Preselects the group that is assigned to the loaded script, if any.
                ViewData["Gruppenname"] = new SelectList(gruppenNamenList.OrderBy(g => g).ToList(), konfigurationView.Gruppenname);
                ViewData["Skriptname"] = new SelectList(ScriptList, Skriptname);
            }
            else if (ScriptList.Any())
            {
                ViewData["Gruppenname"] = new SelectList(gruppenNamenList.OrderBy(g => g).ToList(), konfigurationView.Gruppenname);
                ViewData["Skriptname"] = new SelectList(ScriptList, Skriptname);
            }
            else
            {
                // With no saved scripts, the group list has no preselection and the script name
                // defaults to "Skript-<dd.MM.yyyy>" unless one was passed in.
                ViewData["Gruppenname"] = new SelectList(gruppenNamenList.OrderBy(g => g).ToList());
                Skriptname ??= "Skript-" + DateTime.Now.ToString("dd.MM.yyyy");
                // In this mode ViewData["Skriptname"] holds a plain string, while the other modes
                // set a SelectList.
                ViewData["Skriptname"] = Skriptname;
            }
            // Firmware versions come from all terminals, not just those matching the user's mids.
            List<string> versionList = await _context.Kartenterminal.Select(k => k.Version).Distinct().ToListAsync();
            List<string> verlist = new List<string>();
            // "Alle Versionen" is the same text as the InitiateUpdate preset condition. Like the
            // versions, it is placed by the alphabetical sort below.
            verlist.Add("Alle Versionen");
            foreach (string version in versionList)
            {
                if (version != null)
                {
                    // Only the text before the first ":" is kept, so "1.2.3:xyz" becomes "1.2.3".
                    // A version with no colon is kept whole.
                    string[] splitted = version.Split(":");
                    if (splitted.Length > 0) verlist.Add(splitted[0]);
                }
            }
            ViewData["Versionen"] = verlist.OrderBy(g => g).ToList();
            // Flags the view reads to pick the configuration page layout. The permission list is
            // passed on as well.
            ViewBag.Konfiguration = true;
            ViewBag.Skript = true;
            ViewBag.BroadView = true;
            ViewBag.Berechtigung = berechtigungen;
            return View(konfigurationView);
        }

        /// <summary>
        /// Removes every "\n" and collapses runs of spaces into one. The loop is needed because a
        /// single Replace of two spaces only halves a run: three spaces become two on the first
        /// pass and one on the second. For example "Gerät\n   neu" ends as "Gerät neu".
        /// </summary>
        private string cleanBrickDescription(string description)
        {
            while (description.Contains("\n"))
            {
                description = description.Replace("\n", "");
            }
            while (description.Contains("  "))
            {
                description = description.Replace("  ", " ");
            }
            return description;
        }

        /// <summary>
        /// Returns the SICCT names of terminals in the given group that also belong to some group
        /// used by another user's active script. Returns an empty list when the group has no
        /// terminals or no such script exists.
        /// </summary>
        private async Task<List<string>> getKtsAlreadyScripted(string gruppe)
        {
            List<string> kts = new List<string>();
            List<int> ktIdsInGroup = await _context.KartenterminalGruppe.Include(g => g.Gruppe).Where(g => g.Gruppe.Gruppenname == gruppe).Select(g => g.KartenterminalId).ToListAsync();
            if (ktIdsInGroup.Count > 0)
            {
                // Collects every group any of these terminals belongs to, including the given
                // group itself, so that overlap through other groups is also found.
                List<int?> AllGroups = await _context.KartenterminalGruppe.Include(g => g.Gruppe).Where(g => ktIdsInGroup.Contains(g.KartenterminalId)).Select(g => (int?)g.GruppeId).Distinct().ToListAsync();
                // Only other users' scripts count. A script is active if its last run is earlier
                // than its next run, if it has a next run but no last run, or if InExecution is
                // set.
                List<int?> groupsInActiveConfig = await _context.Konfiguration.Where(k => k.Benutzer != this.User.Identity!.Name).Where(k => AllGroups.Contains(k.GruppeId)).Where(k => (k.LastExecution != null && k.NextExecution != null && DateTime.Compare(k.LastExecution.Value, k.NextExecution.Value) < 0) || (k.LastExecution == null && k.NextExecution != null) || k.InExecution == true).Select(g => g.GruppeId).Distinct().ToListAsync();
                if (groupsInActiveConfig.Any())
                {
                    // Keeps the group's terminals that are members of an active group. For
                    // example, terminal A in groups G and H is reported when H belongs to another
                    // user's pending script, even when G is the group being saved.
                    kts = await _context.KartenterminalGruppe.Include(g => g.Kartenterminal).Where(g => ktIdsInGroup.Contains(g.KartenterminalId)).Where(g => groupsInActiveConfig.Contains(g.GruppeId)).Select(kt => kt.Kartenterminal.SICCTName).Distinct().ToListAsync();
                }
            }
            return kts;
        }

        /// <summary>
        /// Saves the posted script for the current user, updating the row with the same script name
        /// or adding a new one. It checks, in order: at least one brick, a non-empty name, that the
        /// script is not running, and that no terminal conflicts with other users' active scripts.
        /// A missing group only adds a warning and the save still happens. The Bind list limits
        /// which fields model binding fills.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SubmitScript([Bind("Gruppenname,Scriptname,Bricks,NextExecution")] KonfigurationTransport konfiguration, bool alreayWarned)
        {
            List<string> berechtigungen = await getBerechtigungen(this.User?.Identity?.Name!);
            if (!berechtigungen.Contains("Konfiguration.Read") || !berechtigungen.Contains("Konfiguration.Create"))
            {
                return Json(new { errormessage = "Sie haben keine Berechtigung für diese Aktion.", success = false });
            }
            bool success = false;
            string? errormessage = null;
            string? warningmessage = null;
            if (konfiguration.Bricks != null && konfiguration.Bricks.Count > 0)
            {
                if (konfiguration.Scriptname != null && konfiguration.Scriptname.Length > 0)
                {
                    // Only a warning. Saving continues with GruppeId left null.
                    if (konfiguration.Gruppenname == null)
                    {
                        warningmessage = "Sie haben der Konfiguration keine Gruppe zugeordnet. Dieses Skript wird nicht ausgeführt, solange keine Gruppe zugeordnet ist.";
                    }
                    try
                    {
                        // The current user's name plus the script name identify an existing
                        // script, so saving under an existing name overwrites it.
                        Konfiguration? konfig = await _context.Konfiguration.Where(k => k.Benutzer == this.User.Identity!.Name).Where(k => k.Scriptname == konfiguration.Scriptname).FirstOrDefaultAsync();
                        if (konfig != null && konfig.InExecution)
                        {
                            errormessage = "Die Konfiguration wird gerade ausgeführt und kann daher nicht geändert werden.";
                        }
                        else
                        {
                            List<string> ktsAlreayScripted = new List<string>();
                            // The conflict check runs only when a group is given and the user has
                            // not already seen and accepted the conflict warning.
                            if (konfiguration.Gruppenname != null && !alreayWarned)
                            {
                                ktsAlreayScripted = await getKtsAlreadyScripted(konfiguration.Gruppenname);
                            }
                            if (!ktsAlreayScripted.Any())
                            {
                                List<Brick> bricksStore = new List<Brick>();
                                int count = 1;
                                // Bricks are renumbered 1..n in the posted order and their
                                // descriptions cleaned. Each brickContent arrives as a JSON string
                                // and is parsed into a ScriptRequest, and a malformed string ends
                                // in the catch below.
                                foreach (BrickTransport brick in konfiguration.Bricks)
                                {
                                    Brick b = new Brick { brickOrder = count++, brickId = brick.brickId, brickDescription = cleanBrickDescription(brick.brickDescription), brickContent = JsonSerializer.Deserialize<ScriptRequest>(brick.brickContent) };
                                    bricksStore.Add(b);
                                }
                                if (konfig == null)
                                {
                                    // Casting to int? makes FirstOrDefaultAsync return null
                                    // instead of 0 when no group has that name, so the script is
                                    // stored without a group.
                                    konfig = new Konfiguration { GruppeId = await _context.Gruppe.Where(g => g.Gruppenname == konfiguration.Gruppenname).Select(g => (int?)g.GruppeId).FirstOrDefaultAsync(), Benutzer = this.User.Identity!.Name, Scriptname = konfiguration.Scriptname, ScriptRequest = JsonSerializer.Serialize(bricksStore, _jsonOptions), NextExecution = konfiguration.NextExecution };
                                    _context.Konfiguration.Add(konfig);
                                }
                                else
                                {
                                    // Overwrites group, owner, name, content and next execution.
                                    // LastExecution and InExecution keep their stored values.
                                    konfig.GruppeId = await _context.Gruppe.Where(g => g.Gruppenname == konfiguration.Gruppenname).Select(g => (int?)g.GruppeId).FirstOrDefaultAsync();
                                    konfig.Benutzer = this.User.Identity!.Name;
                                    konfig.Scriptname = konfiguration.Scriptname;
                                    konfig.ScriptRequest = JsonSerializer.Serialize(bricksStore, _jsonOptions);
                                    konfig.NextExecution = konfiguration.NextExecution;
                                    _context!.Konfiguration.Update(konfig);
                                }
                                await _context.SaveChangesAsync();
                                success = true;
                            }
                            else
                            {
                                // Nothing is saved in this case. The HTML list and the closing
                                // question are shown to the user, and posting again with
                                // alreayWarned set skips the conflict check.
                                warningmessage = "Die folgenden Kartenterminals sind schon in anderen aktiven Skripts anderer Benutzer konfiguriert:<br/>";
                                warningmessage += "<ul class=\"warning\">";
                                foreach (string kt in ktsAlreayScripted)
                                {
                                    warningmessage += "<li>" + kt + "</li>";
                                }
                                warningmessage += "</ul><br/>";
                                warningmessage += "Wollen Sie trotzdem das Skript für die Gruppe " + konfiguration.Gruppenname + " übernehmen?";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is returned as errormessage, and success stays false.
                        errormessage = ex.Message;
                    }
                }
                else
                {
                    errormessage = "Geben Sie einen Skriptnamen ein.";
                }
            }
            else
            {
                errormessage = "Wählen Sie mindestens ein Skript-Baustein durch Hinüberziehen in das \"Mein Skript\"-Feld aus.";
            }
            return Json(new { errormessage = errormessage, warningmessage = warningmessage, success = success });
        }

        /// <summary>
        /// Produces a status text for one of the user's scripts. Checked in order: running, which
        /// returns HTML with a reset button; scheduled, which needs a group and a next run later
        /// than the last run, or a next run with no last run; already run, which means no next run
        /// but a last run; and otherwise no run planned.
        /// </summary>
        public async Task<JsonResult> getStatus(string scriptname)
        {
            string? status = null;
            try
            {
                Konfiguration? konfig = await _context.Konfiguration.Include(g => g.Gruppe).Where(k => k.Benutzer == this.User.Identity!.Name).Where(k => k.Scriptname == scriptname).FirstOrDefaultAsync();
                if (konfig != null)
                {
                    if (konfig.InExecution)
                    {
                        // The button's resetStatusButton class is how the page can trigger
                        // resetStatus for this script.
                        status = "<div class=\"row\">";
                        status += "<div class=\"col-5\">Skript \"" + konfig.Scriptname + "\" ist in Ausführung.</div>";
                        status += "<div class=\"col-7\"><button class=\"resetStatusButton btn btn-sm btn-outline-danger shadow w-100\">Ausführungsstatus zurücksetzen</button></div>";
                        status += "</div>";
                    }
                    else
                    if (konfig.GruppeId != null && konfig.GruppeId > 0 && (konfig.NextExecution != null && konfig.LastExecution != null && DateTime.Compare(konfig.NextExecution.Value, konfig.LastExecution.Value) > 0 || konfig.NextExecution != null && konfig.LastExecution == null))
                    {
                        // Shows the next run in "dd.MM.yyyy, HH:mm" form.
                        status = $"Skript \"{konfig.Scriptname}\" wird ab {konfig.NextExecution!.Value.ToString("dd.MM.yyyy, HH:mm")} Uhr ausgeführt.";
                    }
                    else
                    if (konfig.NextExecution == null && konfig.LastExecution != null)
                    {
                        status = $"Skript \"{konfig.Scriptname}\" wurde am {konfig.LastExecution!.Value.ToString("dd.MM.yyyy, HH:mm")} Uhr ausgeführt.";
                    }
                    else
                    {
                        status = "Für das Skript \"" + konfig.Scriptname + "\" ist keine Ausführung vorgesehen.";
                    }
                }
                else
                {
                    status = "Es ist keine entsprechende Konfiguration abgespeichert.";
                }
            }
            catch (Exception ex)
            {
                // A database error is shown as the status text itself.
                status = ex.Message;
            }
            return Json(new { status = status });
        }

        /// <summary>
        /// Clears the InExecution flag of one of the current user's scripts so that it can be
        /// edited or deleted again. The row is updated and saved even when the flag was already
        /// false.
        /// </summary>
        public async Task<JsonResult> resetStatus(string scriptname)
        {
            string? status = null;
            try
            {
                Konfiguration? konfig = await _context.Konfiguration.Include(g => g.Gruppe).Where(k => k.Benutzer == this.User.Identity!.Name).Where(k => k.Scriptname == scriptname).FirstOrDefaultAsync();
                if (konfig != null)
                {
                    if (konfig.InExecution) konfig.InExecution = false;
                    _context!.Konfiguration.Update(konfig);
                    await _context.SaveChangesAsync();
                    status = "Status des Skripts \"" + konfig.Scriptname + "\" wurde zurückgesetzt.";
                }
                else
                {
                    status = "Es ist keine entsprechende Konfiguration abgespeichert.";
                }
            }
            catch (Exception ex)
            {
                status = ex.Message;
            }
            return Json(new { status = status });
        }

        /// <summary>
        /// Reads back an exported script file. The content type must contain "json", and the bytes
        /// are decoded as UTF-16 little-endian (Encoding.Unicode), matching Export. A file in
        /// another encoding fails to parse and ends as an errormessage. On success the bricks are
        /// rendered through the ShowScript view component, otherwise JSON with errormessage is
        /// returned.
        /// </summary>
        public async Task<IActionResult> ShowImportedBricks(IFormFile file)
        {
            string? errormessage = null;
            List<Brick> bricks = new List<Brick>();
            if (file.ContentType.Contains("json"))
            {
                try
                {
                    // The stream is sized to the upload length, which is cast to int.
                    using (MemoryStream mStream = new MemoryStream((int)file.Length))
                    {
                        await file.CopyToAsync(mStream);
                        mStream.Position = 0;

                        string str = Encoding.Unicode.GetString(mStream.ToArray());
                        bricks = JsonSerializer.Deserialize<List<Brick>>(str);
                    }
                    return ViewComponent("ShowScript", bricks);
                }
                catch (Exception ex)
                {
                    errormessage = ex.Message;
                }
            }
            else
            {
                errormessage = "Die Skript-Datei \"" + file.FileName + "\" hat nicht das richtige Format.";
            }
            return new JsonResult(new { errormessage = errormessage });
        }

        /// <summary>
        /// Deletes one of the current user's scripts, but not while it is running, and not while
        /// any Ereignisaktion has a Parameterwert equal to the script name. The result is JSON with
        /// errormessage, which is null on success.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> DeleteMyScript(string scriptname)
        {
            List<string> berechtigungen = await getBerechtigungen(this.User?.Identity?.Name!);
            if (!berechtigungen.Contains("Konfiguration.Read") || !berechtigungen.Contains("Konfiguration.Create"))
            {
                return new JsonResult(new { errormessage = "Sie haben keine Berechtigung für diese Aktion." });
            }
            string? errormessage = null;
            try
            {
                Konfiguration? konfig = await _context.Konfiguration.Include(g => g.Gruppe).Where(k => k.Benutzer == this.User.Identity!.Name).Where(k => k.Scriptname == scriptname).FirstOrDefaultAsync();
                if (konfig != null)
                {
                    if (konfig.InExecution)
                    {
                        errormessage = "Skript \"" + konfig.Scriptname + "\" ist in Ausführung. Die Löschung erst nach Ausführungsende möglich.";
                    }
                    else
                    {
                        // Matches on the script name only, so an event action referring to that
                        // name blocks deletion regardless of which user owns the action.
                        bool usedInMonitoring = await _context.Ereignisaktion.AnyAsync(ea => ea.Parameterwert == konfig.Scriptname);
                        if (usedInMonitoring)
                        {
                            errormessage = "Skript \"" + konfig.Scriptname + "\" wird in einer Monitoring-Ereignisaktion verwendet und kann nicht gelöscht werden. Bitte entfernen Sie zuerst die zugehörige Ereignisaktion.";
                        }
                        else
                        {
                            _context.Konfiguration.Remove(konfig);
                            await _context.SaveChangesAsync();
                        }
                    }
                }
                else
                {
                    errormessage = "Es ist keine entsprechende Konfiguration abgespeichert.";
                }
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return new JsonResult(new { errormessage = errormessage });
        }

        /// <summary>
        /// Renumbers the model-bound bricks and renders them through ShowScript without saving
        /// anything. Unlike SubmitScript and Export, descriptions are left as they are. A malformed
        /// brickContent ends as JSON with errormessage.
        /// </summary>
        [HttpPost]
        public IActionResult ImportSubmit(List<BrickTransport> Bricks)
        {
            string? errormessage = null;
            try
            {
                List<Brick> bricks = new List<Brick>();
                int count = 1;
                foreach (BrickTransport brick in Bricks)
                {
                    Brick b = new Brick { brickOrder = count++, brickId = brick.brickId, brickDescription = brick.brickDescription, brickContent = JsonSerializer.Deserialize<ScriptRequest>(brick.brickContent) };
                    bricks.Add(b);
                }
                return ViewComponent("ShowScript", bricks);
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return new JsonResult(new { errormessage = errormessage });
        }

        /// <summary>
        /// Does the same as ImportSubmit, but the bricks arrive as one JSON string of
        /// BrickTransport items. A JSON null makes the loop fail, and the catch returns
        /// errormessage.
        /// </summary>
        [HttpPost]
        public IActionResult GetBricks(string bricks)
        {
            string? errormessage = null;
            try
            {
                List<BrickTransport> brickList = JsonSerializer.Deserialize<List<BrickTransport>>(bricks);
                List<Brick> bricksList = new List<Brick>();
                int count = 1;
                foreach (BrickTransport brick in brickList)
                {
                    Brick b = new Brick { brickOrder = count++, brickId = brick.brickId, brickDescription = brick.brickDescription, brickContent = JsonSerializer.Deserialize<ScriptRequest>(brick.brickContent) };
                    bricksList.Add(b);
                }
                return ViewComponent("ShowScript", bricksList);
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            return new JsonResult(new { errormessage = errormessage });
        }

        /// <summary>
        /// Returns the choices for the additional-info field. "Keine" always comes first, followed
        /// by the ";"-separated entries of the StandardInfoSubjectList parameter. For example
        /// "Standort;Arbeitsplatz;Kontakt" gives four choices. Any error leaves only "Keine".
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetZusatzInfoFields()
        {
            List<string> fields = new List<string> { "Keine" };
            try
            {
                string parameterList = await Parameters.GetParameter(_context, "StandardInfoSubjectList", "Standort;Arbeitsplatz;Kontakt", "Standort;Arbeitsplatz;Kontakt");
                string[] listItem = parameterList.Split(";");
                if (listItem.Length > 0)
                {
                    foreach (string field in listItem) fields.Add(field);
                }
            }
            catch (Exception)
            { }
            return Json(new { fields = fields });
        }

        /// <summary>
        /// Stores an uploaded file in the content root when its content type contains
        /// "octet-stream" and it is not empty, and returns the stored name. filename stays null for
        /// missing permissions, a wrong type, an empty file or any error.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SetUpdateFile(IFormFile file)
        {
            String? filename = null;
            List<string> berechtigungen = await getBerechtigungen(this.User?.Identity?.Name!);
            if (!berechtigungen.Contains("Konfiguration.Read") || !berechtigungen.Contains("Konfiguration.Create"))
            {
                return Json(new { filename = filename });
            }
            try
            {
                if (file.ContentType.Contains("octet-stream") && file.Length > 0)
                {
                    string contentRootPath = _env.ContentRootPath;
                    // The user name is inserted before the extension, for example "fw.bin" becomes
                    // "fw_<user>.bin", so each user's copy has its own name. FileMode.Create
                    // overwrites an earlier upload of the same name.
                    filename = Path.GetFileNameWithoutExtension(file.FileName) + "_" + this.User.Identity!.Name + Path.GetExtension(file.FileName);
                    string path = Path.Combine(contentRootPath, filename);
                    using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        file.CopyTo(fileStream);
                    }
                }
            }
            catch (Exception)
            { }
            return Json(new { filename = filename });
        }

        /// <summary>
        /// Turns the posted bricks into a downloadable JSON file in the same form that SubmitScript
        /// stores: renumbered, descriptions cleaned, written with _jsonOptions. An empty or null
        /// list, or any parsing error, returns 204 No Content.
        /// </summary>
        public IActionResult Export(string scriptname, string bricksJson)
        {
            try
            {
                List<BrickTransport> bricks = JsonSerializer.Deserialize<List<BrickTransport>>(bricksJson);
                if (bricks != null && bricks.Count > 0)
                {
                    List<Brick> newBricks = new List<Brick>();
                    int count = 1;
                    foreach (BrickTransport brick in bricks)
                    {
                        Brick b = new Brick { brickOrder = count++, brickId = brick.brickId, brickDescription = cleanBrickDescription(brick.brickDescription), brickContent = JsonSerializer.Deserialize<ScriptRequest>(brick.brickContent) };
                        newBricks.Add(b);
                    }
                    string json = JsonSerializer.Serialize(newBricks, _jsonOptions);
                    if (scriptname == null) scriptname = "NoName";
                    // The download name is "KonfigurationsSkript-<name>-<ddMMyyyy>.json".
                    String download_name = $"KonfigurationsSkript-{scriptname}-{DateTime.Now.ToString("ddMMyyyy")}.json";
                    // UTF-16 little-endian bytes, which is the encoding ShowImportedBricks expects
                    // when the file is imported again. GetBytes adds no byte-order mark.
                    byte[] bytes = Encoding.Unicode.GetBytes(json);
                    String contentType = "application/json";
                    // The final true enables range processing for the file result.
                    return File(bytes, contentType, download_name, true);
                }
            }
            catch (Exception)
            { }
            return NoContent();
        }
    }
}
