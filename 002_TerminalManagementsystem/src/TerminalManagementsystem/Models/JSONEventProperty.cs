/*
 * Describes one executed event: action and event names, a parameter with its name, a description,
 * when and by whom it ran, the Mandant and group it concerns, and a status text.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using System.Xml.Serialization;

namespace TerminalManagementsystem.Models
{
    public class JSONEventProperty
    {
        [Display(Name = "Ereignisaktionsname")]
        public string? Actionname { get; set; }

        [Display(Name = "Ereignisname")]
        public string? EventName { get; set; }

        [Display(Name = "Ereignisparameter")]
        public string? EventParameter { get; set; }

        [Display(Name = "Ereignisparametername")]
        public string? EventParameterName { get; set; }

        [Display(Name = "Beschreibung")]
        public string? EventDescription { get; set; }
       
        /// <summary>
        /// This is non-nullable, so an event without a set time carries DateTime.MinValue. No
        /// DisplayFormat is given, so it renders in the culture's default date and time format.
        /// </summary>
        [Display(Name = "Zeitpunkt der Ausführung")]
        public DateTime EventTimeStamp { get; set; }

        [Display(Name = "Benutzer")]
        public string? EventUser { get; set; }

        [Display(Name = "Mandant")]
        public string? Mandant { get; set; }

        [Display(Name = "Gruppenname")]
        public string? Gruppenname { get; set; }

        [Display(Name = "Status")]
        public string? Status { get; set; }
    }
}
