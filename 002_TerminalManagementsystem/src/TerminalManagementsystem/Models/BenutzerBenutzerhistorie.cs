namespace TerminalManagementsystem.Models;

/// <summary>
/// A class that put the user and the user-history together
/// </summary>
public class BenutzerBenutzerhistorie
{
    /// <summary>
    /// The user-history
    /// <seealso cref="Models.Benutzerhistorie"/>
    /// </summary>
    public List<Benutzerhistorie> benutzerhistorie { get; set; }
    
    /// <summary>
    /// The user
    /// <seealso cref="Models.Benutzer"/>
    /// </summary>
    public Benutzer? benutzer { get; set; }
}
