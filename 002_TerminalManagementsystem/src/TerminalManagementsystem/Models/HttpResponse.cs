/*
 * Data shapes for card terminals: a flat attribute bag holding a terminal's settings and status, a
 * persisted terminal row with its dependent rows, and view and reachability records. Persisted
 * classes mark primary keys with [Key] and pair each foreign-key int with a navigation property
 * through [ForeignKey]. A mark, an extra info, a gSMCKT and a history entry each point at one
 * Kartenterminal, and a Zertifikate row points at one gSMCKT. Display attributes supply German
 * labels and date formats for rendered views, and no class here holds any logic.
 */
using System;
using System.Collections.Generic;
using TerminalManagementsystem.Models;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TerminalManagementsystem.Models
{
    /// <summary>
    /// Holds terminal settings and status as flat members, plus nested CTAPI response objects and
    /// lists for pairing, VPN, WireGuard, card data, statistics, self-test and ping. Non-nullable
    /// int and bool members fall back to 0 and false when never set, so only the int? members can
    /// tell a missing value from zero.
    /// </summary>
    public class KartenterminalAttributes
    {

        public string providerId { get; set; }

        public string productShortName { get; set; }

        public string hwVersion { get; set; }

        public string productType { get; set; }

        public string productTypeVersion { get; set; }

        public string fwVersion { get; set; }

        public string fwGroupVersion { get; set; }

        public string buildVersion { get; set; }


        public string environment { get; set; }

        public string activeInterface { get; set; }

        public bool useDhcp { get; set; }

        public string networkMode { get; set; }


        public string ipAddress { get; set; }

        public string ipNetmask { get; set; }

        public string dns1 { get; set; }

        public string dns2 { get; set; }

        public string gateway { get; set; }

        public string deviceSerialNumber { get; set; }

        public string deviceName { get; set; }

        public string idleScreenMessage { get; set; }

        public bool kioskMode { get; set; }

        /// <summary>
        /// remotePin is a string here, while RemoteParameter in the configuration models has a bool
        /// of the same name, so the two cannot be assigned to each other without conversion.
        /// </summary>
        public string remotePin { get; set; }

        public string bootloaderVersion { get; set; }

        public string ethernetMacAddress { get; set; }

        public string usbMacAddress { get; set; }

        public string usbHostMacAddress { get; set; }


        public string ntpSyncStatus { get; set; }

        public int ntpSyncTimestamp { get; set; }

        public string ntpSyncServer { get; set; }

        public int? terminalSignOffTimeout { get; set; }


        public string sicctPeerIp { get; set; }

        public string lastSicctPeerIp { get; set; }

        public bool sicctPeerConnected { get; set; }

        public string sicctConnectionStatus { get; set; }

        public string smcktProductTypeVersion { get; set; }

        public string smcktSerialNumber { get; set; }

        public string smcktPersonalization { get; set; }
        public bool serviceAnnouncementActive { get; set; }
        public int serviceAnnouncementIntervall { get; set; }

        public string serviceAnnouncementIpAddress { get; set; }

        public int serviceAnnouncementPort { get; set; }

        public bool serviceAnnouncementUnicast { get; set; }

        public int brightness { get; set; }

        public int screentimeout { get; set; }

        public string touchSound { get; set; }
        public string Pineingabe { get; set; }
        public string smcbPin { get; set; }
        public string ntpActive { get; set; }
        public string ntpServerList { get; set; }

        public int? ntpMinPollInterval { get; set; }

        public int? ntpMaxPollInterval { get; set; }

        // VPN-Felder
        public string vpnstatus { get; set; }

        /// <summary>
        /// Non-nullable, so an unset expiration reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime smcktExpirationDate { get; set; }

        public CTAPIPairingInformationResponse pairinginfos { get; set; }

        public CTAPIGetWireguardInformationResponse wireguardInfos { get; set; }

        public CTAPIGetVpnConfigurationResponse vpnInfos { get; set; }

        public CTAPIGetVpnMschapConfigurationResponse mschapInfos { get; set; }

        /// <summary>
        /// Neither this list nor smccarddata has an initializer, so both stay null until assigned.
        /// </summary>
        public List<CTAPIMultiWireguardConfiguration> multiWireguardConfigs { get; set; }
        public List<CTAPISmcbCardData> smccarddata { get; set; }

        public CTAPIGetStatisticsResponse statistics { get; set; }

        public CTAPIGetSelftestStatusResponse selfteststatus { get; set; }

        public CTAPIGetPingStatusResponse pingstatus { get; set; }

        public bool remotePairing { get; set; }

        public string errormessage { get; set; }

    }

    /// <summary>
    /// Named mark attached to one terminal; the [ForeignKey] on KartenterminalId names the
    /// Kartenterminal navigation property, which ties the two together.
    /// </summary>
    public class KartenterminalMark
    {
        [Key]
        public int CardterminalMarkId { get; set; }

        public string MarkName { get; set; }

        [ForeignKey("Kartenterminal")]
        [Display(Name = "Kartenterminal")]
        public int KartenterminalId { get; set; }
        /// <summary>
        /// virtual lets EF Core lazy-loading proxies override it when those are enabled; otherwise
        /// it is filled only through Include, explicit loading or tracked entities.
        /// </summary>
        public virtual Kartenterminal Kartenterminal { get; set; }

        public string Benutzer { get; set; }


    }

    /// <summary>
    /// Persisted terminal row, owned by one Mandant through MandantId.
    /// </summary>
    public class Kartenterminal
    {

        [Key]
        public int KartenterminalId { get; set; }
        public int BoardingId { get; set; }

        [ForeignKey("Mandant")]
        [Display(Name = "Mandant")]
        public int MandantId { get; set; }
        public virtual Mandant Mandant { get; set; }

        [Display(Name = "SICCT Name")]
        public string SICCTName { get; set; }

        [Display(Name = "MAC-Adresse")]
        public string MacAdresse { get; set; }

        /// <summary>
        /// [Required] makes model validation reject a null, empty or whitespace-only IP address and
        /// report the German message; no address format is checked.
        /// </summary>
        [Display(Name = "IP-Adresse")]
        [Required(ErrorMessage = "Die IP-Adresse ist zwingend notwendig für die Erstellung eines Kartenterminals")]
        public string IpAdresse { get; set; }

        [Display(Name = "Seriennummer")]
        public string SerialNumber { get; set; }

        [Display(Name = "Aktive Schnittstelle")]
        public string ActiveInterface { get; set; }


        /// <summary>
        /// SmcbPin and Passwort use string?, marking them as allowed to be null under nullable
        /// reference annotations, unlike the other strings in this class.
        /// </summary>
        [Display(Name = "SMC-B-PIN")]
        public string? SmcbPin { get; set; }

        public string Benutzer { get; set; }
        public string? Passwort { get; set; }
        public string Version { get; set; }
        public string Hersteller { get; set; }

        public int Erreichbar { get; set; }
        public int NichtErreichbar { get; set; }

        /// <summary>
        /// Shows day, month, year, hour and minute without seconds, when rendered through display
        /// helpers.
        /// </summary>
        [DataType(DataType.DateTime)]
        [Display(Name = "Erreichbarkeit seit")]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime ErreichbarkeitStartzeit { get; set; }

    }

    /// <summary>
    /// Free subject and content pair labelled Bezeichnung and Wert; nothing here limits how many
    /// rows share one KartenterminalId.
    /// </summary>
    public class AdditionalInfo
    {

        [Key]
        public int ZusatzinfoId { get; set; }

        [Display(Name = "Bezeichnung")]
        public string subject { get; set; }

        [Display(Name = "Wert")]
        public string content { get; set; }

        [ForeignKey("Kartenterminal")]
        [Display(Name = "Kartenterminal")]
        public int KartenterminalId { get; set; }
        public virtual Kartenterminal Kartenterminal { get; set; }

    }

    /// <summary>
    /// Bundles a terminal with its extra infos, groups, reachability figures and connector label
    /// for display; it carries no [Key] of its own.
    /// </summary>
    public class KartenterminalView
    {
        public Kartenterminal Kartenterminal { get; set; }

        [Display(Name = "Zusätzliche Info")]
        public List<AdditionalInfo> AdditionalInfo { get; set; }

        [Display(Name = "Gruppen")]
        public List<Gruppe> Gruppen { get; set; }

        [Display(Name = "Erreichbarkeit")]
        public string reachability { get; set; }

        /// <summary>
        /// Reachability appears both as the string reachability and as this double; the class does
        /// not link the two values.
        /// </summary>
        public double Erreichbarkeit { get; set; }

        [Display(Name = "Konnektor (Bezeichnung)")]
        public string Konnektor { get; set; }

        [DataType(DataType.DateTime)]
        [Display(Name = "Erreichbarkeit seit")]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime reachabilityFirsttime { get; set; }
        public bool pinged { get; set; }
    }

    /// <summary>
    /// Row tied to one terminal, holding an ICCSN and a status string; Zertifikate rows reference
    /// it in turn, so certificates reach a terminal only through this row.
    /// </summary>
    public class gSMCKT
    {
        [Key]
        public int gSMCKTId { get; set; }

        [ForeignKey("Kartenterminal")]
        public int KartenterminalId { get; set; }
        public virtual Kartenterminal Kartenterminal { get; set; }

        [Display(Name = "ICCSN")]
        public string ICCSN { get; set; }

        [Display(Name = "Status")]
        public string Status { get; set; }
    }

    public class Zertifikate
    {
        [Key]
        public int ZertifikateId { get; set; }

        [ForeignKey("gSMCKT")]
        [Display(Name = "gSMCKT")]
        public int gSMCKTId { get; set; }
        public virtual gSMCKT gSMCKT { get; set; }

        [Display(Name = "Zertifikatsname")]
        public string Zertifikatsname { get; set; }

        [Display(Name = "HashWert")]
        public string HashWert { get; set; }

        /// <summary>
        /// Kept as text, so any date comparison or ordering needs parsing by the caller.
        /// </summary>
        [Display(Name = "Ablaufdatum")]
        public string Ablaufdatum { get; set; }
    }

    /// <summary>
    /// History entry recording time, user and action text for one terminal.
    /// </summary>
    public class Kartenterminalhistorie
    {

        [Key]
        public int KThistorieId { get; set; }

        [ForeignKey("Kartenterminal")]
        public int KartenterminalId { get; set; }
        /// <summary>
        /// Not virtual, unlike the other navigation properties here, so lazy-loading proxies would
        /// not load it; it is filled only through Include or tracked entities.
        /// </summary>
        public Kartenterminal Kartenterminal { get; set; }

        /// <summary>
        /// Unlike ErreichbarkeitStartzeit, this format includes seconds.
        /// </summary>
        [DataType(DataType.DateTime)]
        [Display(Name = "Zeitpunkt")]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime DatumZeit { get; set; }
        public string Benutzer { get; set; }
        public string Aktion { get; set; }

    }
     /// <summary>
     /// Pairs a MAC string with a connected flag; bool? allows null besides true and false.
     /// </summary>
     public class Reachable
    {
       
        public string mac { get; set; }
        public bool? connected { get; set; }


    }

    /// <summary>
    /// Same shape as Reachable plus a nullable count, so a number can sit beside each mac and
    /// connected pair.
    /// </summary>
    public class ReachableCount
    {

        public string mac { get; set; }
        public bool? connected { get; set; }
        public int? count { get; set; }


    }

}
