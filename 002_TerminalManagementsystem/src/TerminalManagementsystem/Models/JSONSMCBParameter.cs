/*
 * One SMC-B on a terminal: its ICCSN, the slot it sits in, its PIN status and its remaining
 * attempts, each of which is nullable.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONSMCBParameter
    {
        [Display(Name = "ICCSN")]
        public string? smcbSerialNumber { get; set; }
        [Display(Name = "Steckt im Slot")]
        public int? slotNr { get; set; }

        [Display(Name = "PIN Status")]
        public string? pinStatus { get; set; }

        [Display(Name = "Verbleibende Versuche")]
        public int? remainingAttempts { get; set; }
    }
}
