/*
 * Shape-only payload types: request types are serialized by the TMS, and reply types are
 * deserialized from the terminal. Each member name is the wire key, so a rename changes the key.
 * Non-nullable int and bool members read as 0 or false when a key is missing. Many replies add
 * nothing but an error string.
 */
namespace TerminalManagementsystem.Models
{
	// Payloads of the card terminal messages in the Cherry dialect (CTAPIMessage.payload).
	// Member names are the JSON keys; the SMC-B channel (cobra-smcb) uses PascalCase keys.

	// Requests

	public class CTAPIActiveInterface
	{
		public string? activeInterface { get; set; }
	}

	public class CTAPIDeletePairingKeyRequest
	{
		/// <summary>
		/// blockId and keyId are plain int, so an unset one is sent as 0.
		/// </summary>
		public int blockId { get; set; }
		public int keyId { get; set; }
	}

	public class CTAPIDeletePairingBlockRequest
	{
		public int blockId { get; set; }
	}

	public class CTAPISetTerminSignOffRequest
	{
		/// <summary>
		/// Non-nullable int: left unset it is sent as 0. CTAPIDeviceInformationResponse reports the
		/// same value under the same key.
		/// </summary>
		public int terminalSignOffTimeout { get; set; }
	}

	public class CTAPISetKioskModeRequest
	{
		public bool kioskMode { get; set; }
	}

	public class CTAPISetEnvironmentRequest
	{
		public string? environment { get; set; }
	}

	public class CTAPIGetNetworkConfigurationRequest
	{
		public string? activeInterface { get; set; }
	}

	public class CTAPINetworkConfigurationRequest
	{
		/// <summary>
		/// Every member is nullable, so a request may fill only what it needs.
		/// CTAPIDeviceInformationResponse reports matching values under the same keys, except
		/// tcpPort and udpPort.
		/// </summary>
		public string? activeInterface { get; set; }
		public string? networkMode { get; set; }
		public bool? useDhcp { get; set; }
		public string? ipAddress { get; set; }
		public string? ipNetmask { get; set; }
		public string? dns1 { get; set; }
		public string? dns2 { get; set; }
		public string? gateway { get; set; }
		public int? tcpPort { get; set; }
		public int? udpPort { get; set; }
	}

	public class CTAPIDeviceNameRequest
	{
		public string? deviceName { get; set; }
		public string? idleScreenMessage { get; set; }
	}

	public class CTAPIInitiateFwUpdateRequest
	{
		public string? updateUrl { get; set; }
	}

	/// <summary>
	/// Wider than CTAPIInitiateFwUpdateRequest, with updateFile and condition;
	/// ScriptRequest.InitiateUpdate uses this type.
	/// </summary>
	public class CTAPIInitiateFwUpdate
	{
		public string? updateUrl { get; set; }
		public string? updateFile { get; set; }
		public string? condition { get; set; }
	}

	public class CTAPISetDisplaySettingsRequest
	{
		/// <summary>
		/// brightness and timeout are non-nullable and always sent, 0 when unset; touchSound is
		/// text, not a flag.
		/// </summary>
		public int brightness { get; set; }
		public int timeout { get; set; }
		public string? touchSound { get; set; }
	}

	public class CTAPISetPinEntryRequest
	{
		public string? mode { get; set; }
	}

	public class CTAPISetRemotePinRequest
	{
		public string? remotepin1 { get; set; }
		public string? remotepin2 { get; set; }
		public string? remotepin3 { get; set; }
		public string? remotepin4 { get; set; }
	}

	public class CTAPIServiceAnnouncement
	{
		/// <summary>
		/// active and unicast are strings, not bools, so the terminal's own text values are carried
		/// unchanged. CTAPIServiceAnnouncementResponse mirrors these members plus error.
		/// </summary>
		public string? active { get; set; }
		public int interval { get; set; }
		public string? unicast { get; set; }
		public int unicastPort { get; set; }
		public string? unicastIp { get; set; }
	}

	public class CTAPISetNtpConfigurationRequest
	{
		public string? active { get; set; }
		public string? serverList { get; set; }
		/// <summary>
		/// Unlike CTAPIGetNtpConfigurationResponse, where the poll intervals are int?, they are
		/// plain int here, so a set request always carries both, 0 when unset.
		/// </summary>
		public int minPollInterval { get; set; }
		public int maxPollInterval { get; set; }
	}

	public class CTAPIGetSicctEnvironmentRequest
	{
		public int which { get; set; }
	}

	public class CTAPISetPinpadConfigurationRequest
	{
		public string? enabled { get; set; }
		public int udpPort { get; set; }
	}

	public class CTAPIGetSelftestStatusRequest
	{
		/// <summary>
		/// One nullable flag per check. CTAPIGetSelftestStatusResponse only has members for slot1
		/// to slot4 and battery, so the default deserializer drops the results of the other checks.
		/// </summary>
		public bool? slot1 { get; set; }
		public bool? slot2 { get; set; }
		public bool? slot3 { get; set; }
		public bool? slot4 { get; set; }
		public bool? battery { get; set; }
		public bool? configStore { get; set; }
		public bool? openSsl { get; set; }
		public bool? rootFs { get; set; }
		public bool? seAppletAuthenticate { get; set; }
		public bool? seAppletEntropy { get; set; }
		public bool? seAppletSelftest { get; set; }
		public bool? seAppletVersion { get; set; }
		public bool? tslPu { get; set; }
		public bool? tslRu { get; set; }
		public bool? tslTu { get; set; }
		public bool? tslSicctliteclient { get; set; }
	}

	public class CTAPIGetPingStatusRequest
	{
		/// <summary>
		/// Same member as in CTAPITriggerPingResponse, so a status request can quote the number a
		/// trigger reply returned.
		/// </summary>
		public int? sequenceNumber { get; set; }
	}

	public class CTAPITriggerPingRequest
	{
		public string? targetIp { get; set; }
	}

	public class CTAPISetWireguardConfiguratioRequest
	{
		public string? peerPresharedKey { get; set; }
		public string? clientPrivateKey { get; set; }
	}

	public class CTAPISmcbAuthenticationResponseChallenge
	{
		/// <summary>
		/// Carries Response, while CTAPISmcbAuthenticationRequestChallenge among the replies
		/// carries Challenge; each key is exactly the member name, capital letter included.
		/// </summary>
		public string? Response { get; set; }
	}

	public class CTAPIInputPinResponse
	{
		public string? Code { get; set; }
		public string? Pin { get; set; }
	}

	// Replies: every reply carries error when the terminal refuses the request.

	public class CTAPIDeviceInformationResponse
	{
		/// <summary>
		/// A refused request may leave every other member null, and the non-nullable ones below at
		/// 0 or false.
		/// </summary>
		public string? error { get; set; }
		public string? activeInterface { get; set; }
		public string? deviceName { get; set; }
		public string? deviceSerialNumber { get; set; }
		public string? buildVersion { get; set; }
		public string? dns1 { get; set; }
		public string? dns2 { get; set; }
		public string? environment { get; set; }
		public string? fwVersion { get; set; }
		public string? fwGroupVersion { get; set; }
		public string? gateway { get; set; }
		public string? hwVersion { get; set; }
		public string? ipAddress { get; set; }
		public string? ipNetmask { get; set; }
		public string? productShortName { get; set; }
		public string? productType { get; set; }
		public string? productTypeVersion { get; set; }
		public string? providerId { get; set; }
		public string? idleScreenMessage { get; set; }
		/// <summary>
		/// remotepin1 to remotepin4 use the same keys as CTAPISetRemotePinRequest.
		/// </summary>
		public string? remotepin1 { get; set; }
		public string? remotepin2 { get; set; }
		public string? remotepin3 { get; set; }
		public string? remotepin4 { get; set; }
		public string? bootloaderVersion { get; set; }
		public string? ntpSyncServer { get; set; }
		public string? ntpSyncStatus { get; set; }
		/// <summary>
		/// Non-nullable int: a missing key reads as 0, and a number above 2147483647 in the payload
		/// makes System.Text.Json throw.
		/// </summary>
		public int ntpSyncTimestamp { get; set; }
		public int? terminalSignOffTimeout { get; set; }
		public string? sicctPeerIp { get; set; }
		public string? lastSicctPeerIp { get; set; }
		/// <summary>
		/// sicctPeerConnected, kioskMode, remotePairing and useDhcp are plain bool, so a missing
		/// key reads as false, indistinguishable from a reported false.
		/// </summary>
		public bool sicctPeerConnected { get; set; }
		public string? sicctConnectionStatus { get; set; }
		public bool kioskMode { get; set; }
		public bool remotePairing { get; set; }
		public bool useDhcp { get; set; }
		public string? networkMode { get; set; }
		public string? ethernetMacAddress { get; set; }
		public string? usbMacAddress { get; set; }
		public string? usbHostMacAddress { get; set; }
		public string? smcktProductTypeVersion { get; set; }
		public string? smcktSerialNumber { get; set; }
		public string? smcktPersonalization { get; set; }
		public string? smcktExpirationDateAUT2 { get; set; }
	}

	public class CTAPIServiceAnnouncementResponse
	{
		public string? error { get; set; }
		public string? active { get; set; }
		/// <summary>
		/// interval and unicastPort are plain int, so a missing key reads as 0.
		/// </summary>
		public int interval { get; set; }
		public string? unicast { get; set; }
		public int unicastPort { get; set; }
		public string? unicastIp { get; set; }
	}

	public class CTAPIGetDisplaySettingsResponse
	{
		public string? error { get; set; }
		public int brightness { get; set; }
		public int timeout { get; set; }
		public string? touchSound { get; set; }
	}

	public class CTAPIGetPinEntryResponse
	{
		public string? error { get; set; }
		public string? mode { get; set; }
	}

	public class CTAPIGetNtpConfigurationResponse
	{
		public string? error { get; set; }
		public string? active { get; set; }
		public string? serverList { get; set; }
		public int? minPollInterval { get; set; }
		public int? maxPollInterval { get; set; }
	}

	public class CTAPITriggerPingResponse
	{
		public string? error { get; set; }
		public int? sequenceNumber { get; set; }
	}

	public class CTAPIGetFwUpdateStateResponse
	{
		public string? error { get; set; }
		public string? state { get; set; }
	}

	public class CTAPISmcbAuthenticationResponse
	{
		public string? error { get; set; }
		public string? key { get; set; }
	}

	public class CTAPISmcbAuthenticationRequestChallenge
	{
		public string? error { get; set; }
		public string? Challenge { get; set; }
	}

	public class CTAPISmcbNotify
	{
		public string? error { get; set; }
		/// <summary>
		/// Code is an int here, unlike the string Code in CTAPIInputPinResponse.
		/// </summary>
		public int Code { get; set; }
	}

	public class CTAPIInputPinRequest
	{
		public string? error { get; set; }
		public string? Message { get; set; }
	}

	/// <summary>
	/// From here on the replies carry only error, so a null error is all they can report for
	/// success.
	/// </summary>
	public class CTAPIActiveInterfaceResponse
	{
		public string? error { get; set; }
	}

	public class CTAPIDeviceNameResponse
	{
		public string? error { get; set; }
	}

	public class CTAPIDisplaySettingsResponse
	{
		public string? error { get; set; }
	}

	public class CTAPIGetSicctEnvironmentResponse
	{
		public string? error { get; set; }
	}

	public class CTAPIInitiateFwUpdateResponse
	{
		public string? error { get; set; }
	}

	public class CTAPINetworkConfigurationResponse
	{
		public string? error { get; set; }
	}

	public class CTAPISetKioskModeResponse
	{
		public string? error { get; set; }
	}

	public class CTAPISetNtpConfigurationResponse
	{
		public string? error { get; set; }
	}

	public class CTAPISetRemotePinResponse
	{
		public string? error { get; set; }
	}

	public class CTAPISetTerminSignOffResponse
	{
		public string? error { get; set; }
	}

	public class CTAPISetWireguardConfiguratioResponse
	{
		public string? error { get; set; }
	}

	public class CTAPITriggerSelftestResponse
	{
		public string? error { get; set; }
	}

}
