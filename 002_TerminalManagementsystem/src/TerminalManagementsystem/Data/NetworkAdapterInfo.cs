/*
 * Holds one network adapter's addresses and prefix length, formats them as CIDR text and lists the
 * host addresses lying strictly between network and broadcast address.
 */
using System.Net;

namespace TerminalManagementsystem.Data;

public class NetworkAdapterInfo
{
    public string AdapterName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public IPAddress IpAddress { get; set; } = IPAddress.None;
    public IPAddress SubnetMask { get; set; } = IPAddress.None;
    public IPAddress NetworkAddress { get; set; } = IPAddress.None;
    public IPAddress BroadcastAddress { get; set; } = IPAddress.None;

    public int CidrPrefixLength { get; set; }
    public string CidrNotation => $"{NetworkAddress}/{CidrPrefixLength}";

    #region Methods

    public IEnumerable<IPAddress> GetUsableIpAddresses()
    {
        var start = Network.IpToUInt(NetworkAddress);
        var end = Network.IpToUInt(BroadcastAddress);

        // The first test keeps the unsigned subtraction from wrapping; with start 10 and end 13
        // the loop yields 11 and 12, while the equal default addresses yield nothing.
        if (end <= start || end - start <= 1) yield break;

        for (uint i = start + 1; i < end; i++) yield return Network.UIntToIp(i);
    }

    #endregion
}
