/*
 * Connection state of a card terminal: a connected flag that defaults to false, and an optional
 * availability value.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalConnectionStatus
    {
        [Display(Name = "Verbunden")]
        public bool Connected { get; set; }

        [Display(Name = "Verfügbarkeit")]
        public int? availability { get; set; }
    }
}
