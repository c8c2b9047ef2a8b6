/*
 * Describes one Konnektor: its name, IP address, description and Bezeichnung, LAN status, detailed
 * connection status, context comparison results, and Hint and Exception texts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace TerminalManagementsystem.Models
{
    public class JSONKonnektor
    {
        [Display(Name = "Konnektorname")]
        public string? KonnektorName { get; set; }

        [Display(Name = "IP-Adresse")]
        public string? IPAddress { get; set; }

        [Display(Name = "Beschreibung")]
        public string? KonnektorBeschreibung { get; set; }

        public JSONKonnektorConnectionStatus? Verbindungsstatus { get; set; }

        [Display(Name = "Hinweis")]
        public string? Hint { get; set; }

        [Display(Name = "Fehler")]
        public string? Exception { get; set; }
        [Display(Name = "Bezeichnung")]
        public string? KonnektorBezeichnung { get; set; }

        /// <summary>
        /// This stands apart from Verbindungsstatus.LANStatus, and nothing in this type keeps the
        /// two in step.
        /// </summary>
        [Display(Name = "LAN-Status")]
        public bool? KonnektorLANStatus { get; set; }

        public JSONKonnektorContextInfos? Kontexte { get; set; }

    }
}
