/*
 * Declares plain data classes with no methods, in three groups. First come request and response
 * shapes for a card terminal's interface (the CTAPI classes): VPN, WireGuard and MSCHAP settings,
 * pairing, websocket messages, statistics, device status and card data. Then come dashboard view
 * models that gather counts for one overview page. Last come Entity Framework entities and views
 * for events, their scheduled actions, history and reports, plus groups with join tables linking
 * card terminals and Konnektoren to groups. All behaviour is carried by attributes: [Display]
 * supplies the German UI labels, [Required]/[Range] drive validation, and [Key], [ForeignKey],
 * [Index] and [NotMapped] shape the database mapping.
 */
using System;
using System.Collections.Generic;
using BRIRENEX.Konnektor.Models;
using Npgsql;
using Microsoft.EntityFrameworkCore;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace TerminalManagementsystem.Models
{
	/// <summary>
	/// Holds both the tunnel settings used by the vpnStatus side (server address, CA certificate,
	/// dpd timings, remote id, CRL URI, encap) and the WireGuard peer settings, next to an error
	/// string. Every member is nullable, so an unset value stays null and can be told apart from
	/// false or 0.
	/// </summary>
	public class CTAPIGetVpnConfigurationResponse
	{
		public string? error { get; set; }

		public string? useVpn { get; set; }

		/// <summary>
		/// The German text in [Display] is the label that views show for this property; changing it
		/// changes the UI, not the data.
		/// </summary>
		[Display(Name = "SICCT lokal erreichbar")]
		public bool? sicctinterfaceLocal { get; set; }

		[Display(Name = "Remote lokal erreichbar")]
		public bool? webinterfaceAlwaysOn { get; set; }

		public string? serverIpAddress { get; set; }

		public string? caCert { get; set; }

		public int? dpdDelay { get; set; }

		public int? dpdTimeout { get; set; }

		public string? localBypassRoutes { get; set; }

		public string? remoteId { get; set; }

		public string? crlUri { get; set; }

		public string? encap { get; set; }

		public string? wireguardPeerAddress { get; set; }

		public string? wireguardPeerPublicKey { get; set; }

		public int? wireguardPersistentKeepaliveInterval { get; set; }

		public string? wireguardAllowedIps { get; set; }

		public string? wireguardClientIp { get; set; }

		public string? wireguardDnsIps { get; set; }

		public int? wireguardMtuSize { get; set; }
	}

	/// <summary>
	/// Mirrors the fields of CTAPIGetVpnConfigurationResponse without error, and adds
	/// wireguardInterfaceIndex, which the get response does not carry.
	/// </summary>
	public class CTAPISetVpnConfigurationRequest
	{
		public string? useVpn { get; set; }
		public int? wireguardInterfaceIndex { get; set; }

		public string? serverIpAddress { get; set; }

		public string? caCert { get; set; }

		public int? dpdDelay { get; set; }

		public int? dpdTimeout { get; set; }

		public string? localBypassRoutes { get; set; }

		public string? remoteId { get; set; }

		public string? crlUri { get; set; }

		public string? encap { get; set; }

		public string? wireguardPeerAddress { get; set; }

		public string? wireguardPeerPublicKey { get; set; }

		public int? wireguardPersistentKeepaliveInterval { get; set; }

		public string? wireguardAllowedIps { get; set; }

		public string? wireguardClientIp { get; set; }

		public string? wireguardDnsIps { get; set; }

		public int? wireguardMtuSize { get; set; }
		public bool? webinterfaceAlwaysOn { get; set; }

		public bool? sicctinterfaceLocal { get; set; }

	}

	/// <summary>
	/// Carries mschapPassword, while CTAPIGetVpnMschapConfigurationResponse has no password member,
	/// so the password can be sent but never comes back through these models.
	/// </summary>
	public class CTAPISetVpnMschapConfigurationRequest
	{
		public string? mschapUsername { get; set; }

		public string? mschapPassword { get; set; }

		public string? mschapClientIdType { get; set; }

		public string? mschapClientIdText { get; set; }
	}

	public class CTAPISetVpnMschapConfigurationResponse
	{
		public string? error { get; set; }
	}

	/// <summary>
	/// Error plus username and client-id fields; the password sent by the set request has no
	/// counterpart here.
	/// </summary>
	public class CTAPIGetVpnMschapConfigurationResponse
	{
		public string? error { get; set; }

		public string? mschapUsername { get; set; }

		public string? mschapClientIdType { get; set; }

		public string? mschapClientIdText { get; set; }
	}

	/// <summary>
	/// index is a non-nullable int, so an entry that never had it set reads as 0 rather than null,
	/// unlike the nullable ints of the other CTAPI classes.
	/// </summary>
	public class CTAPIMultiWireguardConfiguration
	{
		[Display(Name = "Konfiguration Status")]
		public string? status { get; set; }
		[Display(Name = "Konfifigurationsindex")]
		public int index { get; set; }
		[Display(Name = "Konfigurationsname")]
		public string? name { get; set; }
		[Display(Name = "Konfiguration")]
		public string? config { get; set; }
	}

	/// <summary>
	/// configuration may be null as well as empty, so callers need both checks before iterating.
	/// </summary>
	public class CTAPIMultiWireguardConfigurationResponse
	{
		public string? error { get; set; }

		public List<CTAPIMultiWireguardConfiguration>? configuration { get; set; }
	}

	public class CTAPISetPairingResponse
	{
		public string? error { get; set; }

	}

	/// <summary>
	/// timeout is a non-nullable int, so it defaults to 0 when not assigned; its unit is not fixed
	/// by this class.
	/// </summary>
	public class CTAPIWsOutputRequest
	{
		public string? messageType { get; set; }
		public string? message { get; set; }
		public int timeout { get; set; }
		public string? requestId { get; set; }
	}

	/// <summary>
	/// Has a requestId of the same name and type as CTAPIWsOutputRequest, next to error and reason
	/// strings.
	/// </summary>
	public class CTAPIWsNotify
	{
		public string? error { get; set; }
		public string? reason { get; set; }

		public string? requestId { get; set; }
	}

	/// <summary>
	/// Four per-slot insertion counters, then connection-break counts split by side (Konnektor or
	/// terminal) and by span (since restart versus total), as the labels state.
	/// </summary>
	public class CTAPIGetStatisticsResponse
	{
		public string? error { get; set; }
		[Display(Name = "Anzahl Steckzyklen Slot 1")]
		public int? cardInsertionCounterSlot1 { get; set; }

		[Display(Name = "Anzahl Steckzyklen Slot 2")]
		public int? cardInsertionCounterSlot2 { get; set; }

		[Display(Name = "Anzahl Steckzyklen Slot 3")]
		public int? cardInsertionCounterSlot3 { get; set; }

		[Display(Name = "Anzahl Steckzyklen Slot 4")]
		public int? cardInsertionCounterSlot4 { get; set; }

		[Display(Name = "Verbindungsabbrüche durch Konnektor seit Neustart")]
		public int? sicctConnBreaksKonnektor { get; set; }

		[Display(Name = "Verbindungsabbrüche durch Konnektor gesamt")]
		public int? sicctConnBreaksKonnektorTotal { get; set; }

		[Display(Name = "Verbindungsabbrüche durch Terminal seit Neustart")]
		public int? sicctConnBreaksDevice { get; set; }

		[Display(Name = "Verbindungsabbrüche durch Terminal gesamt")]
		public int? sicctConnBreaksDeviceTotal { get; set; }
	}

	/// <summary>
	/// Every value arrives as text or a nullable flag; expiration dates are strings and are not
	/// parsed into DateTime here. The two gSMC-KT dates are told apart only by their labels, RSA
	/// for the AUT field and ECC for AUT2.
	/// </summary>
	public class CTAPIGetDeviceStatusResponse
	{
		public string? error { get; set; }

		[Display(Name = "Gerätename")]
		public string? deviceName { get; set; }

		[Display(Name = "Seriennummer")]
		public string? deviceSerialNumber { get; set; }

		[Display(Name = "Firmware Version")]
		public string? fwVersion { get; set; }

		[Display(Name = "Hardware Version")]
		public string? hwVersion { get; set; }

		[Display(Name = "Lokale IP-Adresse")]
		public string? ipAddress { get; set; }

		[Display(Name = "Lokale MAC Adresse")]
		public string? macAddress { get; set; }

		[Display(Name = "SICCT Verbindungsstatus")]
		public string? sicctConnectionStatus { get; set; }

		[Display(Name = "SICCT IP Adresse")]
		public string? sicctClientIp { get; set; }

		[Display(Name = "Konnektor Status")]
		public bool? sicctPeerConnected { get; set; }

		[Display(Name = "Konnektor IP Addresse")]
		public string? lastSicctPeerIp { get; set; }

		[Display(Name = "IPSEC Status")]
		public string? vpnStatus { get; set; }

		[Display(Name = "WireGuard Status")]
		public string? wireguardStatus { get; set; }

		/// <summary>
		/// One string per WireGuard configuration; the list may be null.
		/// </summary>
		[Display(Name = "Multi WireGuard Status")]
		public List<string>? multiWireguardStatus { get; set; }

		[Display(Name = "Aktive TSL Umgebung")]
		public string? environment { get; set; }

		[Display(Name = "TSL Version")]
		public string? environmentVersion { get; set; }

		[Display(Name = "Personalisierungs-Status")]
		public string? smcktPersonalization { get; set; }

		[Display(Name = "Ablaufdatum gSMC-KT RSA")]
		public string? smcktExpirationDateAUT { get; set; }

		[Display(Name = "Ablaufdatum gSMC-KT ECC")]
		public string? smcktExpirationDateAUT2 { get; set; }
	}

	/// <summary>
	/// attemptsRemaining is non-nullable, so a card entry without that value reads as 0 remaining
	/// attempts.
	/// </summary>
	public class CTAPISmcbCardData
	{
		[Display(Name = "Slot")]
		public string? slot { get; set; }

		[Display(Name = "ICCSN")]
		public string? iccsn { get; set; }

		[Display(Name = "PIN-Status")]
		public string? pinStatus { get; set; }

		[Display(Name = "Verbleibende Versuche")]
		public int attemptsRemaining { get; set; }
	}

	/// <summary>
	/// Unlike the other response classes it has no error member; the list itself may be null.
	/// </summary>
	public class CTAPIGetSmcbStatusResponse
	{
		public List<CTAPISmcbCardData>? smcbCardData { get; set; }
	}

	public class CTAPIGetEgkDataResponse
	{
		public string? error { get; set; }

		public string? cardType { get; set; }

		public string? pd { get; set; }

		public string? vd { get; set; }
	}

    /// <summary>
    /// View model that collects all figures for the dashboard page in one object. Several counters
    /// are public fields rather than properties, so tools that only look at properties, such as
    /// model binding, skip them, while Razor views read both.
    /// </summary>
    public class Dashboard
    {
        public int AnzVerbundenerKTs;
        public int AnzNichtVerbundenerKTs;
        /// <summary>
        /// Non-nullable string with no initializer, so it is null until the building code assigns
        /// it.
        /// </summary>
        public string DurchschnittErreichbarkeit;
        public List<string>? BerechtigteMandanten { get; set; }
        public int GesamtanzahlKTs;
        public Dictionary<string, int>? KonnektorenAnzahlZuGruppen;
        public int AnzahlKonnektorGruppen;
        public List<subnetSpec>? SubnetzUebersicht { get; set; }
        public Dictionary<string, int>? MandantenDetails { get; set; }
        public Dictionary<string, int>? herstellerCounts { get; set; }
        public Dictionary<string, int>? KartenterminalsAnzahlZuGruppen;
        public int AnzahlKartenterminalGruppen;
        public int AnzVerbundenerKTsImBoarding;
        public int AnzNichtVerbundenerKTsImBoarding;
        public int AnzahlKTsNichtImportierter;
        public int AnzahlKTsImportierter;

        public Dictionary<string, int>? ZustatzInfosUebersicht { get; set; }
        public List<Ereignisgesamtbericht>? GesamtBerichte { get; set; }

        /// <summary>
        /// List of strings kept beside the widget data; DashboardOrder stores a per-user Order
        /// string, and how the two are linked is done outside these classes.
        /// </summary>
        public List<string>? DashBoardSequence { get; set; }

        public Dictionary<string, int>? LogsBenutzer { get; set; }
        public int GesamtanzahlLogs { get; set; }

        public List<SkriptDashboard>? Skripts { get; set; }

        public List<KonnektorDashboard>? Konnektoren { get; set; }

        public List<KonnektorRessourcenDashboard>? KonnektorRessourcen { get; set; }

        public List<KartenVerwaltetDashboard>? Karten { get; set; }

        public int AnzahlDerSubnets;

        public bool ProxyActive { get; set; }

        public int AnzahlAktiverProxyKts { get; set; }

        public int AnzahlInaktiverProxyKts { get; set; }

        public int AnzahlVerbundenerProxyKts { get; set; }

        public int AnzahlNichtVerbundenerProxyKts { get; set; }

        public Dictionary<string, int>? Konnektorproxys { get; set; }

        public List<WireGuardDashboard> WireGuardVerbindungen { get; set; }
    }

    /// <summary>
    /// Stored entity with one Order string per row and a Benutzer string; nothing here makes
    /// Benutzer unique.
    /// </summary>
    public class DashboardOrder
    {
        [Key]
        public int DashboardOrderId { get; set; }
        public string? Benutzer { get; set; }
        public string? Order { get; set; }
    }

    /// <summary>
    /// Per-Konnektor summary: its label, a count, and three reachability flags (LAN, TI, SIS) that
    /// each default to false.
    /// </summary>
    public class KonnektorDashboard
    {
        public string Bezeichnung { get; set; }

        public int AnzKtxte { get; set; }

        public bool LAN { get; set; }

        public bool TI { get; set; }

        public bool SIS { get; set; }

        // Bezeichnung, Anzahl
        public List<(string, int)>? Betriebszustand { get; set; }
    }

    /// <summary>
    /// Per-Konnektor resource counts: connected and unconnected card terminals, SMC-B and HBA
    /// cards.
    /// </summary>
    public class KonnektorRessourcenDashboard
    {
        public string Bezeichnung { get; set; }

        public int AnzKTsVerbunden { get; set; }

        public int AnzKTsNVerbunden { get; set; }

        public int AnzSMCBs { get; set; }

        public int AnzHBAs { get; set; }
    }

    /// <summary>
    /// Per card type, a total and three counts labelled not verified, expiring and expired; nothing
    /// here requires them to add up to the total.
    /// </summary>
    public class KartenVerwaltetDashboard
    {
        public string CardType { get; set; }

        public int AnzGesamt { get; set; }

        public int AnzNVerifiziert { get; set; }

        public int AnzInAblauf { get; set; }

        public int AnzAbgelaufen { get; set; }
    }

    /// <summary>
    /// One row per WireGuard interface with peer counts; AktivSeit is nullable, so an interface
    /// that is not active can leave it empty.
    /// </summary>
    public class WireGuardDashboard
    {
        public string Schnittstelle { get; set; }

        public int AnzKartenterminalPeers { get; set; }

        public int AnzBelegterKartenterminalPeers { get; set; }

        public bool Aktiv { get; set; }

        public DateTime? AktivSeit { get; set; }
    }

    /// <summary>
    /// Script summary; both run times are nullable, so a script that has never run or has no next
    /// run shows none.
    /// </summary>
    public class SkriptDashboard
    {
        public string Name { get; set; }

        public int AnzBricks { get; set; }

        public DateTime? LetzteAusführung { get; set; }

        public DateTime? NaechsteAusführung { get; set; }
    }

    /// <summary>
    /// Das Modell stellt ein Ereignistyp dar. Die Beschreibung gibt Hilfestellung zur Funktionalität des Ereignistyps.
    /// </summary>
    public class Ereignis
    {
        /// <summary>
        /// Primary key; Ereignisaktion and Ereignisparameter point here through EreignisId.
        /// </summary>
        [Key]
        public int EreignisId { get; set; }
        [Required(ErrorMessage = "Bitte geben Sie einen Ereignisnamen ein.")]
        public string? Ereignisname { get; set; }
        public string? Beschreibung { get; set; }
        public string? Typ { get; set; }
    }

    /// <summary>
    /// Das Modell stellt eine Ereigsniaktion dar
    /// </summary>
    public class Ereignisaktion
    {
        [Key]
        public int EreignisaktionId { get; set; }
        /// <summary>
        /// [ForeignKey("Ereignis")] on the id property names the navigation below, tying both to
        /// one relation.
        /// </summary>
        [ForeignKey("Ereignis")]
        public int EreignisId { get; set; }
        public virtual Ereignis? Ereignis { get; set; }

        /// <summary>
        /// MandantId is a non-nullable int, so Entity Framework treats the Mandant relation as
        /// required.
        /// </summary>
        [ForeignKey("Mandant")]
        public int MandantId { get; set; }
        public virtual Mandant? Mandant { get; set; }

        [Required(ErrorMessage = "Bitte geben Sie einen Aktionsnamen ein.")]
        public string? Aktionsname { get; set; }

        /// <summary>
        /// Same pattern for the group: an action always points at one Gruppe row.
        /// </summary>
        [ForeignKey("Gruppe")]
        [Display(Name = "Gruppe")]
        public int GruppeId { get; set; }
        public virtual Gruppe? Gruppe { get; set; }

        /// <summary>
        /// The DisplayFormat uses TimeSpan custom format, where the colon must be escaped as \: and
        /// hh is the hour part, so 8 hours 5 minutes shows as 08:05. Nothing in the model requires
        /// the start to come before the end.
        /// </summary>
        [Required(ErrorMessage = "Bitte geben Sie die Startzeit für das tägliche Zeitfenster ein.")]
        [Display(Name = "Startzeit")]
        [DisplayFormat(DataFormatString = @"{0:hh\:mm}")]
        [DataType(DataType.Time)]
        public TimeSpan WindowOfDayStart { get; set; }

        [Required(ErrorMessage = "Bitte geben Sie die Endzeit for das tägliche Zetfenster ein.")]
        [Display(Name = "Endzeit")]
        [DisplayFormat(DataFormatString = @"{0:hh\:mm}")]
        [DataType(DataType.Time)]
        public TimeSpan WindowOfDayEnd { get; set; }

        /// <summary>
        /// Range starts at 1, so a period of 0 minutes fails validation here, while the warning
        /// period below accepts 0.
        /// </summary>
        [Required(ErrorMessage = "Bitte geben Sie die Ausführungsfrequenz in Minuten ein.")]
        [Range(1, Int32.MaxValue, ErrorMessage = "Bitte geben Sie nur positive ganze Zahlen ein.")]
        [Display(Name = "Ausführungsperiode (min)")]
        public int ExecutionPeriodInMin { get; set; }

        /// <summary>
        /// Nullable, so a null fails [Required], and the range check applies only once a value is
        /// present.
        /// </summary>
        [Required(ErrorMessage = "Bitte geben Sie die Warnungsfrequenz in Minuten ein.")]
        [Range(0, Int32.MaxValue, ErrorMessage = "Bitte geben Sie nur positive ganze Zahlen ein. Wenn Sie 0 eingeben, dann entspricht die Warnungsperiode der Ausführungsperiode.")]
        [Display(Name = "Warnungsperiode (min)")]
        public int? WarningPeriodInMin { get; set; }

        /// <summary>
        /// Stored as one string; the layout of the days in it is set by the code that writes it.
        /// </summary>
        [Display(Name = "Aktive Tage")]
        public string? DaysOfWeek { get; set; }

        /// <summary>
        /// The DisplayFormat shows day.month.year with 24-hour time; AllowEmptyStrings has no
        /// effect on a DateTime.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Bitte geben Sie die nächste Ausführungszeit ein.")]
        [Display(Name = "Nächste Ausführung")]
        [DisplayFormat(DataFormatString = @"{0:dd.MM.yyyy HH:mm}")]
        [DataType(DataType.DateTime)]
        public DateTime NextExecution { get; set; }

        /// <summary>
        /// The run-time fields below are nullable and stay null until the matching event has
        /// happened; they use the same display format as NextExecution.
        /// </summary>
        [Display(Name = "Letzte Ausführung")]
        [DisplayFormat(DataFormatString = @"{0:dd.MM.yyyy HH:mm}")]
        [DataType(DataType.DateTime)]
        public DateTime? LastExecution { get; set; }

        [Display(Name = "Letzte fehlerhafte Ausführung")]
        [DisplayFormat(DataFormatString = @"{0:dd.MM.yyyy HH:mm}")]
        [DataType(DataType.DateTime)]
        public DateTime? LastExecutionErrorTime { get; set; }

        [Display(Name = "Nächste Warnungsmeldung")]
        [DisplayFormat(DataFormatString = @"{0:dd.MM.yyyy HH:mm}")]
        [DataType(DataType.DateTime)]
        public DateTime? NextWarning { get; set; }

        [Display(Name = "Letzte Warnungsmeldung")]
        [DisplayFormat(DataFormatString = @"{0:dd.MM.yyyy HH:mm}")]
        [DataType(DataType.DateTime)]
        public DateTime? LastWarning { get; set; }

        /// <summary>
        /// All addresses share one string; the separator is decided by the code that reads it.
        /// </summary>
        [Display(Name = "E-Mail-Adressen")]
        public string? Emails { get; set; }

        /// <summary>
        /// Nullable int with no unit fixed in this model.
        /// </summary>
        [Display(Name = "Letzte Ausführungsdauer")]
        public int? LastExecutionDuration { get; set; }

        /// <summary>
        /// Two plain flags that default to false; ForceExecution further down is nullable, so it
        /// can also be unset.
        /// </summary>
        public bool InExecution { get; set; }

        public bool Aktiv { get; set; }

        /// <summary>
        /// Free-text value for the action; the parameter definitions for an Ereignis are kept in
        /// Ereignisparameter.
        /// </summary>
        [Display(Name = "Parameterwert")]
        public string? Parameterwert { get; set; }

        public bool? ForceExecution { get; set; }
    }

    /// <summary>
    /// Das Modell stellt ein unindividuellen Ereignis dar, das hilft, die gesamte Typ des Ereignisses rauszukriegen.
    /// </summary>
    public class Ereignishistorie
    {
        /// <summary>
        /// One stored result row pointing at its Ereignisaktion, with an error status string, a
        /// timestamp and the raw result as JSON text.
        /// </summary>
        [Key]
        public int EreignishistorieId { get; set; }

        [ForeignKey("Ereignisaktion")]
        public int EreignisaktionId { get; set; } 
        public virtual Ereignisaktion? Ereignisaktion { get; set; }

        public String? Fehlerstatus { get; set; }

        public DateTime Timestamp { get; set; }
        [Display(Name = "Ereigniserebnis in Json")]
        public String? EreignisergebnisInJson{ get; set; }
    }

    /// <summary>
    /// Das Modell beschreibt ein beliebige Ereignisparameter, der bei der Ausführung einer Ereigsanweisung benötigt wird.
    /// </summary>
    public class Ereignisparameter
    {
        /// <summary>
        /// Describes a parameter of an Ereignis: its name, type as a string, default value and two
        /// descriptions, the short one labelled as the parameter itself.
        /// </summary>
        [Key]
        public int EreignisparameterId { get; set; }
   
        [ForeignKey("Ereignis")]
        public int EreignisId { get; set; }
        public virtual Ereignis? Ereignis { get; set; }

        public string? Parametername { get; set; }
        public string? Parametertyp { get; set; }
        [Display(Name = "Default")]
        public string? Parameterdefault { get; set; }
        public string? Beschreibung { get; set; }
        [Display(Name = "Parameter")]
        public string? KurzeBeschreibung { get; set; }
    }
    
    /// <summary>
    /// Das Modell hilft um zusammenfassende Zustandsmeldungen anzuzeigen.
    /// </summary>
    public class Ereignisgesamtbericht
    {
        /// <summary>
        /// Stored summary row covering a time span for one action, with total and failed action
        /// counts.
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The key property is named EreignisaktionRefId, which does not follow the naming
        /// convention, so the attribute naming the navigation is what links it to Ereignisaktion.
        /// </summary>
        [ForeignKey("Ereignisaktion")]
        public int EreignisaktionRefId { get; set; } 
        public Ereignisaktion? Ereignisaktion { get; set; }

        [DisplayFormat(DataFormatString = @"{0:dd.MM.yyyy HH:mm}")]
        [DataType(DataType.DateTime)]
        [Display(Name = "Zeit von")]
        public DateTime ZeitVon { get; set; }

        [DisplayFormat(DataFormatString = @"{0:dd.MM.yyyy HH:mm}")]
        [DataType(DataType.DateTime)]
        [Display(Name = "Zeit bis")]
        public DateTime ZeitBis { get; set; }

        [Display(Name = "Aktionen")]
        public int AnzahlAktionen { get; set; }

        [Display(Name = "Fehlerhafte Aktionen")]
        public int AnzahlAktionenNOK { get; set; }

        /// <summary>
        /// [NotMapped] keeps this out of the table, so it is empty after loading from the database
        /// until code fills it.
        /// </summary>
        [Display(Name = "Aktive Tage")]
        [NotMapped]
        public virtual string AktiveTage { get; set; }
    }

    /// <summary>
    /// Unmapped pairing of one action with its history list for a detail page; it has no key.
    /// </summary>
    public class EreignisDetail
    {
        public Ereignisaktion? Ereignisaktion { get; set; }

        public List<Ereignishistorie>? Ereignishistorie { get; set; }
    }

    /// <summary>
    /// Das Modell stellt eine Ereignis dar. Wird benötigt um eine HTML-seite zur Verfügung zu stellen.
    /// </summary>
    public class EreignisUnterbericht
    {
        /// <summary>
        /// One line of a report: when it happened and a result text, with the parsed result held
        /// separately in JsonResult.
        /// </summary>
        [Display(Name = "Zeit des Ereignisses")]
        public DateTime Zeitpunkt { get; set; }

        [Display(Name = "Ergebnis")]
        public string? Result { get; set; }

        // Verweist auf die eigentliche Klasse für das individuelle Ergebnis
        public JSONEventResult? JsonResult { get; set; }
    }


    /// <summary>
    /// Das Modell stellt eine EreignisBericht dar.
    /// </summary>
    public class EreignisBericht
    {
        
        /// <summary>
        /// Report header: it identifies the action, group, parameter and Ereignis, holds Mandant
        /// and Benutzer as plain strings rather than entities, and holds the list of report lines.
        /// </summary>
        public int EreignisaktionId { get; set; }
       
        public string? Titel { get; set; }
       
        public string? Aktionsname { get; set; }
        
        public string? Gruppenname { get; set; }
        
        public string? Parametername { get; set; }
        
        public string? Parameterwert { get; set; }
        
        public string? Beschreibung { get; set; }

        public Ereignis? Ereignis { get; set; }
        public string? Mandant { get; set; }
        public string? Benutzer { get; set; }

        /// <summary>
        /// Creation time and the queried span are non-nullable, so each defaults to
        /// DateTime.MinValue if not set.
        /// </summary>
        [Display(Name = "Bericht erstellt am")]
        public DateTime AktuelleZeit { get; set; }
        [Display(Name = "Ereignisse Zeit von")]
        public DateTime ZeitVon { get; set; }
        [Display(Name = "Zeit bis")]
        public DateTime ZeitBis { get; set; }
        public List<EreignisUnterbericht>? Berichte { get; set; }
    }

    /// <summary>
    /// Das Modell stellt eine Ereignis dar, das individuell dargestell und konfiguriert wird.
    /// </summary>
    public class EreignisMonitor
    {
        /// <summary>
        /// Monitor row wrapping one action with its latest result, a nullable NOK share, an int
        /// Tendenz and a Mandant hierarchy string, all filled outside this class.
        /// </summary>
        public Ereignisaktion? Ereignisaktion { get; set; }
        [Display(Name = "Letztes Ergebnis")]
        public string? LetztesErgebnis { get; set; }
        [Display(Name = "Anteil NOK")]
        public int? AnteilNOK { get; set; }
        public int Tendenz { get; set; }
        public string? Mandantenhierarchie { get; set; }

    }


    /// <summary>
    /// Group entity referenced by Ereignisaktion, KartenterminalGruppe and KonnektorGruppe;
    /// Gruppentyp is a free string.
    /// </summary>
    public class Gruppe
    {
        [Key]
        public int GruppeId { get; set; }
        [Display(Name = "Gruppe")]
        public string? Gruppenname { get; set; }
        public string? Beschreibung { get; set; }
        public string? Gruppentyp {get; set; }
    }

    /// <summary>
    /// The unique composite index lets a terminal join a given group only once: adding GruppeId 3
    /// with KartenterminalId 7 a second time fails when saved. KartenterminalGruppeId becomes the
    /// key by naming convention.
    /// </summary>
    [Index(nameof(GruppeId), nameof(KartenterminalId), IsUnique = true)]
    public class KartenterminalGruppe
    {
        public int KartenterminalGruppeId { get; set; }
        
        [ForeignKey("Kartenterminal")]
        [Display(Name = "Kartenterminal")]
        public int KartenterminalId { get; set; }
        public virtual Kartenterminal? Kartenterminal { get; set; }


        [ForeignKey("Gruppe")]
        [Display(Name = "Gruppe")]
        public int GruppeId { get; set; }
        /// <summary>
        /// Non-nullable navigation with no initializer; it is null until Entity Framework loads it
        /// or code assigns it.
        /// </summary>
        public virtual Gruppe Gruppe { get; set; }
    }

    /// <summary>
    /// Unmapped view grouping a name and description with its list of terminals.
    /// </summary>
    public class KartenterminalGruppeView
    {
        public string? Gruppenname { get; set; }
        public string? Beschreibung { get; set; }
        public List<Kartenterminal>? Kartenterminals { get; set; }
    }
    
    /// <summary>
    /// Same unique pairing rule as KartenterminalGruppe, here for Konnektoren: each group holds a
    /// Konnektor at most once.
    /// </summary>
    [Index(nameof(GruppeId), nameof(KonnektorId), IsUnique = true)]
    public class KonnektorGruppe
    {
        public int KonnektorGruppeId { get; set; }
        
        [ForeignKey("Konnektor")]
        [Display(Name = "Konnektor")]
        public int KonnektorId { get; set; }
        /// <summary>
        /// The navigation type is written fully qualified, pointing at the Konnektor model from
        /// BRIRENEX.Konnektor.Models.
        /// </summary>
        public virtual BRIRENEX.Konnektor.Models.Konnektor? Konnektor { get; set; }


        [ForeignKey("Gruppe")]
        [Display(Name = "Gruppe")]
        public int GruppeId { get; set; }
        public virtual Gruppe Gruppe { get; set; }
    }
    
    /// <summary>
    /// Unmapped view grouping a name and description with its list of Konnektoren.
    /// </summary>
    public class KonnektorGruppeView
    {
        public string? Gruppenname { get; set; }
        public string? Beschreibung { get; set; }
        public List<BRIRENEX.Konnektor.Models.Konnektor>? Konnektors { get; set; }
    }
}
