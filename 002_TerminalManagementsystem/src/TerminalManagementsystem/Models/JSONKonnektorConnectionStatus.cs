/*
 * Status of a Konnektor on three channels: LAN, TI and SIS. Each channel has a nullable flag, a
 * timestamp since which it holds, and an availability number. Every member is nullable, so a
 * channel that is not reported stays null rather than reading as false or 0.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONKonnektorConnectionStatus
    {
        [Display(Name = "LAN-Status")]
        public bool? LANStatus { get; set; }

        /// <summary>
        /// Shown as day.month, four-digit year, and 24-hour hours:minutes without seconds. The TI
        /// and SIS timestamps below use the same format.
        /// </summary>
        [Display(Name = "LAN-Status seit")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime? LANTimestamp { get; set; }


        [Display(Name = "TI-Status")]
        public bool? TIStatus { get; set; }

        [Display(Name = "TI-Status seit")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime? TITimestamp { get; set; }

        [Display(Name = "SIS-Status")]
        public bool? SISStatus { get; set; }

        [Display(Name = "SIS-Status seit")]
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime? SISTimestamp { get; set; }

        [Display(Name = "Verfügbarkeit bei LAN-Status")]
        public int? LANStatusAvailability { get; set; }

        [Display(Name = "Verfügbarkeit bei TI-Status")]
        public int? TIStatusAvailability { get; set; }

        [Display(Name = "Verfügbarkeit bei SIS-Status")]
        public int? SISStatusAvailability { get; set; }
    }
}
