/*
 * Bundles five lists into one object for export: Ereignisaktion, Ereignis, Kartenterminal,
 * AdditionalInfo and Konfiguration entries. Each list is nullable, so a section can be left out.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MailKit;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.Models
{
    public class JSONExport
    {
        public List<Ereignisaktion>? Ereignisaktionen { get; set; }

        public List<Ereignis>? Ereignisse { get; set; }

        public List<Kartenterminal>? Cardterminal { get; set; }

        public List<AdditionalInfo>? CardTerminalAdditionalInfo { get; set; }

        public List<Konfiguration>? CardterminalConfiguration { get; set; }


    }
}
