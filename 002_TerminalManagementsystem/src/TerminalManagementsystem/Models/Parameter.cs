/*
 * Entity for a stored setting with name, current value, default and description; ParentParameterId
 * is nullable, so a parameter may point to another parameter or to none.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TerminalManagementsystem.Models
{
    public class Parameter
    {
        [Key]
        public int ParameterId { get; set; }
        public int? ParentParameterId { get; set; }
        public string? Parametername { get; set; }
        public string? Parameterwert { get; set; }
        public string? ParameterDefault { get; set; }
        public string? Parameterbeschreibung { get; set; }
    }
}
