/*
 * Holds a VPN configuration as a type string plus a list of name, description and value string
 * parameters, with no behaviour and a parameters list that is null until assigned.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace ReadVPNConfig

{
    public class VPNKonfigurationParameter
    {
        public string name { get; set; }
        public string description { get; set; }
        public string value { get; set; }

    }

    public class VPNKonfiguration
    {
        public string type { get; set; }
        public List<VPNKonfigurationParameter> parameters { get; set; }

    }
}
