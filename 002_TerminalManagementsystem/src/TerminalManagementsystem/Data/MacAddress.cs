/*
 * Maps terminal hardware to a manufacturer label in two ways: by the first three octets of a MAC
 * address, or by a five-letter id. It also maps a label back to its id. The prefixes, ids and
 * labels are private readonly strings, matched exactly except for the letter case of the MAC.
 * GetVersion turns a dotted version text into an integer for comparison.
 */
using System;

namespace TerminalManagementsystem.Data
{
    public static class MACAddress
    {
        private static readonly string _orgamac = "00:0d:f8"; // Orga  IDN 2.3
        private static readonly string _st1506mac = "00:1b:b5";  // Cherry kocom Connector / IDN 2.3.1
        private static readonly string _gt900mac = "00:25:0e";  // GT 900  / IDN 2.3.0

        private static readonly string _orgaid = "INGHC";
        private static readonly string _st1506id = "DECHY";
        private static readonly string _gt900id = "GERTE";


        private static readonly string _providerUnknown = "Unbekannt";
        private static readonly string _providerWorldline = "Worldline Healthcare GmbH";
        private static readonly string _providerCherry = "Cherry Digital Health GmbH";
        private static readonly string _providerGermanTelematics = "German Telematics GmbH";

        /// <summary>
        /// Only the part before the first ':' counts. Its dots are removed and the digits parsed,
        /// so "2.3.1:x" gives 231, which is scaled to 2310, and "2.3" gives 23, which becomes 230.
        /// Text that isn't a whole number yields 0.
        /// </summary>
        public static int GetVersion(string version)
        {
            string[] sa = version.Split(':');
            if (int.TryParse(sa[0].Replace(".",""), out var v))
            {
                if (v < 1000)
                {
                    v = (int)(v * 10);
                }
                return v;
            }
            return 0;
        }

        /// <summary>
        /// The MAC is lowercased before the prefix check because the stored prefixes are lowercase,
        /// so "00:0D:F8:…" still matches. If no prefix matches, the unknown label is kept.
        /// </summary>
        public static string GetProvider(string mac)
        {
            string ret = _providerUnknown;

            if (mac.ToLower().StartsWith(_orgamac))
            {
                ret = _providerWorldline;
            }

            else if (mac.ToLower().StartsWith(_gt900mac))
            {
                ret = _providerGermanTelematics;
            }
            else if (mac.ToLower().StartsWith(_st1506mac))
            {
                ret = _providerCherry;
            }

            return ret;
        }


        /// <summary>
        /// Exact, case-sensitive comparison against the three ids; anything else gives the unknown
        /// label.
        /// </summary>
        public static string GetProviderFromId(string providerid)
        {
            string ret = _providerUnknown;

            if (providerid == _orgaid)
            {
                ret = _providerWorldline;
            }
            else if (providerid == _gt900id)
            {
                ret = _providerGermanTelematics;
            }
            else if (providerid == _st1506id)
            {
                ret = _providerCherry;
            }

            return ret;
        }

        /// <summary>
        /// Inverse of GetProviderFromId. A name matching none of the three labels returns the
        /// unknown label text, not an id.
        /// </summary>
        public static string GetIdFromProvider(string provider)
        {
            string ret = _providerUnknown;

            if (provider == _providerWorldline)
            {
                ret = _orgaid;
            }
            else if (provider == _providerGermanTelematics)
            {
                ret = _gt900id;
            }
            else if (provider == _providerCherry)
            {
                ret = _st1506id;
            }

            return ret;
        }


        public static string getProviderUnknown()
        {
            return _providerUnknown;
        }

        public static string getProviderCherry()
        {
            return _providerCherry;
        }

        public static string getProviderWorldline()
        {
            return _providerWorldline;
        }
    }
}
