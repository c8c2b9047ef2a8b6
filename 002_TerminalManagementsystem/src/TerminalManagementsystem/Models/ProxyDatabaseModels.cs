/*
 * Entities for card-terminal proxies and their log. Each ProxyKartenterminal row ties one Boarding
 * and one Konnektor through int foreign keys. It also stores the proxy's TCP and UDP address and
 * port, plus flags for whether it is switched on and whether it is connected.
 * ProxyKartenterminalLog rows point back to one proxy with a timestamp, a severity text and the
 * log text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Models
{
    public class ProxyKartenterminal
    {
        [Key]
        public int ProxyKartenterminalId { get; set; }
        [ForeignKey(nameof(Boarding))]
        public int BoardingId { get; set; }
        [Display(Name = "Kartenterminal")]
        public virtual Boarding? Boarding { get; set; }
        [ForeignKey(nameof(Konnektor))]
        public int KonnektorId { get; set; }
        [Display(Name = "Konnektor")]
        public virtual Konnektor? Konnektor { get; set; }
        [Display(Name = "Proxy TCP IP-Adresse")]
        public string tcpIp { get; set; } = default!;
        [Display(Name = "Proxy TCP Port")]
        public int tcpPort { get; set; } = default!;
        [Display(Name = "Proxy UDP IP-Adresse")]
        public string udpIp { get; set; } = default!;
        [Display(Name = "Proxy UDP Port")]
        public int udpPort { get; set; } = default!;
        [Display(Name = "Proxy aktiv")]
        public bool activated { get; set; }
        [Display(Name = "Verbunden mit Konnektor")]
        public bool connected { get; set; }
    }

    public class ProxyKartenterminalLog
    {
        [Key]
        public int ProxyKartenterminalLogId { get; set; }
        [ForeignKey(nameof(ProxyKartenterminal))]
        public int ProxyKartenterminalId { get; set; }
        /// <summary>
        /// Unlike the nullable navigation properties of the proxy, this one is declared non-null,
        /// so each log row is expected to belong to a proxy.
        /// </summary>
        public virtual ProxyKartenterminal ProxyKartenterminal { get; set; } = default!;
        [Display(Name = "Zeitpunkt")]
        public DateTime Timestamp { get; set; }
        [Display(Name = "Log Type")]
        public string Severity { get; set; } = default!;
        [Display(Name = "Log")]
        public string Log { get; set; } = default!;
    }
}
