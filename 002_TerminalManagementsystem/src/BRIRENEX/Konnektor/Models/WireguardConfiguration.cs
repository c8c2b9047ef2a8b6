/*
 * Holds WireGuard configuration data in two forms: WireguardConfiguration keeps the configuration
 * as raw text, and WireGuardConfigurationDetails holds the same data as typed fields. Parsing and
 * serialization both go through WireGuardConfigParser. The Details property connects the two
 * forms: reading it parses RawConfigContent, and assigning it writes serialized text back, so
 * RawConfigContent is the only copy of the content that gets stored.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using TerminalManagementsystem.Data;

namespace BRIRENEX.Konnektor.Models
{
    /// <summary>
    /// Details der ersten WireGuard-Konfiguration
    /// </summary>
    public class WireGuardConfigurationDetails
    {
        [Display(Name = "Adresse")]
        public string? Address { get; set; }

        [Display(Name = "Eingangsport")]
        public int? ListenPort { get; set; }

        [Display(Name = "Privater Schlüssel")]
        public string? PrivateKey { get; set; }

        [Display(Name = "DNS-Server")]
        public string? DNS { get; set; }

        [Display(Name = "MTU")]
        public int? MTU { get; set; }

        [Display(Name = "Öffentlicher Schlüssel")]
        public string? PublicKey { get; set; }

        [Display(Name = "Preshared Key")]
        public string? PresharedKey { get; set; }

        /// <summary>
        /// Get-only and created empty, so it is never null; callers fill the existing list instead
        /// of replacing it.
        /// </summary>
        [Display(Name = "Erlaubte IP-Adressen")]
        public List<string> AllowedIPs { get; } = new();

        [Display(Name = "Endpunkt")]
        public string? Endpoint { get; set; }

        [Display(Name = "Keepalive-Intervall (Sekunden)")]
        public int? PersistentKeepalive { get; set; }

        /// <summary>
        /// Keys compare ignoring case, so "MTU" and "mtu" refer to the same entry.
        /// </summary>
        public Dictionary<string, string> ExtraInterfaceFields { get; } =
            new(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, string> ExtraPeerFields { get; } =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns null or a single details object.
        /// </summary>
        public static WireGuardConfigurationDetails? ParseSingle(string? confText) =>
            WireGuardConfigParser.ParseSingle(confText);

        /// <summary>
        /// Unlike ParseSingle, returns a list of details objects, and the list is not nullable.
        /// </summary>
        public static List<WireGuardConfigurationDetails> ParsePerPeer(string? confText) =>
            WireGuardConfigParser.ParsePerPeer(confText);

        public string ToConf() => WireGuardConfigParser.ToConf(this);
    }

    /// <summary>
    /// WireGuard-Konfiguration
    /// </summary>
    public class WireguardConfiguration
    {
        /// <summary>
        /// WireguardConfigurationId
        /// </summary>
        [Key]
        public int WireguardConfigurationId { get; set; }

        /// <summary>
        /// Name der Wireguardkonfiguration
        /// </summary>
        [Display(Name = "Schnittstelle")]
        public string? Name { get; set; }

        /// <summary>
        /// Konfiguration
        /// </summary>
        public string? RawConfigContent { get; set; }

        /// <summary>
        /// Zielsystem der Wireguardkonfiguration
        /// </summary>
        [Display(Name = "Zielsystem")]
        public string? Target { get; set; }

        /// <summary>
        /// Subnetz
        /// </summary>
        [Display(Name = "Subnetz")]
        [StringLength(50)]
        public string? Subnet { get; set; }

        /// <summary>
        /// NotMapped keeps this computed view out of the database schema, so only RawConfigContent
        /// is persisted.
        /// </summary>
        [NotMapped]
        public WireGuardConfigurationDetails? Details
        {
            // Every read parses the raw text again. Changing the returned object does not alter
            // RawConfigContent unless the object is assigned back through the setter.
            get => WireGuardConfigurationDetails.ParseSingle(RawConfigContent);
            // Assigning null stores an empty string rather than null.
            set => RawConfigContent = value?.ToConf() ?? string.Empty;
        }

        /// <summary>
        /// Festlegung ob diese Konfiguration Aktiv ist
        /// </summary>
        [Display(Name = "Aktiv")]
        public bool Active { get; set; }

        /// <summary>
        /// Zeitpunkt wann der Status aktiv wurde
        /// </summary>
        [Display(Name = "Aktivstatus-Seit")]
        public DateTime? ActivStatusSince { get; set; }

        /// <summary>
        /// Zeitpunkt wann die Konfiguration erstellt wurde
        /// </summary>
        [Display(Name = "Erstellungsdatum")]
        public DateTime? CreationTime { get; set; }
    }
}
