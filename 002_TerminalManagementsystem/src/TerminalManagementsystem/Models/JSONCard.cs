/*
 * Holds what is known about one card for display and JSON transfer: its type, ICCSN, holder,
 * certificate expiry, insertion time, the Konnektor and card terminal it belongs to, free-text
 * hint and error, and an optional PIN status.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCard
    {
        [Display(Name = "Kartentyp")]
        public string? CardType { get; set; }
        /// <summary>
        /// This property has no Display attribute, so views fall back to the property name ICCSN as
        /// its label.
        /// </summary>
        public string? ICCSN { get; set; }
        [Display(Name = "Kartenhalter")]
        public string? CardHolderName { get; set; }
        [Display(Name = "Zertifikatsablauf")]
        public DateTime? Ablaufdatum { get; set; }
        [Display(Name = "Einsteckzeit")]
        public DateTime? InsertTime { get; set; }

        [Display(Name = "Hinweis")]
        public string? Hint { get; set; }
        [Display(Name = "Fehler")]
        public string? Exception { get; set; }
        [Display(Name = "Konnektor")]
        public string? Konnektorbezeichnung { get; set; }
        [Display(Name = "Zugehöriges Kartenterminal")]
        public string? CardTerminal { get; set; }

        /// <summary>
        /// This is null when no PIN status is attached. The PIN status carries its own Konnektor
        /// and terminal fields, which are set separately from the ones above.
        /// </summary>
        public JSONPinStatusItem? PinStatusItem { get; set; }
    }
}
