/*
 * Holds a validity flag, with status and validTo as optional strings.
 */
namespace TerminalManagementsystem.Models;

public class ApiCheckCardOrga
{
    public bool valid { get; set; }
    public string? status { get; set; }
    public string? validTo { get; set; }
}
