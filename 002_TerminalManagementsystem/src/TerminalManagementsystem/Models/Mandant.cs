using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BRIRENEX.Konnektor.Models;

namespace TerminalManagementsystem.Models;

/// <summary>
/// The client (tenant) that users, card terminals, subnets and event actions belong to
/// </summary>
public class Mandant
{
    [Key]
    public int MandantId { get; set; }

    [Required]
    [MaxLength(32)]
    [Display(Name = "Mandant")]
    public string Mandantenname { get; set; }

    /// <summary>
    /// 0 marks a top-level Mandant
    /// </summary>
    public int ParentMandantId { get; set; }

    public string? Kundenname { get; set; }

    public string? Kontakt { get; set; }
}

/// <summary>
/// A Mandant with its tree of sub-Mandanten
/// </summary>
public class SubMandant
{
    public Mandant mandant { get; set; }
    public List<SubMandant> subMandanten { get; set; }
}

/// <summary>
/// A Mandant with its users
/// </summary>
public class BenutzerMandant
{
    public Mandant mandant { get; set; }
    public List<Benutzer> benutzer { get; set; }
}

/// <summary>
/// A user's selection mark on a Konnektor
/// </summary>
public class KonnektorMark
{
    [Key]
    public int KonnektorMarkId { get; set; }

    public string MarkName { get; set; }

    [ForeignKey("Konnektor")]
    public int KonnektorId { get; set; }
    public virtual Konnektor Konnektor { get; set; }

    public string Benutzer { get; set; }
}
