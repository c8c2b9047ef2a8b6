/*
 * Connectivity of a card terminal to its Konnektor: since when the state holds, a status text, a
 * nullable connected flag and the Konnektor IP.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalKonnectorConnectivityStatus
    {
        /// <summary>
        /// Formatted to the second, unlike the minute-precision timestamp in
        /// JSONCardTerminalKonnektorConnectionStatus; the value is nullable here.
        /// </summary>
        [Display(Name = "Verbindungsstatus seit")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime? Zeitpunkt { get; set; }



        [Display(Name = "Verbindungsstatus")]
        public string? Verbindungsstatus { get; set; }

        [Display(Name = "Mit Konnektor verbunden")]
        public bool? Verbunden { get; set; }

        [Display(Name = "Konnektor IP-Adresse")]
        public string? KonnektorIp { get; set; }
    }
}
