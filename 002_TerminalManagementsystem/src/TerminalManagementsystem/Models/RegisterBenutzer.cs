using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models;

/// <summary>
/// A class for the user register
/// </summary>
public class RegisterBenutzer
{
    /// <summary>
    /// The ID of the Mandant
    /// <seealso cref="Models.Mandant"/>
    /// </summary>
    public int MandantId { get; set; }

    /// <summary>
    /// The name of the Mandant
    /// <seealso cref="Models.Mandant"/>
    /// </summary>
    public string? Mandant { get; set; }

    /// <summary>
    /// The name of the user
    /// </summary>
    [Required(ErrorMessage = "Geben Sie einen Kurznamen ein.")]
    [Display(Name = "Benutzername")]
    public string Benutzername { get; set; }

    /// <summary>
    /// The E-Mail-address of the user
    /// </summary>
    [Required(ErrorMessage = "Geben Sie eine gültige E-Mail-Adresse ein.")]
    [EmailAddress(ErrorMessage = "Geben Sie eine gültige E-Mail-Adresse ein.")]
    [Display(Name = "E-Mail-Adresse")]
    public string EMail { get; set; }

    /// <summary>
    /// The user-role
    /// <seealso cref="Models.Rolle"/>
    /// </summary>
    [Display(Name = "Rolle")]
    public string? Role { get; set; }
}
