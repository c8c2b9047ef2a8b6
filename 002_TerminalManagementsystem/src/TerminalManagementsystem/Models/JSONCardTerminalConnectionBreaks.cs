/*
 * Counts connection breaks for the Konnektor and for the card terminal, each since restart and in
 * total. Every count is nullable, so a missing count stays null instead of 0.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalConnectionBreaks
    {
        [Display(Name = "Konnektor seit Neustart")]
        public int? ConnectorSinceRestart { get; set; }

        [Display(Name = "Konnektor gesamt")]
        public int? ConnectorTotal { get; set; }

        [Display(Name = "Kartenterminal seit Neustart")]
        public int? DeviceSinceRestart { get; set; }

        [Display(Name = "Kartenterminal gesamt")]
        public int? DeviceTotal { get; set; }
    }
}
