/*
 * Plug cycle counts for four slots, held as strings. Each label's slot number is one lower than
 * the number in its property name, so card_slot2_plugCycles shows as Slot 1 and
 * card_slot5_plugCycles as Slot 4.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalSteckzyklen
    {
        [Display(Name = "Slot 1 - Steckzyklen")]
        public string? card_slot2_plugCycles { get; set; }
        [Display(Name = "Slot 2 - Steckzyklen")]
        public string? card_slot3_plugCycles { get; set; }
        [Display(Name = "Slot 3 - Steckzyklen")]
        public string? card_slot4_plugCycles { get; set; }
        [Display(Name = "Slot 4 - Steckzyklen")]
        public string? card_slot5_plugCycles { get; set; }
    }
}
