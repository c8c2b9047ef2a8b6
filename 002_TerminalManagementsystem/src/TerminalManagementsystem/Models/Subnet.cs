using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TerminalManagementsystem.Models;

/// <summary>
/// The scope where a Boarding should be able to operate on a given network
/// </summary>
public class Subnet
{
    /// <summary>
    /// The primary key of the database
    /// </summary>
    [Key]
    public int SubnetId { get; set; }

    /// <summary>
    /// The CIDR of the Subnet
    /// </summary>
    [Display(Name = "Subnetz")]
    public string? CIDR { get; set; }

    /// <summary>
    /// The optional own ip address on the given network
    /// </summary>
    [Display(Name = "Plattform IP-Adresse")]
    public string? OwnIpAddress { get; set; }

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
    /// The encrypted vendor pin to unpair local terminals
    /// </summary>
    public string? StandardAdminPin { get; set; } = null;

    /// <summary>
    /// Indicates if this subnet is to be used for the boarding
    /// </summary>
    [Display(Name = "Boarding aktiv?")]
    public bool Active { get; set; }
}
