using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TerminalManagementsystem.Models;

/// <summary>
/// The user of the portal
/// </summary>
public class Benutzer //User
{
    /// <summary>
    /// The primary key of the database
    /// </summary>
    [Key]
    public int BenutzerId { get; set; }

    /// <summary>
    /// The id of the user-role
    /// <seealso cref="Models.Rolle"/>
    /// </summary>
    [ForeignKey("Rolle")]
    [Display(Name = "Rolle")]
    public int RolleId { get; set; }

    /// <summary>
    /// The user-role before the user log in
    /// <seealso cref="Models.Rolle"/>
    /// </summary>
    public virtual Rolle Rolle { get; set; }

    /// <summary>
    /// The id of the Mandant
    /// <seealso cref="Models.Mandant"/>
    /// </summary>
    [ForeignKey("Mandant")]
    [Display(Name = "Mandant")]
    public int MandantId { get; set; }

    /// <summary>
    /// The Mandant
    /// <seealso cref="Models.Mandant"/>
    /// </summary>
    public virtual Mandant Mandant { get; set; }

    /// <summary>
    /// The name of the user
    /// </summary>
    [Required(ErrorMessage = "Geben Sie einen Benutzernamen ein.")]
    [StringLength(32, ErrorMessage = "Die minmale Länge ist 3 und maximale Länge des Benutzernamens ist 32 Zeichen.", MinimumLength = 3)]
    public string Benutzername  { get; set; }

    /// <summary>
    /// The password or his hash value of the user
    /// </summary>
    [Required(ErrorMessage = "Geben Sie ein Passwort ein.")]
    [DataType(DataType.Password)]
    [Display(Name = "Passwort")]
    [StringLength(64, ErrorMessage = "Die maximale Länge des Passworts ist 64 Zeichen.")]
    public string HashPw { get; set; }

    /// <summary>
    /// The salt
    /// </summary>
    public string? Salt { get; set; }

    /// <summary>
    /// Every user is obligated to change the password after first login.
    /// </summary>
    [Display(Name = "Passwortänderung nach Login")]
    public bool FirstLogin { get; set; } = true;
    
    /// <summary>
    /// The E-Mail-address
    /// <seealso cref="Benutzerhistorie"/>
    /// </summary>
    [Required(ErrorMessage = "Geben Sie Ihre E-Mail-Adresse ein.")]
    [EmailAddress(ErrorMessage = "Ihre Eingabe ist keine gültige E-Mail-Adresse.")]
    [Display(Name = "E-Mail")]
    public string EMail { get; set; }

    /// <summary>
    /// The API will send notification to the user successful changes
    /// <seealso cref="Benutzerhistorie"/>
    /// </summary>
    [Display(Name = "Benachrichtigungen")]
    public bool Benachrichtigung { get; set; }

    /// <summary>
    /// If TOTP is used by the user as the password
    /// </summary>
    [Display(Name = "TOTP als Passwort")]
    public bool Totp { get; set; }

    /// <summary>
    /// The flag to lock the user without changing the values of the user
    /// </summary>
    public bool Aktiv { get; set; }

    /// <summary>
    /// The expiry date for the user
    /// </summary>
    [DataType(DataType.Date)]
    [DisplayFormat(DataFormatString = "{0:dd.MM.yyyy}")]
    [Display(Name = "Konto läuft ab am")]
    public DateTime Gueltigkeit { get; set; }

    /// <summary>
    /// The 2 Factor Authentification
    /// </summary>
    [Display(Name = "2-Faktor-Authentifizierung")]
    public bool SecondFA { get; set; } = true;

    /// <summary>
    /// If TOTP is used, this parameter will be initialized
    /// </summary>
    [DataType(DataType.Password)]
    [Display(Name = "TOTP")]
    public string? Token { get; set; }
}
