/*
 * Administration settings of a terminal: idle screen text, environment and device name, each of
 * which is null when absent.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalAdministrationParameter
    {
        [Display(Name = "Idle Bildschirmtext")]
        public string? idleScreenMessage { get; set; }

        [Display(Name = "Environment")]
        public string? environment { get; set; }

        public string? deviceName { get; set; }
    }
}
