/*
 * One entry of a terminal's history, recording when the action happened, by whom, and which action
 * it was.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalHistory
    {
        /// <summary>
        /// Shown as day.month.year with 24-hour time to the second. Because it is non-nullable, it
        /// is DateTime.MinValue until set.
        /// </summary>
        [Display(Name = "Zeitpunkt")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime DatumZeit { get; set; }

        public string? Benutzer { get; set; }

        public string? Aktion { get; set; }
    }
}
