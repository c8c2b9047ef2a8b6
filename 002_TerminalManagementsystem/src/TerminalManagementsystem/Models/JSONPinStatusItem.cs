/*
 * PIN status of one card: the Konnektor, card terminal, CtId, card handle and slot it concerns,
 * the status text, the Mandant and workplace, and since when the status holds.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONPinStatusItem
    {
        [Display(Name = "Konnektor")]
        public string? Konnektor { get; set; }
        [Display(Name = "Kartenterminal")]
        public string? Kartenterminal { get; set; }

        [Display(Name = "CtId")]
        public string? CtId { get; set; }
        [Display(Name = "Karten-Handle")]
        public string? CardHandle { get; set; }
        [Display(Name = "Slot")]
        public string? Slot { get; set; }
        [Display(Name = "PIN-Status")]
        public string? PinStatus { get; set; }
        [Display(Name = "MandantId")]
        public string? MandantId { get; set; }
        [Display(Name = "Arbeitsplatz")]
        public string? WorkPlaceId { get; set; }

        /// <summary>
        /// This is non-nullable and has no display format, so it shows DateTime.MinValue in the
        /// default culture format if never set.
        /// </summary>
        [Display(Name = "Pin-Status seit")]
        public DateTime GetPinStatusTimestamp { get; set; }
    }
}
