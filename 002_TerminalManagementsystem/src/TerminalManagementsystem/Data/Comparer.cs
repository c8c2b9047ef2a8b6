using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Kombinierte IP-Adressen-Vergleichsklasse.  
    /// Vergleicht IP-Adressen numerisch, ohne Präfix (/24) oder führende Nullen einzubeziehen.
    /// </summary>
    public class IPComparer : IComparer<string>
    {
        /// <summary>
        /// Vergleichsmethode: Stellt sicher, dass 10.10.10.5 vor 10.10.10.50 kommt.
        /// </summary>
        public int Compare(string a, string b)
        {
            return a.Replace('/', '.').Split('.')
                .Zip(b.Replace('/', '.').Split('.'), (x, y) => int.Parse(x).CompareTo(int.Parse(y)))
                .FirstOrDefault(i => i != 0);
        }
    }

    /// <summary>
    /// Numerischer Zahlen-Vergleich, der nur die ersten Ziffern verwendet.
    /// </summary>
    public class NumberComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // Only the leading number counts. "10a" and "10b" compare equal. A leading number that
            // exceeds int range throws.
            var numberRegex = new Regex(@"^(\d+)");
            var matchX = numberRegex.Match(x);
            var matchY = numberRegex.Match(y);

            if (matchX.Success && matchY.Success)
            {
                // Numerisch nach übereinstimmenden Zahlen am Anfang vergleichen
                return int.Parse(matchX.Groups[1].Value).CompareTo(int.Parse(matchY.Groups[1].Value));
            }

            // Fallback auf alphabetischen Vergleich, falls keine Zahlen gefunden werden
            return x.CompareTo(y);
        }
    }

    /// <summary>
    /// Natürlicher Vergleich für alphanumerische Zeichenketten.
    /// </summary>
    public class AlphaNumericComparer : IComparer<string>
    {
        // precompile the tokenizer once
        static readonly Regex _tokenizer = new Regex(@"\d+|\D+", RegexOptions.Compiled);

        public int Compare(string x, string y)
        {
            // handle the trivial cases
            if (ReferenceEquals(x, y)) return 0;
            // null sorts before any string.
            if (x is null) return -1;
            if (y is null) return 1;

            // grab all tokens at once
            var xMatches = _tokenizer.Matches(x);
            var yMatches = _tokenizer.Matches(y);

            int count = Math.Min(xMatches.Count, yMatches.Count);
            for (int i = 0; i < count; i++)
            {
                var xv = xMatches[i].Value;
                var yv = yMatches[i].Value;

                bool xDigits = char.IsDigit(xv[0]);
                bool yDigits = char.IsDigit(yv[0]);

                int cmp;
                // Example: "file2" and "file10" split into "file","2" and "file","10", so 2 < 10
                // puts "file2" first.
                if (xDigits && yDigits)
                {
                    // numeric comparison, falls back to text comparison on overflow
                    if (long.TryParse(xv, out var xi) && long.TryParse(yv, out var yi))
                        cmp = xi.CompareTo(yi);
                    else
                        cmp = string.Compare(xv, yv, StringComparison.OrdinalIgnoreCase);
                }
                else if (xDigits != yDigits)
                {
                    // digits come before text
                    cmp = xDigits ? -1 : 1;
                }
                else
                {
                    cmp = string.Compare(xv, yv, StringComparison.OrdinalIgnoreCase);
                }

                if (cmp != 0)
                    return cmp;
            }

            // all compared tokens are equal → shorter sorts first
            return xMatches.Count.CompareTo(yMatches.Count);
        }
    }
}
