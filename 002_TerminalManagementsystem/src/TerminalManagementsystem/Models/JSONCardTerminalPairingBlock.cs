/*
 * A pairing block with an id and its list of public keys, where each key has an int id and a
 * string value.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TerminalManagementsystem.Models
{
    public class JSONCardTerminalPairingPublicKey
    {
        public int id { get; set; }
        public string? key { get; set; }
    }

    public class JSONCardTerminalPairingBlock
    {
        /// <summary>
        /// Starts with an empty list so callers can add keys at once. The public setter can still
        /// assign null.
        /// </summary>
        public JSONCardTerminalPairingBlock()
        {
            publicKeys = new List<JSONCardTerminalPairingPublicKey>();
        }
        public int id { get; set; }
        public List<JSONCardTerminalPairingPublicKey>? publicKeys { set; get; }
    }
}
