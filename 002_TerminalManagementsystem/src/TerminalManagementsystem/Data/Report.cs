using System.Text;

namespace TerminalManagementsystem.Data;

/// <summary>
/// Aufbereitung von Werten für Berichte und Detailansichten.
/// </summary>
public static partial class Report
{
    /// <summary>
    /// Schreibt einen Hex-String als Block: je <paramref name="group"/> Zeichen eine Gruppe,
    /// <paramref name="perLine"/> Gruppen je Zeile, Zeilen mit &lt;br /&gt; getrennt.
    /// </summary>
    public static string writeBlock(string? hex, int perLine, int group)
    {
        if (string.IsNullOrEmpty(hex)) return string.Empty;
        var sb = new StringBuilder();
        int inLine = 0;
        for (int i = 0; i < hex.Length; i += group)
        {
            if (inLine == perLine)
            {
                sb.Append("<br />");
                inLine = 0;
            }
            else if (inLine > 0)
            {
                sb.Append(' ');
            }
            sb.Append(hex.Substring(i, Math.Min(group, hex.Length - i)));
            inLine++;
        }
        return sb.ToString();
    }
}
