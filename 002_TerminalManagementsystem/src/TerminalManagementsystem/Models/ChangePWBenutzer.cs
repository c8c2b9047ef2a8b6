using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models;

/// <summary>
/// A class for changing the password of an user
/// </summary>
public class ChangePWBenutzer
{
    /// <summary>
    /// The username
    /// </summary>
    [Display(Name = "Benutzername")]
    [Required(ErrorMessage = "Geben Sie den Benutzernamen ein.")]
    public string Benutzername { get; set; }

    /// <summary>
    /// The old password
    /// </summary>
    [DataType(DataType.Password)]
    [Display(Name = "Altes Passwort")]
    [Required(ErrorMessage = "Geben Sie das alte Passwort ein.")]
    public string passwordOld { get; set; }

    /// <summary>
    /// The new password
    /// </summary>
    [DataType(DataType.Password)]
    [Display(Name = "Neues Passwort")]
    [Required(ErrorMessage = "Geben Sie ein neues Passwort ein.")]
    public string passwordNew1 { get; set; }

    /// <summary>
    /// The password has to typed again
    /// </summary>
    [DataType(DataType.Password)]
    [Display(Name = "Wiederholte Eingabe des neuen Passworts")]
    [Required(ErrorMessage = "Geben Sie das neue Passwort ein zweites Mal ein.")]
    public string passwordNew2 { get; set; }

    /// <summary>
    /// The flag for a TOTP as a password
    /// </summary>
    public bool totp { get; set; }

    /// <summary>
    /// The token of the TOTP
    /// </summary>
    [DataType(DataType.Password)]
    [Display(Name = "Eingabe TOTP")]
    [Required(ErrorMessage = "Geben Sie das TOTP ein.")]
    public string? token { get; set; }
}
