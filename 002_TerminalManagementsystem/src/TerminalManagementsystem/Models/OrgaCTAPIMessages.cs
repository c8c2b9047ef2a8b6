/*
 * JSON envelopes for Orga-dialect terminals and the typed payloads parsed out of them. Requests,
 * subscriptions and cancellations each carry a token and a service. Responses and failures echo a
 * token, and notifications and cancellations share subscriptionId. Members typed object come back
 * from System.Text.Json as JsonElement, which callers deserialize a second time into types such as
 * OrgaCTAPIResultBasicAuth, OrgaCTAPIDevicePropertyList or OrgaCTAPIException.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace TerminalManagementsystem.Models
{
	// Messages of the card terminal in the Orga (Worldline) dialect: request/response/notification envelopes.
	// Member names are the JSON keys; result, exception and event stay raw JSON and are parsed by the callers.

	public class OrgaCTAPIRequestModel
	{
		public OrgaCTAPIRequest? request { get; set; }
	}

	public class OrgaCTAPIRequest
	{
		public string? token { get; set; }
		public string? service { get; set; }
		/// <summary>
		/// System.Text.Json serializes an object-typed member by its runtime type, so the members
		/// of whatever value is assigned appear in the JSON.
		/// </summary>
		public object? method { get; set; }
	}

	public class OrgaCTAPISubscriptionModel
	{
		public OrgaCTAPISubscription? subscription { get; set; }
	}

	public class OrgaCTAPISubscription
	{
		public string? token { get; set; }
		public string? service { get; set; }
		/// <summary>
		/// topic works like method: the runtime type of the assigned value decides the JSON
		/// written.
		/// </summary>
		public object? topic { get; set; }
	}

	public class OrgaCTAPISubscriptionCancellationModel
	{
		public OrgaCTAPISubscriptionCancellation? cancellation { get; set; }
	}

	public class OrgaCTAPISubscriptionCancellation
	{
		public string? token { get; set; }
		public string? service { get; set; }
		/// <summary>
		/// Same member as in OrgaCTAPINotification, so a cancellation names a subscription by the
		/// id its notifications carry.
		/// </summary>
		public string? subscriptionId { get; set; }
	}

	public class OrgaCTAPIResponseModel
	{
		public OrgaCTAPIResponse? response { get; set; }
		/// <summary>
		/// Both members are nullable and independent; nothing here enforces that only one is set,
		/// so readers check each.
		/// </summary>
		public OrgaCTAPIFailure? failure { get; set; }
	}

	public class OrgaCTAPIResponse
	{
		public string? token { get; set; }
		/// <summary>
		/// Read as a JsonElement; OrgaCTAPIResultBasicAuth is one shape it is parsed into, yielding
		/// session.id.
		/// </summary>
		public object? result { get; set; }
	}

	public class OrgaCTAPIFailure
	{
		public string? token { get; set; }
		/// <summary>
		/// A JsonElement in the shape of OrgaCTAPIException below.
		/// </summary>
		public object? exception { get; set; }
	}

	public class OrgaCTAPIResultBasicAuth
	{
		public OrgaCTAPISession? session { get; set; }
	}

	public class OrgaCTAPISession
	{
		public string? id { get; set; }
	}

	public class OrgaCTAPINotificationModel
	{
		public OrgaCTAPINotification? notification { get; set; }
	}

	public class OrgaCTAPINotification
	{
		public string? service { get; set; }
		public string? subscriptionId { get; set; }
		/// <summary>
		/// event is a C# keyword, so the member is named Event and the attribute keeps the wire key
		/// lowercase; without it the expected key would follow the member name.
		/// </summary>
		[JsonPropertyName("event")]
		public object? Event { get; set; }
	}

	public class OrgaCTAPIDeviceProperties
	{
		/// <summary>
		/// The terminal's property list sits one level down, under properties.
		/// </summary>
		public OrgaCTAPIDevicePropertyList? properties { get; set; }
	}

	/// <summary>
	/// One member per property id of the terminal; errormessage, smcbPin, devicename, pairingblocks and cardInfos are filled by the TMS.
	/// </summary>
	public class OrgaCTAPIDevicePropertyList
	{
		/// <summary>
		/// Each member name is a property id and must stay spelled exactly as the terminal sends
		/// it. Display names supply labels, and members without one carry none here.
		/// </summary>
		[Display(Name = "Seriennummer")]
		public string? vendor_serialNumber { get; set; }
		[Display(Name = "Firmware-Version")]
		public string? sys_firmwareVersion { get; set; }
		public string? sys_firmwareBuildDate { get; set; }
		[Display(Name = "Terminalname")]
		public string? sys_terminalName { get; set; }
		public string? sys_locale { get; set; }
		public string? update_allowedVersionSet { get; set; }
		[Display(Name = "Hardware-Version")]
		public string? vendor_hardwareVersion { get; set; }
		public string? vendor_deviceManufacturerId { get; set; }
		public string? vendor_deviceModelName { get; set; }
		[Display(Name = "Produktname")]
		public string? vendor_productName { get; set; }
		public string? vendor_ciVersion { get; set; }
		public string? vendor_url_productInfo { get; set; }
		public string? vendor_productVersion { get; set; }
		public string? sicct_tls_caList { get; set; }
		[Display(Name = "Hostname")]
		public string? net_hostname { get; set; }
		[Display(Name = "IP-Adresse")]
		public string? net_lan_ipAddr { get; set; }
		[Display(Name = "Subnetzmaske")]
		public string? net_lan_subnetMask { get; set; }
		[Display(Name = "Gateway")]
		public string? net_lan_gatewayIpAddr { get; set; }
		[Display(Name = "DNS")]
		public string? net_dns { get; set; }
		[Display(Name = "MAC-Adresse")]
		public string? net_lan_macAddr { get; set; }
		[Display(Name = "Ruhebildschirm")]
		public string? gui_idleMessage { get; set; }
		[Display(Name = "gSMC-KT ICCSN")]
		public string? card_smkt_iccsn { get; set; }
		public string? card_smkt_version { get; set; }
		public string? card_smkt_autType { get; set; }
		public string? card_smkt_autCed { get; set; }
		public string? card_smkt_autCxd { get; set; }
		public string? card_smkt_aut2Type { get; set; }
		public string? card_smkt_aut2Ced { get; set; }
		public string? card_smkt_aut2Cxd { get; set; }
		public string? card_smkt_rpsType { get; set; }
		public string? card_smkt_rpsCed { get; set; }
		public string? card_smkt_rpsCxd { get; set; }
		/// <summary>
		/// tls_connction_status is bound by this exact spelling, so renaming it loses the value.
		/// </summary>
		[Display(Name = "TLS-Verbindung")]
		public string? tls_connction_status { get; set; }
		[Display(Name = "SICCT-Sitzung")]
		public string? sicct_session_status { get; set; }
		[Display(Name = "VPN-Status")]
		public string? net_vpn_shortInfo { get; set; }
		public string? net_vpn_client_name { get; set; }
		public string? net_vpn_client_configuration { get; set; }
		[Display(Name = "Konnektor-Adresse (Unicast)")]
		public string? sicct_ipAddrUnicast { get; set; }
		[Display(Name = "NTP-Server")]
		public string? sys_ntp_serverIpAddr { get; set; }
		[Display(Name = "Zeitzone")]
		public string? sys_locale_timeZone { get; set; }
		public string? tls_client_ipAddr { get; set; }
		public string? sicct_ipAddr { get; set; }
		/// <summary>
		/// Numeric ids and settings are int? and counters and uptimes long?, so a property the
		/// terminal omits reads as null, not 0.
		/// </summary>
		public int? update_allowedVersionSetId { get; set; }
		public int? card_smkt_slotNum { get; set; }
		public int? card_slot1_status { get; set; }
		public int? card_slot2_status { get; set; }
		public int? card_slot3_status { get; set; }
		public int? card_slot4_status { get; set; }
		public int? sicct_keepAliveIntervalSec { get; set; }
		public int? sicct_keepAliveTimeoutSec { get; set; }
		public int? sicct_blockReadTimeoutSec { get; set; }
		public int? sicct_messageReadTimeoutSec { get; set; }
		public int? sicct_maxErrors { get; set; }
		public int? sicct_tls_acceptTimeoutSec { get; set; }
		[Display(Name = "Service-Announcement-Intervall (s)")]
		public int? sicct_announcementIntervalSec { get; set; }
		[Display(Name = "SICCT TCP-Port")]
		public int? sicct_tcpPort { get; set; }
		[Display(Name = "SICCT UDP-Port")]
		public int? sicct_udpPort { get; set; }
		[Display(Name = "Lautstärke")]
		public int? sound_volume { get; set; }
		[Display(Name = "Lautstärke PIN-Eingabe")]
		public int? sound_pinNoiseVolume { get; set; }
		public int? card_slot1_plugCycles { get; set; }
		public int? card_slot2_plugCycles { get; set; }
		public int? card_slot3_plugCycles { get; set; }
		public int? card_slot4_plugCycles { get; set; }
		public long? sys_uptime_durationTotal { get; set; }
		public long? sys_uptime_durationSinceBoot { get; set; }
		public long? sys_uptime_durationSinceFwUpdate { get; set; }
		public long? sys_boot_countTotal { get; set; }
		public long? sys_boot_countCold { get; set; }
		public long? sicct_connDisconn_byTerm_countTotal { get; set; }
		public long? sicct_connDisconn_byTerm_countSinceBoot { get; set; }
		public long? sicct_connDisconn_byHost_countTotal { get; set; }
		public long? sicct_connDisconn_byHost_countSinceBoot { get; set; }
		/// <summary>
		/// Flags are bool? for the same reason: an absent property stays null, distinct from false.
		/// </summary>
		[Display(Name = "DHCP")]
		public bool? net_lan_dhcpEnabled { get; set; }
		[Display(Name = "Kioskmodus")]
		public bool? gui_kioskModeEnabled { get; set; }
		public bool? gui_smkt_expirationWarningEnabled { get; set; }
		[Display(Name = "Remote-PIN")]
		public bool? rmi_smcb_pinEnabled { get; set; }
		[Display(Name = "Remote-Pairing")]
		public bool? rmi_pairingEHealthTerminal_enabled { get; set; }
		public bool? net_vpn_connected { get; set; }
		[Display(Name = "VPN-Client aktiv")]
		public bool? net_vpn_client_enabled { get; set; }
		public bool? sicct_adminSessionEnabled { get; set; }
		public bool? sicct_access_setStatusEnabled { get; set; }
		public bool? sicct_access_downloadEnabled { get; set; }
		public bool? sound_keyClickEnabled { get; set; }
		public bool? sound_acousticSignalingEnabled { get; set; }
		public bool? sound_jingleEnabled { get; set; }
		[Display(Name = "NTP aktiv")]
		public bool? sys_ntp_enabled { get; set; }
		public string? errormessage { get; set; }
		public string? smcbPin { get; set; }
		public string? devicename { get; set; }
		/// <summary>
		/// Unlike the envelope members, these two are typed classes rather than object.
		/// </summary>
		public OrgaCTAPIPairingBlocks? pairingblocks { get; set; }
		public OrgaCTAPIPinInfos? cardInfos { get; set; }
	}

	public class OrgaCTAPIPairingBlocks
	{
		/// <summary>
		/// Initialized to an empty list, so a new instance enumerates as empty; an explicit null in
		/// the JSON still replaces it with null.
		/// </summary>
		public List<OrgaCTAPIPairingBlock> blocks { get; set; } = new();
	}

	public class OrgaCTAPIPairingBlock
	{
		public int id { get; set; }
		/// <summary>
		/// publicKeys has no initializer and stays null when the key is missing, unlike blocks.
		/// </summary>
		public List<OrgaCTAPIPairingPublicKey>? publicKeys { get; set; }
	}

	public class OrgaCTAPIPairingPublicKey
	{
		public int id { get; set; }
		public string? name { get; set; }
		public string? type { get; set; }
		public string? key { get; set; }
	}

	public class OrgaCTAPIPinInfos
	{
		/// <summary>
		/// Reached as cardInfos.cardInfos from OrgaCTAPIDevicePropertyList, since the property and
		/// this list share a name.
		/// </summary>
		public List<OrgaCTAPICardInfo> cardInfos { get; set; } = new();
	}

	public class OrgaCTAPICardInfo
	{
		public string? iccsn { get; set; }
		public int? slotNo { get; set; }
		public List<OrgaCTAPIPinInfo> pinInfos { get; set; } = new();
	}

	public class OrgaCTAPIPinInfo
	{
		public string? pinId { get; set; }
		public string? pinStatus { get; set; }
		/// <summary>
		/// int?, so a PIN status without a count stays null.
		/// </summary>
		public int? attemptsRemaining { get; set; }
	}

	public class OrgaCTAPIException
	{
		/// <summary>
		/// One member per exception kind, each named as its JSON key, so the kind of a failure can
		/// be told by which member is non-null.
		/// </summary>
		public OrgaCTAPIErrorException? authException { get; set; }
		public OrgaCTAPIErrorException? rpcException { get; set; }
		public OrgaCTAPIErrorException? pairingException { get; set; }
		public OrgaCTAPIErrorException? updateException { get; set; }
		/// <summary>
		/// pinException adds attemptsRemaining to error and description; the description-only kinds
		/// below have no error member.
		/// </summary>
		public OrgaCTAPIPinException? pinException { get; set; }
		public OrgaCTAPIDescriptionException? unexpectedRequestException { get; set; }
		public OrgaCTAPIDescriptionException? cardCommunicationException { get; set; }
		public OrgaCTAPIDescriptionException? invalidArgumentException { get; set; }
		public OrgaCTAPIDescriptionException? invalidIccsnException { get; set; }
		public OrgaCTAPIDescriptionException? accessDeniedException { get; set; }
		public OrgaCTAPIDescriptionException? timeoutException { get; set; }
		public OrgaCTAPIDescriptionException? subscriptionException { get; set; }
		/// <summary>
		/// Lists each rejected property with its id, the rejected value and an issue text.
		/// </summary>
		public OrgaCTAPIInvalidPropertiesException? invalidPropertiesException { get; set; }
	}

	public class OrgaCTAPIErrorException
	{
		public string? error { get; set; }
		public string? description { get; set; }
	}

	public class OrgaCTAPIPinException
	{
		public string? error { get; set; }
		public string? description { get; set; }
		public int? attemptsRemaining { get; set; }
	}

	public class OrgaCTAPIDescriptionException
	{
		public string? description { get; set; }
	}

	public class OrgaCTAPIInvalidPropertiesException
	{
		public List<OrgaCTAPIInvalidProperty> invalidProperties { get; set; } = new();
	}

	public class OrgaCTAPIInvalidProperty
	{
		public string? propertyId { get; set; }
		/// <summary>
		/// object because property values differ in type, as the string, int, long and bool members
		/// of OrgaCTAPIDevicePropertyList show; it is read as a JsonElement.
		/// </summary>
		public object? invalidValue { get; set; }
		public string? issue { get; set; }
	}

}
