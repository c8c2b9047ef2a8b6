/*
 * Plug-in cycle counts per card kind (SMC-B, HBA, eGK), each paired with a DateTime labelled as
 * the point the count runs from.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalPutInInfos
    {
        [Display(Name = "Steckzyklen SMC-B")]
        public long? smcbpluginCycles { get; set; }

        [Display(Name = "Steckzyklen SMC-B seit")]
        public DateTime? smcbTimeSpan { get; set; }

        [Display(Name = "Steckzyklen HBA")]
        public long? hbapluginCycles { get; set; }

        [Display(Name = "Steckzyklen HBA seit")]
        public DateTime? hbaTimeSpan { get; set; }

        [Display(Name = "Steckzyklen eGK")]
        public long? egkpluginCycles { get; set; }

        [Display(Name = "Steckzyklen eGK seit")]
        public DateTime? egkTimeSpan { get; set; }
    }
}
