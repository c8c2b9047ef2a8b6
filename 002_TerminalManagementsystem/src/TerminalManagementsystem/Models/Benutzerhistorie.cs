using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TerminalManagementsystem.Models;

/// <summary>
/// A History on all user actions to track all changes
/// <seealso cref="Models.Benutzer"/>
/// </summary>
public class Benutzerhistorie //Userhistory
{
    /// <summary>
    /// The primary key of the database
    /// </summary>
    [Key]
    public int BenutzerhistorieId { get; set; }

    /// <summary>
    /// The id of the user
    /// <seealso cref="Models.Benutzer"/>
    /// </summary>
    [ForeignKey("Benutzer")]
    [Display(Name = "Benutzer")]
    public int BenutzerId { get; set; }

    /// <summary>
    /// The user
    /// <seealso cref="Models.Benutzer"/>
    /// </summary>
    public virtual Benutzer Benutzer { get; set; }

    /// <summary>
    /// Date and time of user action
    /// </summary>
    [DataType(DataType.DateTime)]
    [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy HH:mm}")]
    [Display(Name = "Zeit des Eintrags")]
    public DateTime DatumZeit { get; set; }

    /// <summary>
    /// A description of the user action
    /// </summary>
    public string? Aktion { get; set; }

    /// <summary>
    /// An error description of the user action
    /// </summary>
    public string? Fehler { get; set; }
}
