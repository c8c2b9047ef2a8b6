/*
 * Per-slot data for four card slots: a plug cycle count and a card status text for each slot, plus
 * whether remote SMC-B PIN is switched on.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalSlotInfos
    {
        /// <summary>
        /// Slot numbers in the property names match their labels here, from one to four. The counts
        /// are int?, so an unreported slot stays null.
        /// </summary>
        [Display(Name = "Slot1 - Steckzyklen")]
        public int? card_slot1_plugCycles { get; set; }

        [Display(Name = "Slot2 - Steckzyklen")]
        public int? card_slot2_plugCycles { get; set; }

        [Display(Name = "Slot3 - Steckzyklen")]
        public int? card_slot3_plugCycles { get; set; }

        [Display(Name = "Slot4 - Steckzyklen")]
        public int? card_slot4_plugCycles { get; set; }


        [Display(Name = "Slot1 - Kartenstatus")]
        public string? card_slot1_cardStatus { get; set; }

        [Display(Name = "Slot2 - Kartenstatus")]
        public string? card_slot2_cardStatus { get; set; }

        [Display(Name = "Slot3 - Kartenstatus")]
        public string? card_slot3_cardStatus { get; set; }

        [Display(Name = "Slot4 - Kartenstatus")]
        public string? card_slot4_cardStatus { get; set; }

        /// <summary>
        /// This flag is nullable, so null is kept apart from an explicit false.
        /// </summary>
        [Display(Name = "Remote SMC-B PIN eingeschaltet")]
        public bool? RemotePinEnabled { get; set; }
    }
}
