using System.Net;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Adressen eines Subnetzes in CIDR-Schreibweise; die Liste liefert Network.getIpList.
/// </summary>
public class IPSegment
{
    private readonly string _cidr;

    public IPSegment(string cidr)
    {
        _cidr = cidr;
    }

    public List<IPAddress> getAllAddresses()
    {
        return Network.getIpList(_cidr);
    }

    public List<string> getAllAddressesInString()
    {
        return Network.getIpList(_cidr).Select(a => a.ToString()).ToList();
    }
}
