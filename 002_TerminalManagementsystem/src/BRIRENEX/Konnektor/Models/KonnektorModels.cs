using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BRIRENEX.Konnektor.Models
{
    /// <summary>
    /// Kontext-Baum
    /// </summary>
    public class KontextBaum
    {
        /// <summary>
        /// Plain int with no [Key] or [ForeignKey]. Nothing in this class ties it to
        /// KonnektorKontext.KonnektorKontextId, so any match with a stored context depends on the
        /// code that fills the tree.
        /// </summary>
        public int KontextId { get; set; }

        /// <summary>
        /// Mandant
        /// </summary>
        [Display(Name = "MandantId")]
        public string? MandantId { get; set; }

        /// <summary>
        /// Clientsystem
        /// </summary>
        [Display(Name = "ClientsystemId")]
        public string? ClientSystemId { get; set; }

        /// <summary>
        /// Arbeitsplatz 
        /// </summary>
        [Display(Name = "ArbeitsplatzId")]
        public string? WorkplaceId { get; set; }

        /// <summary>
        /// Nullable list. Readers must treat both null and an empty list as a context node without
        /// terminals.
        /// </summary>
        public List<KartenterminalBaum>? Kartenterminals { get; set; }
    }

    /// <summary>
    /// Konnektor-Baum
    /// </summary>
    public class KonnektorBaum
    {
        /// <summary>
        /// Root of the tree: Kontexte hang below it, and each Kontext holds its Kartenterminals.
        /// Like KontextId, this is a plain int with no key attribute, so it matches
        /// Konnektor.KonnektorId only if the code that fills it makes it so.
        /// </summary>
        public int KonnektorId { get; set; }

        /// <summary>
        /// Konnektorname
        /// </summary>
        [Display(Name = "Konnektorname")]
        public string? KonnektorName { get; set; }

        /// <summary>
        /// IP-Adresse des Konnektors
        /// </summary>
        [Display(Name = "Konnektor IP-Adresse")]
        public string? IPAdress { get; set; }

        /// <summary>
        /// Bezeichnung das Konnektors 
        /// </summary>
        [Display(Name = "Konnektor (Bezeichnung)")]
        public string? Bezeichnung { get; set; }

        /// <summary>
        /// LAN-Interface-Status
        /// </summary>
        public bool LANStatusOk { get; set; } = false;

        /// <summary>
        /// Kontexte des VPN-Konnektors
        /// </summary>
        public List<KontextBaum>? Kontexte { get; set; }
    }

    /// <summary>
    /// Konnektor Betriebsstatus
    /// </summary>
    public class KonnektorBetriebsstatus
    {
        /// <summary>
        /// KonnektorBetriebsstatus Id
        /// </summary>
        [Key]
        public int KonnektorBetriebsstatusId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        [ForeignKey(nameof(Konnektor))]
        public int KonnektorId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        public Konnektor? Konnektor { get; set; }

        /// <summary>
        /// Zustand 
        /// </summary>
        [Display(Name = "Zustand")]
        public string? ErrorCondition { get; set; }

        /// <summary>
        /// Gewichtung
        /// </summary>
        [Display(Name = "Gewichtung")]
        public string? Severity { get; set; }

        /// <summary>
        /// Typ
        /// </summary>
        [Display(Name = "Typ")]
        public string? ErrorType { get; set; }

        /// <summary>
        /// Gültigkeit des Fehlers seit 
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "Gültig seit"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime ValidFrom { get; set; }

        /// <summary>
        /// Fehlerbeschreibung
        /// </summary>
        [Display(Name = "Parameter/Beschreibung")]
        public string? Beschreibung { get; set; }
    }

    /// <summary>
    /// Kontext Info
    /// </summary>
    public class KonnektorKontextExport
    {
        /// <summary>
        /// Mandant Info
        /// </summary>
        public string? MandantId { get; set; }

        /// <summary>
        /// Clientsystem Info
        /// </summary>
        public string? ClientSystemId { get; set; }

        /// <summary>
        /// Arbeitsplatz Info
        /// </summary>
        public string? ArbeitsplatzId { get; set; }

        /// <summary>
        /// Lokale SICCT-Terminals
        /// </summary>
        public List<string>? LokalKartenterminals { get; set; }

        /// <summary>
        /// Remote Kartenterminals >= PTV5
        /// </summary>
        public List<string>? RemoteKartenterminals { get; set; }

        /// <summary>
        /// Remote Kartenterminals <= PTV4
        /// </summary>
        public List<string>? RemotePinKartenterminals { get; set; }
    }

    /// <summary>
    /// Kartenterminal Info
    /// </summary>
    public class KonnektorKartenterminalExport
    {
        /// <summary>
        /// CtId 
        /// </summary>
        public string? CtId { get; set; }

        /// <summary>
        /// Name 
        /// </summary>
        public string? KartenterminalName { get; set; }

        /// <summary>
        /// MAC-Adresse
        /// </summary>
        public string? MACAdresse { get; set; }
    }

    /// <summary>
    /// Karten Info
    /// </summary>
    public class KonnektorKartenExport
    {
        /// <summary>
        /// Icssn
        /// </summary>
        public string? Icssn { get; set; }

        /// <summary>
        /// Kartentyp
        /// </summary>
        public string? Kartentyp { get; set; }

        /// <summary>
        /// Mandant
        /// </summary>
        public List<string>? MandantIds { get; set; }
    }

    /// <summary>
    /// ClientAuthentifikation Info
    /// </summary>
    public class KonnektorClientAuthentifikationExport
    {
        /// <summary>
        /// ClientsystemId
        /// </summary>
        public string? ClientSystemId { get; set; }

        /// <summary>
        /// Client-Zertifikat
        /// </summary>
        public string? ClientZertifikat { get; set; }

        /// <summary>
        /// Client-Benutzer
        /// </summary>
        public string? ClientBenutzer { get; set; }

        /// <summary>
        /// Client-Passwort
        /// </summary>
        public string? ClientPasswort { get; set; }
    }

    /// <summary>
    /// Konnektor Export
    /// </summary>
    public class KonnektorExport
    {
        /// <summary>
        /// The four lists are independent of each other. No numeric ids link their entries, so any
        /// relation between a context, a terminal, a card and a client authentication rests only on
        /// the string values they carry.
        /// </summary>
        public List<KonnektorKontextExport>? Kontexte { get; set; }
        /// <summary>
        /// May be null. With the System.Text.Json defaults, a null list is written as null rather
        /// than as an empty array.
        /// </summary>
        public List<KonnektorKartenterminalExport>? Kartenterminals { get; set; }
        /// <summary>
        /// Cards are listed with their MandantIds strings and are not nested under a context.
        /// </summary>
        public List<KonnektorKartenExport>? Karten { get; set; }
        /// <summary>
        /// One entry per client system. It is matched to a context only through the ClientSystemId
        /// string.
        /// </summary>
        public List<KonnektorClientAuthentifikationExport>? Authentifikationen { get; set; }
    }

    /// <summary>
    /// Karte
    /// </summary>
    public class KonnektorKarte
    {
        /// <summary>
        /// Id der Karte
        /// </summary>
        [Key]
        public int KonnektorKarteId { get; set; }

        /// <summary>
        /// Kontext
        /// </summary>
        [ForeignKey(nameof(KonnektorKontext))]
        public int KonnektorKontextId { get; set; }

        /// <summary>
        /// Kontext
        /// </summary>
        public KonnektorKontext? KonnektorKontext { get; set; }

        /// <summary>
        /// CardHandle der Karte
        /// </summary>
        [Display(Name = "Karten-Handle")]
        public string? CardHandle { get; set; }

        /// <summary>
        /// Kartentyp
        /// </summary>
        [Display(Name = "Kartentyp")]
        public string? CardType { get; set; }

        /// <summary>
        /// COS-Version
        /// </summary>
        [Display(Name = "Betriebssystem (COS)")]
        public string? COSVersion { get; set; }

        /// <summary>
        /// Kartenobjektsystemversion
        /// </summary>
        [Display(Name = "Objektsystem")]
        public string? ObjectSystemVersion { get; set; }

        /// <summary>
        /// PT Personendateien
        /// </summary>
        [Display(Name = "Karten-PT-Personen")]
        public string? CardPTPersVersion { get; set; }

        /// <summary>
        /// Datenstrukturversion
        /// </summary>
        [Display(Name = "Datenstruktur")]
        public string? DataStructureVersion { get; set; }

        /// <summary>
        /// Loggingversion
        /// </summary>
        [Display(Name = "EF.Logging")]
        public string? LoggingVersion { get; set; }

        /// <summary>
        /// ATR Version
        /// </summary>
        [Display(Name = "EF.ATR")]
        public string? ATRVersion { get; set; }

        /// <summary>
        /// GDO-Version
        /// </summary>
        [Display(Name = "EF.GDO")]
        public string? GDOVersion { get; set; }

        /// <summary>
        /// Schlüsselinformationsversion
        /// </summary>
        [Display(Name = "Key-Info")]
        public string? KeyInfoVersion { get; set; }

        /// <summary>
        /// Icssn der Karte
        /// </summary>
        public string? ICCSN { get; set; }

        /// <summary>
        /// Kartenterminal-Identifikator
        /// </summary>
        [Display(Name = "KT-Id")]
        public string? CtId { get; set; }
        /// <summary>
        /// Slotnummer
        /// </summary>
        [Display(Name = "Slot")]
        public string? SlotId { get; set; }

        /// <summary>
        /// Einsteckzeit der Karte
        /// </summary>
        [Display(Name = "Einsteckzeit")]
        public DateTime InsertTime { get; set; }

        /// <summary>
        /// Kartenhalter
        /// </summary>
        [Display(Name = "Kartenhalter")]
        public string? CardHolderName { get; set; }

        /// <summary>
        /// PIN-Status
        /// </summary>
        [Display(Name = "PIN.CH-Status")]
        public string? PinStatus { get; set; }

        /// <summary>
        /// QES-PIN-Status
        /// </summary>
        [Display(Name = "PIN.QES-Status")]
        public string? Pin2Status { get; set; }

        /// <summary>
        /// KVNR
        /// </summary>
        public string? KVNR { get; set; }

        /// <summary>
        /// Zertifikatsablaufdatum im gültigen Format
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "Zertifikatsablauf"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy}")]
        public DateTime CertificateExpirationDate { get; set; }

        /// <summary>
        /// Zeitstempel Get Card
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "Zustandsabfrage"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime? GetCardTimeStamp { get; set; }

        /// <summary>
        /// Zeitstempel der PIN-Statusmeldung
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "PIN-Status seit"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime GetPinStatusTimestamp { get; set; }

        /// <summary>
        /// Zeitstempel der QES-PIN-Statusmeldung
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "PIN-Status seit"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime GetPin2StatusTimestamp { get; set; }
    }

    /// <summary>
    /// Kartenterminal
    /// </summary>
    public class KonnektorKartenterminal
    {
        /// <summary>
        /// Id des Kartenterminals
        /// </summary>
        [Key]
        public int KonnektorKartenterminalId { get; set; }

        /// <summary>
        /// Kontext
        /// </summary>
        [ForeignKey(nameof(KonnektorKontext))]
        public int KonnektorKontextId { get; set; }

        /// <summary>
        /// Kontext
        /// </summary>
        public KonnektorKontext? KonnektorKontext { get; set; }

        /// <summary>
        /// Kartenterminal-Identifikator
        /// </summary>
        [Display(Name = "CtId")]
        public string? CtId { get; set; }

        /// <summary>
        ///  SICCT Kartenterminal-Name
        /// </summary>
        [Display(Name = "Kartenterminal SICCT Name")]
        public string? CardTerminalName { get; set; }

        /// <summary>
        /// IP-Adresse 
        /// </summary>
        [Display(Name = "IP-Adresse")]
        public string? IPAddress { get; set; }

        /// <summary>
        /// MAC-Adresse
        /// </summary>
        [Display(Name = "MAC-Adresse")]
        public string? MACAddress { get; set; }

        /// <summary>
        /// Anzahl Slot
        /// </summary>
        public string? Slots { get; set; }

        /// <summary>
        /// Physisches Terminal
        /// </summary>
        [Display(Name = "Physisches Terminal")]
        public bool IS_PHYSICAL { get; set; }

        /// <summary>
        /// Verbindungsstatus
        /// </summary>
        [Display(Name = "Verbindungsstatus")]
        public bool Connected { get; set; }

        /// <summary>
        /// Erzeugungszeitpunkt des Stati des Terminals in der PKI-Datenbank
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "Verbindungsstatus seit"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime GetTerminalTimeStamp { get; set; }
    }

    /// <summary>
    /// Kartenterminal ProduktInfo
    /// </summary>
    public class KonnektorKartenterminalProduktInfo
    {
        /// <summary>
        ///  Kartenterminal ProductInfo Id
        /// </summary>
        [Key]
        public int KonnektorKartenterminalProduktInfoId { get; set; }

        /// <summary>
        /// Kartenterminal
        /// </summary>
        [ForeignKey(nameof(KonnektorKartenterminal))]
        public int KonnektorKartenterminalId { get; set; }

        /// <summary>
        /// Kartenterminal
        /// </summary>
        public KonnektorKartenterminal? KonnektorKartenterminal { get; set; }

        /// <summary>
        /// Erzeugungszeitpunkt der ProduktInfo in der PKI-Datenbank
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "Informationsdatum"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime InformationDate { get; set; }

        /// <summary>
        /// Kartenterminal Produkttyp
        /// </summary>
        [Display(Name = "Produkttyp")]
        public string? ProductType { get; set; }

        /// <summary>
        /// Kartenterminal Produkttypversion
        /// </summary>
        [Display(Name = "Produkttypversion")]
        public string? ProductTypeVersion { get; set; }

        /// <summary>
        /// Kartenterminal Hersteller-Id
        /// </summary>
        [Display(Name = "Hersteller-Id")]
        public string? ProductVendorID { get; set; }

        /// <summary>
        /// Kartenterminal ProduktCode
        /// </summary>
        [Display(Name = "Produkt-Code")]
        public string? ProductCode { get; set; }

        /// <summary>
        /// Kartenterminal Produktversion
        /// </summary>
        [Display(Name = "Produktversion")]
        public string? ProductVersion { get; set; }

        /// <summary>
        /// Kartenterminal Hersteller Name
        /// </summary>
        [Display(Name = "Herstellername")]
        public string? ProductVendorName { get; set; }

        /// <summary>
        /// Kartenterminal Produktname
        /// </summary>
        [Display(Name = "Produktname")]
        public string? ProductName { get; set; }
    }

    /// <summary>
    /// Konnektor KonnektorWorkplace
    /// </summary>
    public class KonnektorWorkplace
    {
        /// <summary>
        /// Konnektor Workplace Id
        /// </summary>
        [Key]
        public int KonnektorWorkplaceId { get; set; }

        /// <summary>
        /// Arbeitsplatz
        /// </summary>
        [Display(Name = "Arbeitsplatz")]
        public string? WorkplaceId { get; set; }

        /// <summary>
        /// Kartenterminal
        /// </summary>
        [ForeignKey(nameof(KonnektorKartenterminal))]
        public int KonnektorKartenterminalId { get; set; }

        /// <summary>
        /// Kartenterminal
        /// </summary>
        public KonnektorKartenterminal? KonnektorKartenterminal { get; set; }
    }

    /// <summary>
    /// Konnektor Ressourcen Info
    /// </summary>
    public class KonnektorRessourcenView
    {
        /// <summary>
        /// KonnektorKarte has no foreign key to KonnektorKartenterminal and names its terminal only
        /// through the CtId string. This pairing of a terminal with its cards is therefore
        /// assembled by the code that builds the view.
        /// </summary>
        public KonnektorKartenterminal? Kartenterminal { get; set; }

        /// <summary>
        /// May be null as well as empty, for example for a terminal with no inserted card.
        /// </summary>
        public List<KonnektorKarte>? Karten { get; set; }
    }

    /// <summary>
    /// Konnektor
    /// </summary>
    public class Konnektor
    {
        /// <summary>
        /// Konnektor Id
        /// </summary>
        [Key]
        public int KonnektorId { get; set; }

        /// <summary>
        /// Konnektorname
        /// </summary>
        [Display(Name = "Konnektorname")]
        public string? Konnektorname { get; set; }

        /// <summary>
        /// Bezeichnung das Konnektors 
        /// </summary>
        [Display(Name = "Konnektor (Bezeichnung)")]
        [Required(ErrorMessage = "Geben Sie eine Konnektorbezeichnung ein.")]
        public string? Bezeichnung { get; set; }

        /// <summary>
        /// Nullable, which makes the link optional: a Konnektor can be saved without any WireGuard
        /// configuration.
        /// </summary>
        [ForeignKey(nameof(WireguardConfiguration))]
        public int? WireguardConfigurationId { get; set; }

        /// <summary>
        /// Virtual, so EF Core lazy-loading proxies can override it when they are enabled. Without
        /// them it stays null unless loaded with Include, even when WireguardConfigurationId is
        /// set.
        /// </summary>
        public virtual WireguardConfiguration? WireguardConfiguration { get; set; }

        /// <summary>
        /// IP-Adresse des Konnektors
        /// </summary>
        [Required(ErrorMessage = "Geben Sie die IP-Adresse des Konnektors ein.")]
        [Display(Name = "IP-Adresse")]
        public string? IPAddress { get; set; }

        /// <summary>
        /// LAN-Interface-Status
        /// </summary>
        [Display(Name = "LAN-Status")]
        public bool LANStatus { get; set; }

        /// <summary>
        /// Timestamp LAN-Interface-Status
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "LAN-Status seit"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime LANTimestamp { get; set; }

        /// <summary>
        /// TI-Interface-Status
        /// </summary>
        [Display(Name = "TI-Status")]
        public bool TIStatus { get; set; }

        /// <summary>
        /// Timestamp TI-Interface-Status
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "TI-Status seit"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime TITimestamp { get; set; }

        /// <summary>
        /// SIS-Interface-Status
        /// </summary>
        [Display(Name = "SIS-Status")]
        public bool SISStatus { get; set; }

        /// <summary>
        /// Timestamp SIS-Interface-Status
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "SIS-Status seit"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime SISTimestamp { get; set; }

        /// <summary>
        /// TLS wird verlangt
        /// </summary>
        [Display(Name = "TLS-Authentifikation")]
        public bool TLSMandatory { get; set; }

        /// <summary>
        /// Client-Authentifikation wird verlangt
        /// </summary>
        [Display(Name = "Client-Authentifikation")]
        public bool ClientAutMandatory { get; set; } = false;

        /// <summary>
        /// Modus der Client-Authentifikation
        /// </summary>
        [Display(Name = "Modus Client-Authentifikation")]
        public string? ClientAutModus { get; set; }

        /// <summary>
        /// Client-Zustelldienstprotokoll des Konnektors
        /// </summary>
        [Display(Name = "SDS-Protokoll")]
        public string? HttpSDS { get; set; }

        /// <summary>
        /// Konnektorzertifikat
        /// </summary>
        [Display(Name = "Konnektorzertifikat")]
        public string? KonnektorCert { get; set; }

        /// <summary>
        /// Unlike the neighbouring properties, these two carry neither a doc comment nor [Display].
        /// Views label them with the property names Benutzer and Passwort.
        /// </summary>
        public string? Benutzer { get; set; }
        /// <summary>
        /// Stored as a plain nullable string next to Benutzer. Neither value is required for model
        /// validation.
        /// </summary>
        public string? Passwort { get; set; }

        /// <summary>
        /// Beschreibung
        /// </summary>
        [Display(Name = "Beschreibung")]
        public string? Beschreibung { get; set; }
    }

    /// <summary>
    /// Kontext
    /// </summary>
    public class KonnektorKontext
    {
        /// <summary>
        /// Id des Kontext
        /// </summary>
        [Key]
        public int KonnektorKontextId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        [ForeignKey(nameof(Konnektor))]
        public int KonnektorId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        [Display(Name = "Konnektor")]
        public Konnektor? Konnektor { get; set; }

        /// <summary>
        /// Mandant des VPN Konnektors
        /// </summary>
        [Required(ErrorMessage = "Geben Sie die konfigurierte MandantId des Konnektors ein.")]
        [Display(Name = "Kontext Mandant")]
        public string? MandantId { get; set; }
        /// <summary>
        /// Unlike MandantId, this has no [Required], so model validation accepts null or empty
        /// here.
        /// </summary>
        public string? MandantInternalId { get; set; }

        /// <summary>
        /// Clientsystem des VPN Konnektors
        /// </summary>
        [Required(ErrorMessage = "Geben Sie das konfigurierte Clientsystem des Konnektors ein.")]
        [Display(Name = "Kontext Clientsystem")]
        public string? ClientSystemId { get; set; }
        /// <summary>
        /// Not validated, unlike ClientSystemId above. It may stay null while ClientSystemId is
        /// set.
        /// </summary>
        public string? ClientSystemInternalId { get; set; }

        /// <summary>
        /// Arbeitsplatz des VPN Konnektors
        /// </summary>
        [Required(ErrorMessage = "Geben Sie den konfigurierten Arbeitsplatz des Konnektors oder 0 ein.")]
        [Display(Name = "Kontext Arbeitsplatz")]
        public string? WorkplaceId { get; set; }
        /// <summary>
        /// The [Required] on WorkplaceId rejects null, empty and whitespace-only strings, which is
        /// why its message asks for 0 when no workplace applies. This internal id has no such
        /// check.
        /// </summary>
        public string? WorkplaceInternalId { get; set; }

    }

    /// <summary>
    /// Kontext view
    /// </summary>
    public class KonnektorKontextView
    {
        /// <summary>
        /// Same id fields as KonnektorKontext, but without the key, the Konnektor link and any
        /// [Required]. Binding to this type therefore does not flag missing ids.
        /// </summary>
        public string? MandantId { get; set; }

        /// <summary>
        /// Mandant des VPN Konnektors
        /// </summary>
        public string? MandantInternalId { get; set; }

        /// <summary>
        /// Clientsystem des VPN Konnektors
        /// </summary>
        public string? ClientSystemId { get; set; }
        /// <summary>
        /// Carries no validation attribute, so it may be null while ClientSystemId is set.
        /// </summary>
        public string? ClientSystemInternalId { get; set; }

        /// <summary>
        /// Arbeitsplatz des VPN Konnektors
        /// </summary>
        public string? WorkplaceId { get; set; }
        /// <summary>
        /// No [Required] here, unlike WorkplaceId in KonnektorKontext, so a view model may omit the
        /// 0 placeholder.
        /// </summary>
        public string? WorkplaceInternalId { get; set; }
    }

    /// <summary>
    /// Konnektor
    /// </summary>
    public class KonnektorClientConnection
    {
        /// <summary>
        /// Konnektor client connection, 
        /// </summary>
        [Key]
        public int KonnektorClientConnectionId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        [ForeignKey(nameof(Konnektor))]
        public int KonnektorId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        [Display(Name = "Konnektor")]
        public Konnektor? Konnektor { get; set; }

        /// <summary>
        /// Clientsystem des VPN Konnektors
        /// </summary>
        [Display(Name = "Kontext Clientsystem")]
        public string? ClientSystemId { get; set; }

        /// <summary>
        /// Client-Zertifikat
        /// </summary>
        [Display(Name = "Client-Zertifikat")]
        public string? ClientCert { get; set; }

        /// <summary>
        /// Client User
        /// </summary>
        [Display(Name = "Client User")]
        public string? ClientUser { get; set; }

        /// <summary>
        /// Client Passwort
        /// </summary>
        [Display(Name = "Client Passwort")]
        public string? ClientPasswort { get; set; }
    }

    /// <summary>
    /// Konnektor ProduktInfo
    /// </summary>
    public class KonnektorProduktInfo
    {
        /// <summary>
        /// Konnektor Produkt-Info, 
        /// </summary>
        [Key]
        public int KonnektorProduktInfoId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        [ForeignKey(nameof(Konnektor))]
        public int KonnektorId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        public Konnektor? Konnektor { get; set; }

        /// <summary>
        /// Erzeugungszeitpunkt der ProduktInfo in der PKI-Datenbank
        /// </summary>
        [DataType(DataType.DateTime), Display(Name = "Informationsdatum"), DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
        public DateTime InformationDate { get; set; }

        /// <summary>
        /// Konnektor Produkttyp
        /// </summary>
        [Display(Name = "Produkttyp")]
        public string? ProductType { get; set; }

        /// <summary>
        /// Konnektor Produkttypversion
        /// </summary>
        [Display(Name = "Produkttypversion")]
        public string? ProductTypeVersion { get; set; }

        /// <summary>
        /// Konnektor Hersteller-Id
        /// </summary>
        [Display(Name = "Hersteller-Id")]
        public string? ProductVendorID { get; set; }

        /// <summary>
        /// Konnektor ProduktCode
        /// </summary>
        [Display(Name = "Produkt-Code")]
        public string? ProductCode { get; set; }

        /// <summary>
        /// Konnektor Produktversion
        /// </summary>
        [Display(Name = "Produktversion")]
        public string? ProductVersion { get; set; }

        /// <summary>
        /// Konnektor Hersteller Name
        /// </summary>
        [Display(Name = "Herstellername")]
        public string? ProductVendorName { get; set; }

        /// <summary>
        /// Konnektor Produktname
        /// </summary>
        [Display(Name = "Produktname")]
        public string? ProductName { get; set; }
    }

    /// <summary>
    /// Konnektor Services
    /// </summary>
    public class KonnektorServiceInfo
    {
        /// <summary>
        ///  Konnektor service info Id
        /// </summary>
        [Key]
        public int KonnektorServiceInfoId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        [ForeignKey(nameof(Konnektor))]
        public int KonnektorId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        public Konnektor? Konnektor { get; set; }

        /// <summary>
        ///  Konnektor 
        /// </summary>
        public string? Abstract { get; set; }

        /// <summary>
        /// Konnektor 
        /// </summary>
        public string? ServiceName { get; set; }
    }

    /// <summary>
    /// Konnektor ServiceVersion
    /// </summary>
    public class KonnektorServiceVersion
    {
        /// <summary>
        ///  Konnektor service version id
        /// </summary>
        [Key]
        public int KonnektorServiceVersionId { get; set; }


        /// <summary>
        /// Konnektor service info
        /// </summary>
        [ForeignKey(nameof(KonnektorServiceInfo))]
        public int KonnektorServiceInfoId { get; set; }


        /// <summary>
        /// Konnektor service info
        /// </summary>
        public KonnektorServiceInfo? KonnektorServiceInfo { get; set; }

        /// <summary>
        /// Konnektor 
        /// </summary>
        public string? Abstract { get; set; }

        /// <summary>
        /// Konnektor 
        /// </summary>
        public string? Endpoint { get; set; }
        /// <summary>
        /// A separate string next to Endpoint. Neither is required, so a version may carry either
        /// one, both, or none.
        /// </summary>
        public string? EndpointTLS { get; set; }

        /// <summary>
        /// Konnektor 
        /// </summary>
        public string? WSDL { get; set; }

        /// <summary>
        /// Konnektor 
        /// </summary>
        public string? TargetNamespace { get; set; }

        /// <summary>
        /// Konnektor 
        /// </summary>
        public string? Version { get; set; }
    }

    /// <summary>
    /// Groups one service with its versions for a detail page. This class is not mapped with keys
    /// itself.
    /// </summary>
    public class KonnektorDetailService
    {
        /// <summary>
        /// Each KonnektorServiceVersion points to its service through KonnektorServiceInfoId.
        /// Nothing here checks that the listed versions share this service's id.
        /// </summary>
        public KonnektorServiceInfo? KonnektorServiceInfo { get; set; }

        /// <summary>
        /// Nullable list with a singular name. Null and empty both mean no versions are shown.
        /// </summary>
        public List<KonnektorServiceVersion>? KonnektorServiceVersion { get; set; }
    }

    /// <summary>
    /// Suchergebnis 
    /// </summary>
    public class KonnektorFoundInfo
    {
        /// <summary>
        /// Konnektor Name
        /// </summary>
        [Display(Name = "Konnektorname")]
        public string? Konnektorname { get; set; }

        /// <summary>
        /// IP-Adresse des Konnektors
        /// </summary>
        [Required(ErrorMessage = "Geben Sie die IP-Adresse des Konnektors ein.")]
        [Display(Name = "IP-Adresse")]
        public string? IPAddress { get; set; }

        /// <summary>
        /// Konnektor Hersteller-Id
        /// </summary>
        [Display(Name = "Hersteller-Id")]
        public string? ProductVendorID { get; set; }

        /// <summary>
        /// Konnektor Hersteller Name
        /// </summary>
        [Display(Name = "Herstellername")]
        public string? ProductVendorName { get; set; }

        /// <summary>
        /// Konnektor Produktname
        /// </summary>
        [Display(Name = "Produktname")]
        public string? ProductName { get; set; }
    }

    /// <summary>
    /// Konnektor Zusatzinfo
    /// </summary>
    public class KonnektorAdditionalInfo
    {
        /// <summary>
        /// Konnektor Zusatzinfo Id
        /// </summary>
        [Key]
        public int ZusatzinfoId { get; set; }

        /// <summary>
        /// Bezeichnung 
        /// </summary>
        [Display(Name = "Bezeichnung")]
        public string? subject { get; set; }

        /// <summary>
        /// Wert
        /// </summary>
        [Display(Name = "Wert")]
        public string? content { get; set; }

        /// <summary>
        /// Konnektor Id
        /// </summary>
        [ForeignKey(nameof(Konnektor))]
        [Display(Name = "Konnektor")]
        public int KonnektorId { get; set; }

        /// <summary>
        /// Konnektor
        /// </summary>
        public virtual Konnektor? Konnektor { get; set; }
    }

    /// <summary>
    /// Konnektor view
    /// </summary>
    public class KonnektorView
    {
        /// <summary>
        /// Konnektor
        /// </summary>
        public Konnektor? Konnektor { get; set; }

        /// <summary>
        /// Zusätzliche Info
        /// </summary>
        [Display(Name = "Zusätzliche Info")]
        public List<KonnektorAdditionalInfo>? AdditionalInfos { get; set; }

        /// <summary>
        /// Gruppe lives in TerminalManagementsystem.Models, which this file does not import, hence
        /// the fully qualified name.
        /// </summary>
        [Display(Name = "Gruppen")]
        public List<TerminalManagementsystem.Models.Gruppe>? Gruppen { get; set; }

        /// <summary>
        /// Konnektor itself has no vendor field; the vendor id is held in KonnektorProduktInfo. It
        /// is therefore carried here separately for the view.
        /// </summary>
        public string? ProductVendorID { get; set; }
    }

    /// <summary>
    /// LogInfo der Konnektoren
    /// </summary>
    public class KonnektorLog
    {
        /// <summary>
        /// Schweregrad
        /// </summary>
        public string? Severity { get; set; }

        /// <summary>
        /// Zeitstempel wann der Eintrag gemacht wurde
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Typ des Eintrags
        /// </summary>
        public string? Logtype { get; set; }

        /// <summary>
        /// Fehlercode
        /// </summary>
        public int Errorcode { get; set; }

        /// <summary>
        /// Topic
        /// </summary>
        [Display(Name = "Topic")]
        public string? Text { get; set; }

        /// <summary>
        /// Paramater
        /// </summary>
        public string? Parameter { get; set; }
    }

    /// <summary>
    /// One route of a Konnektor routing table as read from JSON. Both fields are nullable, so a
    /// missing key leaves the value null instead of failing.
    /// </summary>
    public class KonnektorRoutingTableEntry
    {
        /// <summary>
        /// The fixed JSON name overrides any naming policy. System.Text.Json matches
        /// case-sensitively by default, so input must use "network" exactly unless the options
        /// relax this.
        /// </summary>
        [JsonPropertyName("network")]
        public string? Network { get; set; }

        /// <summary>
        /// Same rule as Network: the key must be "nextHop" with this casing under default options.
        /// </summary>
        [JsonPropertyName("nextHop")]
        public string? NextHop { get; set; }
    }

    /// <summary>
    /// Log line kept as text. Timestamp is a string, not a DateTime, so it is shown as received,
    /// and any sorting on it is by characters, not by time.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// Has neither [Key] nor [Display]. Views show the property name LfdNr as its label.
        /// </summary>
        public int LfdNr { get; set; }

        /// <summary>
        /// Zeitstempel des Logeintrags
        /// </summary>
        [Display(Name = "Zeitstempel")]
        public string? Timestamp { get; set; }

        /// <summary>
        /// Loglevel
        /// </summary>
        [Display(Name = "Loglevel")]
        public string? Loglevel { get; set; }

        /// <summary>
        /// Typ
        /// </summary>
        [Display(Name = "Typ")]
        public string? Type { get; set; }

        /// <summary>
        /// Loginformation
        /// </summary>
        [Display(Name = "Nachricht")]
        public string? Message { get; set; }
    }

}
