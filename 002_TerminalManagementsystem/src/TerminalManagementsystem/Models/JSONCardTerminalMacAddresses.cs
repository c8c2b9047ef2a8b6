/*
 * MAC addresses of a card terminal per interface: Ethernet, USB and USB host. Each is a string
 * that is null when not present.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalMacAddresses
    {
        [Display(Name = "Ethernet-MAC-Adresse")]
        public string? ethernetMacAddress { get; set; }

        [Display(Name = "USB-MAC-Adresse")]
        public string? usbMacAddress { get; set; }

        [Display(Name = "USB-Host-MAC-Adresse")]
        public string? usbHostMacAddress { get; set; }
    }
}
