/*
 * Pairs an event with its outcomes, split by target into card terminal, Konnektor and card result
 * lists, any of which may be null.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

namespace TerminalManagementsystem.Models
{
    public class JSONEventResult
    {
        public JSONEventProperty? Event { get; set; }

        public List<JSONCardTerminal>? EventResult { get; set; }

        public List<JSONKonnektor>? KonnektorEventResult { get; set; }

        public List<JSONCard>? CardEventResult { get; set; }
    }
}
