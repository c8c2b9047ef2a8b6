/*
 * Identifies one context by its Mandant, client system and workplace ids, all held as nullable
 * strings.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONKonnektorContext
    {
        [Display(Name = "MandantId")]
        public string? MandantId { get; set; }

        [Display(Name = "ClientsystemId")]
        public string? ClientSystemId { get; set; }

        [Display(Name = "ArbeitsplatzId")]
        public string? WorkplaceId { get; set; }

    }
}
