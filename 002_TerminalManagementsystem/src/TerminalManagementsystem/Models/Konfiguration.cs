/*
 * Models for scheduled script configurations and their results. Konfiguration rows are optionally
 * tied to a group, and each KonfigurationReport row links one configuration to one terminal with
 * start and end times. View and transport shapes are built from them. Scripts are split into
 * bricks: view bricks carry typed ScriptRequest or ScriptResponse content, while transport bricks
 * carry their content as a string. The remaining small classes are flat request bodies with no
 * key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TerminalManagementsystem.Models
{
    /// <summary>
    /// Datenbank
    /// Beinhaltet Konfigurationsdaten die auf Gruppen angewendet werden
    /// </summary>
    public class Konfiguration
    {
        [Key]
        public int KonfigurationId { get; set; }

        /// <summary>
        /// GruppeId is int?, so a configuration may exist without a group, and Gruppe is then null.
        /// </summary>
        [ForeignKey("Gruppe")]
        [Display(Name = "Gruppe")]
        public int? GruppeId { get; set; }
        public Gruppe Gruppe { get; set; }

        [Display(Name = "Benutzer")]
        public string Benutzer { get; set; }

        /// <summary>
        /// Both are plain strings on the row, unlike Brick.brickContent, which holds a
        /// ScriptRequest object.
        /// </summary>
        public string Scriptname { get; set; }
        public string ScriptRequest { get; set; }

        /// <summary>
        /// Both execution times are nullable, so either can be left unset.
        /// </summary>
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime? LastExecution { get; set; }

        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime? NextExecution { get; set; }

        public bool InExecution { get; set; }

    }

    /// <summary>
    /// Datenbank
    /// Reports zu einer Konfigurationsausführung
    /// </summary>
    public class KonfigurationReport
    {
        [Key]
        public int KonfigurationReportId { get; set; }

        /// <summary>
        /// Both foreign keys are non-nullable ints, so each report row needs both a configuration
        /// and a terminal.
        /// </summary>
        [ForeignKey("Konfiguration")]
        [Display(Name = "Konfiguration")]
        public int KonfigurationId { get; set; }
        public virtual Konfiguration Konfiguration { get; set; }

        [ForeignKey("Kartenterminal")]
        [Display(Name = "Kartenterminal")]
        public int KartenterminalId { get; set; }
        public virtual Kartenterminal Kartenterminal { get; set; }

        /// <summary>
        /// Stored as one string per report row, while BrickReport holds a typed ScriptResponse per
        /// brick.
        /// </summary>
        public string ScriptResponse { get; set; }

        /// <summary>
        /// Non-nullable here, unlike the nullable times in KonfigurationReportView, so unset values
        /// read as DateTime.MinValue.
        /// </summary>
        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime StartExecution { get; set; }

        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime EndExecution { get; set; }


    }

    /// <summary>
    /// Für die View
    /// Beinhaltet Details von einer Konfiguration
    /// </summary>
    public class KonfigurationView
    {
        public string Gruppenname { get; set; }
        public string Scriptname { get; set; }
        /// <summary>
        /// StandardBricks and Bricks are separate lists of the same Brick shape and are not merged
        /// here.
        /// </summary>
        public List<Brick> StandardBricks { get; set; }
        public List<Brick> Bricks { get; set; }

        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime? LastExecution { get; set; }

        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime? NextExecution { get; set; }
    }

    public class KonfigurationKartenterminalView
    {
        [Display(Name = "SICCT Name")]
        public string SICCTName { get; set; }

        [Display(Name = "MAC-Adresse")]
        public string MacAdresse { get; set; }

        [Display(Name = "IP-Adresse")]
        public string IpAdresse { get; set; }

    }

    /// <summary>
    /// Für die View
    /// Beinhaltet Details von einem Report
    /// </summary>
    public class KonfigurationReportView
    {
        public KonfigurationKartenterminalView Kartenterminal { get; set; }

        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        [Display(Name = "Startzeit")]
        public DateTime? StartExecution { get; set; }

        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        [Display(Name = "Endezeit")]
        public DateTime? EndExecution { get; set; }

        /// <summary>
        /// A separate int; nothing in this class computes it from the start and end times, which
        /// may themselves be null.
        /// </summary>
        [Display(Name = "Ausführungsdauer")]
        public int ExecutionDuration { get; set; }


        [Display(Name = "Skript-Bausteine")]
        public List<BrickReport> Bricks { get; set; }

    }

    /// <summary>
    /// Für die View
    /// Beinhaltet alle Reports einer Konfigurationsausführung
    /// Beinhaltet Details der Konfiguration
    /// </summary>
    public class KonfigurationReportsView
    {

        /// <summary>
        /// Tuple element names exist only at compile time and are not part of the runtime type.
        /// </summary>
        public List<(string brickDescription, string keyName, int brickOrder)> BrickIds { get; set; }
        public string Gruppenname { get; set; }
        public string Scriptname { get; set; }

        [DataType(DataType.DateTime)]
        [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm:ss}")]
        public DateTime? NextExecution { get; set; }


        public List<KonfigurationReportView> Reports { get; set; }

    }

    /// <summary>
    /// Für den Transport von ScriptConsole
    /// Beinhaltet Details von einer Konfiguration
    /// </summary>
    public class KonfigurationTransport
    {
        public string Gruppenname { get; set; }
        public string Scriptname { get; set; }

        /// <summary>
        /// Each BrickTransport holds its content as a string, so typed ScriptRequest content from
        /// Brick has to be converted before it fits here.
        /// </summary>
        public List<BrickTransport> Bricks { get; set; }
        public DateTime? NextExecution { get; set; }
    }

    public class Brick
    {

        /// <summary>
        /// Holds the brick's position; a List of bricks does not keep itself sorted by this value.
        /// </summary>
        public int brickOrder { get; set; }

        public string brickId { get; set; }

        public string brickDescription { get; set; }

        public ScriptRequest brickContent { get; set; }

    }
    public class BrickReport
    {
        public int brickOrder { get; set; }

        public string brickId { get; set; }

        public string brickDescription { get; set; }

        public ScriptResponse brickContent { get; set; }
    }
    public class BrickTransport
    {
        public string brickId { get; set; }

        public string brickDescription { get; set; }

        public string brickContent { get; set; }
    }

    public class BrickDeleteParing
    {
        public int blockId { get; set; }
    }
    public class SendAnnouncement
    {
        public string ipAddress { get; set; }
        public int udpPort { get; set; }
    }
    /// <summary>
    /// Old and new passwords travel as plain strings next to the user name and a passwordType
    /// string.
    /// </summary>
    public class SetUserPassword
    {
        public string user { get; set; }
        public string passwordType { get; set; }
        public string oldPassword { get; set; }
        public string newPassword { get; set; }
    }
    /// <summary>
    /// Two independent bool switches; remotePin here is a bool, not the string used in
    /// KartenterminalAttributes.
    /// </summary>
    public class RemoteParameter
    {
        public bool remotePin { get; set; }
        public bool remotePairing { get; set; }
    }
}
