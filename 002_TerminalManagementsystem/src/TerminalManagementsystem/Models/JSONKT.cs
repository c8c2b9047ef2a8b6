/*
 * A device name paired with a checked flag, which is false by default.
 */
namespace TerminalManagementsystem.Models
{
    public class JsonKT
    {
        public string? device { get; set; }
        public bool Checked { get; set; }
    }
}
