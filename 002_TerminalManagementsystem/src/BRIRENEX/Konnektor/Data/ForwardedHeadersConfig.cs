/*
 * Converts configured string lists into the network and address lists used for forwarded-header
 * handling. Both parsers treat a null list as empty, skip blank entries and throw on the first
 * invalid entry, so no partial list is returned.
 */
using System.Net;

using Microsoft.AspNetCore.HttpOverrides;

using IPNetwork = Microsoft.AspNetCore.HttpOverrides.IPNetwork;

namespace BRIRENEX.Konnektor.Data;

//Parsing helpers for the ForwardedHeaders:KnownNetworks / ForwardedHeaders:KnownProxies configuration.
public static class ForwardedHeadersConfig
{
    //Parses CIDR entries such as "203.0.113.10/32". Throws InvalidOperationException on invalid entries
    //(fail-fast at startup, so operators notice misconfiguration immediately).
    public static List<IPNetwork> ParseNetworks(IEnumerable<string> cidrs)
    {
        var networks = new List<IPNetwork>();
        foreach (var cidr in cidrs ?? Enumerable.Empty<string>())
        {
            if (string.IsNullOrWhiteSpace(cidr)) continue;

            var parts = cidr.Split('/');
            if (parts.Length != 2 ||
                !IPAddress.TryParse(parts[0], out var prefix) ||
                !int.TryParse(parts[1], out var prefixLength))
            {
                throw new InvalidOperationException(
                    $"ForwardedHeaders:KnownNetworks contains an invalid CIDR entry: '{cidr}'. Expected e.g. '173.245.48.0/20'.");
            }

            var maxPrefixLength = prefix.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? 128 : 32;
            if (prefixLength < 0 || prefixLength > maxPrefixLength)
            {
                throw new InvalidOperationException(
                    $"ForwardedHeaders:KnownNetworks contains an out-of-range prefix length: '{cidr}'. Allowed: 0-{maxPrefixLength}.");
            }

            // The prefix address is passed on as written, with its length checked against its own
            // address family.
            networks.Add(new IPNetwork(prefix, prefixLength));
        }
        return networks;
    }

    //Parses a list of proxy IP addresses. Throws InvalidOperationException on invalid entries (fail-fast at startup).
    public static List<IPAddress> ParseProxies(IEnumerable<string> addresses)
    {
        var proxies = new List<IPAddress>();
        foreach (var address in addresses ?? Enumerable.Empty<string>())
        {
            if (string.IsNullOrWhiteSpace(address)) continue;

            if (!IPAddress.TryParse(address, out var proxy))
            {
                throw new InvalidOperationException(
                    $"ForwardedHeaders:KnownProxies contains an invalid IP address: '{address}'.");
            }
            proxies.Add(proxy);
        }
        return proxies;
    }
}
