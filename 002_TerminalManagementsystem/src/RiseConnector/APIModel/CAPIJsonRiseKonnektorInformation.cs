/*
 * Connector information types: firmware and hardware info, a registration request, response and
 * state, VPN state, a status check and client system config. The request, response and state share
 * the MGM_ZGDP_ contract id and SMC-B fields, so these keys must stay in line across the three
 * types. CAPIJsonRiseConnectorVPNState and CAPIJsonRiseVPNState declare the same fields.
 */
namespace RiseConnector.APIModel; 
public class CAPIJsonRiseConnectorInfo
{
    public string fwVersion { get; set; }
    public string fwVersionInfo { get; set; }
    public string hwVersion { get; set; }
    public string serialNumber { get; set; }
}

public class CAPIJsonRiseConnectorOnlineState
{
    /// <summary>
    /// Kept in its own type and nested into the registration state as KON_ONLINE_STATE.
    /// </summary>
    public bool mgmLuOnline { get; set; }
}

public class CAPIJsonRiseConnectorRegistration
{
    /// <summary>
    /// The request carries only the contract id and SMC-B. The response repeats both and adds
    /// status fields.
    /// </summary>
    public string MGM_ZGDP_CONTRACTID { get; set; }
    public string MGM_ZGDP_SMCB { get; set; }
}

public class CAPIJsonRiseConnectorRegistrationResponse
{
    public string MGM_ZGDP_CONTRACTID { get; set; }
    public string MGM_ZGDP_SMCB { get; set; }
    /// <summary>
    /// Non-nullable bool, so a missing key leaves false, the same value as a denial.
    /// </summary>
    public bool accessGranted { get; set; }
    public string additionalInfo { get; set; }
    public string contractStatus { get; set; }
    public string errorMessage { get; set; }
    /// <summary>
    /// The response uses camelCase, such as registeredOn, where the state type uses upper-case
    /// keys, such as MGM_REGISTERED_ON.
    /// </summary>
    public string registeredOn { get; set; }
    public string registrationServer { get; set; }
    public string registrationStatus { get; set; }
}

public class CAPIJsonRiseConnectorRegistrationState
{
    public string CONTRACT_STATUS { get; set; }
    public CAPIJsonRiseConnectorOnlineState KON_ONLINE_STATE { get; set; }
    public string MGM_REGISTERED_ON { get; set; }
    /// <summary>
    /// A missing key reads as false here as well.
    /// </summary>
    public bool MGM_TI_ACCESS_GRANTED { get; set; }
    public string MGM_ZGDP_CONTRACTID { get; set; }
    public string MGM_ZGDP_REGSERVER { get; set; }
    public string MGM_ZGDP_SMCB { get; set; }
}

public class CAPIJsonRiseConnectorVPNState
{
    public string VPN_KONZENTRATOR_SIS_IP_ADDRESS { get; set; }
    public string VPN_KONZENTRATOR_TI_IP_ADDRESS { get; set; }
    public string VPN_TUNNEL_SIS_INNER_IP { get; set; }
    public string VPN_TUNNEL_TI_INNER_IP { get; set; }
    /// <summary>
    /// Online flags are bools stored beside the string connection states. The two are separate
    /// fields, and nothing here keeps them in step.
    /// </summary>
    public bool sisOnline { get; set; }
    public bool tiOnline { get; set; }
    public string vpnSisConnectionState { get; set; }
    public string vpnSisLastChange { get; set; }
    public string vpnTiConnectionState { get; set; }
    public string vpnTiLastChange { get; set; }
}

public class CAPIJsonRiseConnectorStatusCheck
{
    /// <summary>
    /// Repeats the two VPN connection-state strings and adds a locked flag.
    /// </summary>
    public bool locked { get; set; }
    public string vpnSisConnectionState { get; set; }
    public string vpnTiConnectionState { get; set; }
}

public class CAPIJsonRiseClientsystemConfig
{
    /// <summary>
    /// Client system config: three flags and a mode string, each flag false when its key is absent.
    /// </summary>
    public bool ANCL_CAUT_MANDATORY { get; set; }
    public string ANCL_CAUT_MODE { get; set; }
    public bool ANCL_DVD_OPEN { get; set; }
    public bool ANCL_TLS_MANDATORY { get; set; }
}

/// <summary>
/// Same fields and keys as CAPIJsonRiseConnectorVPNState. A change to one type is not carried into
/// the other.
/// </summary>
public class CAPIJsonRiseVPNState
{
    public string VPN_KONZENTRATOR_SIS_IP_ADDRESS { get; set; }
    public string VPN_KONZENTRATOR_TI_IP_ADDRESS { get; set; }
    public string VPN_TUNNEL_SIS_INNER_IP { get; set; }
    public string VPN_TUNNEL_TI_INNER_IP { get; set; }
    public bool sisOnline { get; set; }
    public bool tiOnline { get; set; }
    public string vpnSisConnectionState { get; set; }
    public string vpnSisLastChange { get; set; }
    public string vpnTiConnectionState { get; set; }
    public string vpnTiLastChange { get; set; }
}
