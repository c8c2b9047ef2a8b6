/*
 * Pulls values out of WireGuard configuration text. A line is cut at its first '=', and the value
 * is filtered down to comma-separated IPv4 addresses or CIDR ranges. getWireguardIpAddress applies
 * both steps to the first Address line and strips the prefix length.
 */
using System;
using System.Linq;

namespace TerminalManagementsystem.Data
{
    public static class WireguardParameter
    {
        public static string getWireguardParameter(string line)   // lese Zeile von =
        {
            // Splitting into at most two parts keeps any later '=' in the value, such as base64
            // padding. A line without '=' returns null.
            var s = line.Split("=",2);
            if (s.Count() > 1)
            {
                return s[1].Trim();
            }
            return null;
        }

        public static string proveWireguardParameter(string para)   // lese Zeile Parameter von ,
        {
            string r = "";
            var s = para.Split(",");

            foreach (string line in s)
            {
                if (Network.IsCIDR(line.Trim()) || Network.IsIpAddress(line.Trim()))
                {
                    if (r.Length > 1)
                    {
                        r += ",";
                    }
                    r += line.Trim();
                }
            }
            return r;
        }

        public static string getWireguardIpAddress(string wgConfiguration)   // lese IP-Adresse aus der Address-Zeile
        {
            string? r = null;
            var s = wgConfiguration.Split("\n");

            foreach (string line in s)
            {
                if (line.StartsWith("Address"))
                {
                    r = proveWireguardParameter(getWireguardParameter(line));
                    if (r == null || r.Contains("/") == false)
                    {
                        break;
                    }
                    var hr = r;
                    r = "";
                    for (int n = 0; n < hr.Length; n++)
                    {
                        if (hr[n] == '/')
                        {
                            break;
                        }
                        r += hr[n];
                    }
                    break;
                }
            }

            return r;
        }
    }
}
