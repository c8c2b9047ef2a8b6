/*
 * Connection state between a card terminal and a Konnektor, plus the outcomes of a forced
 * reconnect and of setting the user and the password.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalKonnektorConnectionStatus
    {
        [Display(Name = "Mit Konnektor verbunden")]
        public bool KonnektorConnected { get; set; }

        /// <summary>
        /// Rendered to the minute. Because it is non-nullable, it shows DateTime.MinValue when
        /// never set.
        /// </summary>
        [Display(Name = "Verbindungsstatus seit")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime GetTerminalTimeStamp { get; set; }

        [Display(Name = "Konnektor")]
        public string? Konnektorbezeichnung { get; set; }

        /// <summary>
        /// This flag and the two below are nullable, so null stays distinct from a false outcome.
        /// </summary>
        [Display(Name = "Reconnect erfolgreich forciert")]
        public bool? Reconnect { get; set; }

        [Display(Name = "Benutzer gesetzt")]
        public bool? Benutzergesetzt { get; set; }

        [Display(Name = "Passwort gesetzt")]
        public bool? Passwortgesetzt { get; set; }
    }
}
