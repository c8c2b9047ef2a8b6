/*
 * Version data reported for a card terminal's firmware: product type and its version, firmware and
 * firmware group versions, and bootloader and build versions.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalFirmwareParameter
    {
        [Display(Name = "Produkttyp")]
        public string? productType { get; set; }
        [Display(Name = "Produkttypversion")]
        public string? productTypeVersion { get; set; }
        /// <summary>
        /// All version values are kept as plain strings, so no parsing, ordering or comparison of
        /// versions happens in this type.
        /// </summary>
        [Display(Name = "Firmware-Version")]
        public string? fwVersion { get; set; }
        [Display(Name = "Firmware-Gruppenversion")]
        public string? fwGroupVersion { get; set; }
        [Display(Name = "Bootloader-Version")]
        public string? bootloaderVersion { get; set; }
        [Display(Name = "Build-Version")]
        public string? buildVersion { get; set; }
    }
}
