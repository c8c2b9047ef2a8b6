/*
 * Compares the contexts on a Konnektor with those in the TMS. It records counts on each side, how
 * many were taken over or deleted, and the contexts missing from the TMS or present only there.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONKonnektorContextInfos
    {
        [Display(Name = "Kontexte im Konnektor")]
        public int? ContextsOnKonnektor { get; set; }

        [Display(Name = "Kontexte im TMS")]
        public int? ContextsInTMS { get; set; }

        [Display(Name = "Im TMS übernommen")]
        public int? ContextsStored { get; set; }

        [Display(Name = "Im TMS gelöscht")]
        public int? ContextsDeleted { get; set; }

        /// <summary>
        /// Labelled Fehlende Kontexte, these are contexts absent from the TMS; this list is the
        /// counterpart of ContextsOnlyInTMS.
        /// </summary>
        [Display(Name = "Fehlende Kontexte")]
        public List<JSONKonnektorContext>? NewContexts { get; set; }

        [Display(Name = "Nur im TMS vorhanden")]
        public List<JSONKonnektorContext>? ContextsOnlyInTMS { get; set; }
    }
}
