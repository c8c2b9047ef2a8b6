/*
 * Entity row for one named WireGuard interface with a taken flag, tied by foreign key to a
 * WireguardConfiguration; only RawConfigContent is stored, while Details is an unmapped parsed
 * view over that text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BRIRENEX.Konnektor.Models;

public class WireGuardKartenterminal
{
    [Key]
    public int WireGuardKartenterminalId { get; set; }

    /// <summary>
    /// Schnittstelle
    /// </summary>
    [Display(Name = "Schnittstelle")]
    public string? Name { get; set; }

    /// <summary>
    /// Belegt?
    /// </summary>
    [Display(Name = "Belegt?")]
    public bool Taken { get; set; }

    [ForeignKey(nameof(WireguardConfiguration))]
    public int WireguardConfigurationId { get; set; }

    public virtual WireguardConfiguration? WireguardConfiguration { get; set; }

    [NotMapped]
    public WireGuardConfigurationDetails? Details
    {
        // Parsed anew from RawConfigContent on each read; nothing is cached in this class.
        get => WireGuardConfigurationDetails.ParseSingle(RawConfigContent);
        // Assigning null stores an empty string, so the required column never holds null.
        set => RawConfigContent = value?.ToConf() ?? string.Empty;
    }

    [Required]
    public string RawConfigContent { get; set; } = string.Empty;
}
