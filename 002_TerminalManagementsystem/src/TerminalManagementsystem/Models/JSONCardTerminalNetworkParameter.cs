/*
 * Network settings of a card terminal: IP address, active interface, DHCP flag, netmask, two DNS
 * servers and gateway, with addresses held as strings.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalNetworkParameter
    {
        [Display(Name = "IP-Adresse")]
        public string? ipAddress { get; set; }

        [Display(Name = "Interface")]
        public string? activeInterface { get; set; }
        /// <summary>
        /// This is a non-nullable bool, so a missing value reads as DHCP off.
        /// </summary>
        [Display(Name = "DHCP")]
        public bool useDhcp { get; set; }

        [Display(Name = "Netmask")]
        public string? ipNetmask { get; set; }

        [Display(Name = "DNS1")]
        public string? dns1 { get; set; }

        [Display(Name = "DNS2")]
        public string? dns2 { get; set; }

        [Display(Name = "Gateway")]
        public string? gateway { get; set; }
    }
}
