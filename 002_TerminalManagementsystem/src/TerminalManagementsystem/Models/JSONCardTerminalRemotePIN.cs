/*
 * Remote PIN setting for each of four slots, one nullable string per slot, labelled Slot 1 to Slot
 * 4.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalRemotePIN
    {
        [Display(Name = "Slot 1")]
        public string? remotePin1 { get; set; }

        [Display(Name = "Slot 2")]
        public string? remotePin2 { get; set; }

        [Display(Name = "Slot 3")]
        public string? remotePin3 { get; set; }

        [Display(Name = "Slot 4")]
        public string? remotePin4 { get; set; }
    }



}
