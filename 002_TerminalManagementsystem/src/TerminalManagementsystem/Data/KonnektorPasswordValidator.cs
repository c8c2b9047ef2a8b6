/*
 * Returns true with error null on success; on failure error holds the German message of the first
 * broken rule, with length checked before character classes.
 */
using System.Linq;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Prüft ein neues Konnektorpasswort: min. 12 Zeichen, 3 von 4: Klein-, Großbuchstaben, Zahl, Sonderzeichen.
    /// </summary>
    public static class KonnektorPasswordValidator
    {
        public static bool Validate(string? password, out string? error)
        {
            error = null;
            if (string.IsNullOrEmpty(password) || password.Length < 12)
            {
                error = "Das Passwort muss mindestens 12 Zeichen lang sein.";
                return false;
            }
            // Any character that is neither letter nor digit counts as special, a space included.
            // Example: "abcdefgh1234" has 2 classes and fails, while "abcdefgh123!" has 3 and
            // passes.
            int klassen = (password.Any(char.IsLower) ? 1 : 0) + (password.Any(char.IsUpper) ? 1 : 0)
                + (password.Any(char.IsDigit) ? 1 : 0) + (password.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0);
            if (klassen < 3)
            {
                error = "Das Passwort muss 3 von 4 Zeichenarten enthalten: Kleinbuchstaben, Großbuchstaben, Zahlen, Sonderzeichen.";
                return false;
            }
            return true;
        }
    }
}
