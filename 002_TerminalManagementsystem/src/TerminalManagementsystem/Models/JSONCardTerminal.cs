/*
 * Describes one card terminal as a tree of optional parts. The parts cover identity (name, IP,
 * MAC), connection and Konnektor status, settings, credentials, network, firmware, announcement,
 * pairing, slots, SMC-Bs, gSMCKT, history and configuration script results. Every nested part is
 * nullable, so a producer fills only the sections it gathered, and consumers must check each one
 * for null before reading it. Hint and Exception carry free text alongside the data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminal
    {
        [Display(Name = "Gerätename")]
        public string? CardTerminalName { get; set; }

        /// <summary>
        /// Nothing here links this value to Netzwerk.ipAddress, so the two are set independently.
        /// </summary>
        [Display(Name = "IP-Adresse")]
        public string? IPAddress { get; set; }

        [Display(Name = "MAC-Adresse")]
        public string? MACAddress { get; set; }

        public JSONCardTerminalConnectionStatus? Verbindungsstatus { get; set; }
        public JSONCardTerminalAdministrationParameter? Einstellungen { get; set; }
        public JSONCardTerminalCredentialParameter? Credentials { get; set; }
        public JSONCardTerminalMacAddresses? MacAddresses { get; set; }
        public JSONgSMCKTParameter? gSMCKT { get; set; }
        /// <summary>
        /// Holds one entry per SMC-B. The list is null when never assigned, which is distinct from
        /// an empty list.
        /// </summary>
        public List<JSONSMCBParameter>? SMCBs { get; set; }
        public JSONCardTerminalNetworkParameter? Netzwerk { get; set; }
        public JSONCardTerminalRemotePIN? RemotePin { get; set; }
        
        public JSONCardTerminalFirmwareParameter? Firmware { get; set; }
        public JSONCardTerminalAnnouncementParameter? Announcement { get; set; }

        public JSONCardTerminalPairingInfo? PairingInfo { get; set; }
        public JSONCardTerminalSlotInfos? SlotInfos { get; set; }

        public JSONCardTerminalConnectionBreaks? ConnectionBreaks { get; set; }

        public JSONCardTerminalPutInInfos? PutInInfos { get; set; }

        public JSONCardTerminalKonnectorConnectivityStatus? KonnektorConnectivityStatus { get; set; }
        public List<JSONCardTerminalHistory>? Kartenterminalhistorie { get; set; }

        public JSONCardTerminalKonnektorConnectionStatus? CardTerminalKonnektorConnectionStatus { get; set; } 
        public List<JSONConfigScriptResult>? ConfigScriptResults { get; set; } //seperate Listobj für Konfigurationsergebnis
        [Display(Name = "Hinweis")]
        public string? Hint { get; set; }

        [Display(Name = "Fehler")]
        public string? Exception { get; set; }
    }

    /// <summary>
    /// One field outcome of a configuration script, tagged with the brick name it belongs to.
    /// IsError defaults to false, so a result counts as a success unless it is set explicitly.
    /// </summary>
    public class JSONConfigScriptResult
    {
        public string BrickName { get; set; }
        public string Field { get; set; }
        public string Value { get; set; }
        public bool IsError { get; set; }
    }
}
