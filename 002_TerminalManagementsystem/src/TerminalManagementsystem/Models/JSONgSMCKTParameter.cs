/*
 * Data of a terminal's gSMCKT: product type version, ICCSN, personalization, expiry date and a
 * list of ApiCheckCertificate entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONgSMCKTParameter 
    {
        [Display(Name = "Produkttypversion")]
        public string? smcktProductTypeVersion { get; set; }
        [Display(Name = "ICCSN")]
        public string? smcktSerialNumber { get; set; }
        [Display(Name = "Personalalisierung")]
        public string? smcktPersonalization { get; set; }
        /// <summary>
        /// This is non-nullable, so it is DateTime.MinValue until set, unlike the nullable
        /// Ablaufdatum in JSONCard.
        /// </summary>
        [Display(Name = "Ablaufdatum")]
        public DateTime smcktExpirationDate { get; set; }

        public List<ApiCheckCertificate>? Zertifikate { get; set; }
    }
}
