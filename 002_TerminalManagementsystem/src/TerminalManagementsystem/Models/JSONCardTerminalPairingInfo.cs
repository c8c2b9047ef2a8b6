/*
 * Groups a terminal's pairing blocks. The constructor starts with an empty list, though the
 * nullable setter still allows null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalPairingInfo
    {
        public JSONCardTerminalPairingInfo()
        {
            PairingBlocks = new List<JSONCardTerminalPairingBlock>();
        }

        public List<JSONCardTerminalPairingBlock>? PairingBlocks { get; set; }
    }
}
