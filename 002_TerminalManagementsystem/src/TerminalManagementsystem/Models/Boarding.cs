using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Models;


/// <summary>
/// The device of the home network, that is able to get a certificate from the PKI (card terminal, concentrator, router)
/// </summary>
public class Boarding //Kartenterminal
{
    /// <summary>
    /// The primary key of the database
    /// </summary>
    [Key]
    public int BoardingId { get; set; }

    /// <summary>
    /// The subnet for the Boarding
    /// </summary>
    [ForeignKey("Subnet")]
    [Display(Name = "Subnet")]
    public int SubnetId { get; set; }
    /// <summary>
    /// The subnet of the card terminal
    /// </summary>
    public virtual Subnet? Subnet { get; set; }

    /// <summary>
    /// The optional id of the WireGuard-Card-Terminal
    /// </summary>
    [ForeignKey("WireGuardKartenterminal")]
    public int? WireguardKartenterminalId { get; set; }

    /// <summary>
    /// The WireGuard card terminal
    /// <seealso cref="WireGuardKartenterminal"/>
    /// </summary>
    public virtual WireGuardKartenterminal? WireGuardKartenterminal { get; set; }

    /// <summary>
    /// The SICCT name of the device
    /// </summary>
    [Display(Name = "SICCT Name")]
    public string? SICCTName { get; set; }

    /// <summary>
    /// Ethernet or WLAN MAC-address of the device
    /// </summary>
    [Display(Name = "Ethernet MAC-Adresse")]
    public string? MacAdresse { get; set; }

    /// <summary>
    /// The calculated network MAC-Address on basis of the ethernet MAC-address
    /// <seealso cref="MacAdresse"/>
    /// </summary>
    [Display(Name = "Netzwerk MAC-Adresse")]
    public string? NetworkMacAdresse { get; set; }

    /// <summary>
    /// The current IP-address of the device
    /// </summary>
    [Display(Name = "IP-Adresse")]
    public string? IpAdresse { get; set; } = null;

    /// <summary>
    /// The timestamp of the first device connection
    /// </summary>
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
    [Display(Name = "Zuerst Online")]
    public DateTime FirstOnline { get; set; }

    /// <summary>
    /// The timestamp of the first device disconnection
    /// </summary>
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
    [Display(Name = "Zuerst Nicht Online")]
    public DateTime FirstNotOnline { get; set; }

    /// <summary>
    /// The serial number of the device
    /// </summary>
    [Display(Name = "Seriennummer")]
    public string? SerialNumber { get; set; }

    /// <summary>
    /// The name of the Konnektor
    /// </summary>
    [Display(Name = "Konnektor (Bezeichnung)")]
    public string? Konnektor { get; set; }

    /// <summary>
    /// The timestamp of the first device connection
    /// </summary>
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
    [Display(Name = "Zuerst Verbunden")]
    public DateTime FirstConnected { get; set; }

    /// <summary>
    /// The timestamp of the first device disconnection
    /// </summary>
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
    [Display(Name = "Zuerst Nicht Verbunden")]
    public DateTime FirstNotConnected { get; set; }

    /// <summary>
    /// The active interface detemined by the konnektor
    /// </summary>
    [Display(Name = "Aktive Schnittstelle")]
    public string? ActiveInterface { get; set; }

    /// <summary>
    /// The login for the device
    /// </summary>
    public string? Benutzer { get; set; }

    /// <summary>
    /// The password for the device
    /// </summary>
    public string? Passwort { get; set; }

    /// <summary>
    /// The firmware version of the device
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// If the Kartenterminal is in a licence
    /// </summary>
    [Display(Name = "Lizenz")]
    public bool licensed { get; set; }

    /// <summary>
    /// If it is imported manually
    /// </summary>
    [Display(Name = "Importiert")]
    public bool AlreadyImported { get; set; }

    /// <summary>
    /// If it was boarded via UDP
    /// </summary>
    [Display(Name = "Via UDP?")]
    public bool BoardedByUdp { get; set; }

    /// <summary>
    /// The name of the Hersteller
    /// </summary>
    public string? Hersteller { get; set; }
}
