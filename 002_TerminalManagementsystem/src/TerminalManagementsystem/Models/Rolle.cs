/*
 * Entities for roles and permissions: Rolle names a role and Berechtigung names a function.
 * RollenBerechtigung links one role to one permission through two int foreign keys, so a role
 * gains several permissions through several link rows. RollenBerechtigungView is a flat, keyless
 * shape with names and an Aktiv flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TerminalManagementsystem.Models
{
    public class Rolle
    {
        [Key]
        public int RolleId { get; set; }
        /// <summary>
        /// Validation accepts names of 3 to 64 characters; a null name passes this attribute
        /// unchecked.
        /// </summary>
        [StringLength(64, MinimumLength = 3)]
        [Display(Name = "Rolle")]
        public string? Rollenname { get; set; }
    }

    public class RollenBerechtigung
    {
        [Key]
        public int RollenBerechtigungId { get; set; }

        [ForeignKey(nameof(Rolle))]
        [Display(Name = "Rolle")]
        public int RolleId { get; set; }
        public virtual Rolle? Rolle { get; set; }

        [ForeignKey(nameof(Berechtigung))]
        [Display(Name = "Berechtigung")]
        public int BerechtigungId { get; set; }
        public virtual Berechtigung? Berechtigung { get; set; }
    }

    public class Berechtigung
    {
        [Key]
        public int BerechtigungId { get; set; }
        public string? Funktionsname {  get; set; }
        [Display(Name = "Funktion")]
        public string? Funktion { get; set; }
    }

    public class RollenBerechtigungView
    {
        public string? Rolle { get; set; }
        public string? Funktionsname { get; set; }
        public string? Funktion { get; set; }
        public bool Aktiv { get; set; }
    }
}
