/*
 * Request and response classes for TmsApi: each response pairs its payload with an Error carrying
 * a message and a numeric code, and the request classes carry customer, installation and MAC
 * address strings. Some payloads reuse types from other namespaces, such as LizenzDatei for
 * license files and JSONEventResult for events. The WireGuard classes describe subnets, interfaces
 * and configuration files along with counts of free configurations.
 */
namespace TmsApi.Models
{
    /// <summary>
    /// Errorcode is a plain int and reads 0 when not set, and the Error property on each response
    /// stays null unless it is assigned.
    /// </summary>
    public class Error
    {
        public string Errormessage { get; set; }
        public int Errorcode { get; set; }
    }

    public class GetAuthTokenRequest
    {
        public GetAuthTokenRequest()
        {

        }
        public string Kundenkennung { get; set; }
        public string Installation { get; set; }
    }
    public class GetAuthTokenResponse
    {
        public GetAuthTokenResponse()
        {

        }
        public string Token { get; set; }
        public Error Error { get; set; }
    }

    public class GetEventResponse
    {
        public GetEventResponse()
        {

        }
        public Error Error { get; set; }
        public TerminalManagementsystem.Models.JSONEventResult Event { get; set; }
    }

    public class ExecEventResponse
    {
        public ExecEventResponse()
        {

        }
        public string Result { get; set; }
        public Error Error { get; set; }
    }

    public class GetLicenceResponse
    {
        public GetLicenceResponse()
        {

        }
        public string? LicenceName { get; set; }
        public DateTime? Validity { get; set; }
        public string? LicenceToken { get; set; }
        public Error Error { get; set; }
    }

    public class GetLicenceFileResponse
    {
        public string? LicenceName { get; set; }
        public DateTime? Validity { get; set; }
        /// <summary>
        /// Reuses LizenzServer.Models.LizenzDatei, so the license file arrives as its PackageToken
        /// and CardterminalToken strings.
        /// </summary>
        public LizenzServer.Models.LizenzDatei? LicenceFile { get; set; }
        public Error Error { get; set; }
    }
    public class MacAddressesResponse
    {
        public MacAddressesResponse()
        {

        }
        public string? Message { get; set; }
        public Error Error { get; set; }
    }

    /// <summary>
    /// Names the old and the new MAC address for one installation, as plain strings with no format
    /// check.
    /// </summary>
    public class KTSwapMacAddresses
    {
        public KTSwapMacAddresses()
        {

        }
        public string OldMacAddress { get; set; }
        public string NewMacAddress { get; set; }
        public string Installation { get; set; }
    }



    public class KTLicenceMaxAccountResponse
    {
        public KTLicenceMaxAccountResponse()
        {

        }
        public string? Message { get; set; }
        public Error Error { get; set; }
    }

    public class KTLicenceMaxAccount
    {
        public KTLicenceMaxAccount() { }
        /// <summary>
        /// MaxCount is int?, so a missing limit (null) stays distinct from a limit of 0.
        /// </summary>
        public int? MaxCount { get; set; }
    }

    public class KTLicenceMacAddresse
    {
        public KTLicenceMacAddresse() { }
        public string MacAddress { get; set; }
        public string Installation { get; set; }
    }

    public class TmsApiReadEGKResponse
    {
        public Error Error { get; set; }
        public string PD { get; set; }
        public string VD { get; set; }
    }
    public class WireGuardSubnet
    {
        public string Subnet { get; set; }
        public int CountFreeConfigs { get; set; }
    }
    /// <summary>
    /// Adds a Name and ServerAddress to the Subnet and free-config count of WireGuardSubnet;
    /// WireGuardConfig keeps the same three identifying fields and holds File instead of a count.
    /// </summary>
    public class WireGuardInterface
    {
        public string Name { get; set; }
        public string ServerAddress { get; set; }
        public string Subnet { get; set; }
        public int CountFreeConfigs { get; set; }
    }
    public class WireGuardConfig
    {
        public string Name { get; set; }
        public string ServerAddress { get; set; }
        public string Subnet { get; set; }
        public string File { get; set; }
    }
    public class WireGuardResult
    {
        public List<WireGuardSubnet> Subnets { get; set; }
        public List<WireGuardInterface> Interfaces { get; set; }
        public List<WireGuardConfig> Config { get; set; }
    }
    public class WireGuardResponse
    { 
        public Error Error { get; set; }
        /// <summary>
        /// Set to a new WireGuardResult, so WireGuard is not null on a new response, though its
        /// three lists stay null until filled.
        /// </summary>
        public WireGuardResult WireGuard { get; set; } = new WireGuardResult();
    }   

}
