/*
 * Holds only the terminal's admin user identifier, which is shown under the label Admin-Kennung.
 */
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalCredentialParameter
    {
        [Display(Name = "Admin-Kennung")]
        public string? Benutzer { get; set; }
    }
}
