/*
 * Service announcement settings of a card terminal: whether the announcement is active, its
 * interval, unicast mode, and the Konnektor IP address and port.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalAnnouncementParameter
    {
        [Display(Name = "Service Announcement")]
        public bool serviceAnnouncementActive { get; set; }

        /// <summary>
        /// These ints and bools are non-nullable, so an absent value reads as 0 or false and cannot
        /// be told apart from one explicitly set.
        /// </summary>
        [Display(Name = "Service Announcement Intervall")]
        public int serviceAnnouncementIntervall { get; set; }
        [Display(Name = "Service Announcement Unicast")]
        public bool serviceAnnouncementUnicast { get; set; }


        [Display(Name = "Konnektor IP-Adresse")]
        public string? serviceAnnouncementIpAddress { get; set; }

        [Display(Name = "Konnektor Port")]
        public int serviceAnnouncementPort { get; set; }
    }
}
