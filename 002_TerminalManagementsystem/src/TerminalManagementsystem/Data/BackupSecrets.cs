using System.Collections.Generic;
using System.Text;

namespace TerminalManagementsystem.Data
{
    /// <summary>
    /// Reversible AES encryption for passwords.
    /// Values are transparently migrated: plain values pass through <see cref="Unprotect"/> unchanged.
    /// </summary>
    public static class BackupSecrets
    {
        /// <summary>
        /// Prefix that tells Unprotect a value is encrypted. Anything without it is treated as
        /// plain text.
        /// </summary>
        private const string Marker = "enc:";

        // 32-byte AES-256 key
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!");

        /// <summary>Columns (entity -> properties) that have to be protected in transit.</summary>
        public static IReadOnlyDictionary<string, string[]> ProtectedColumns { get; } =
            new Dictionary<string, string[]>(System.StringComparer.OrdinalIgnoreCase)
            {
                ["Boarding"]                 = ["Passwort"],
                ["Kartenterminal"]           = ["Passwort", "SmcbPin"],
                ["Konnektor"]                = ["Passwort"],
                ["KonnektorClientConnection"] = ["ClientPasswort"],
            };

        /// <summary>
        /// Always prefixes and encrypts, even a value that already carries the marker. A value
        /// protected twice therefore needs two Unprotect calls.
        /// </summary>
        public static string Protect(string value)
        {
            return Marker + System.Convert.ToBase64String(APICMAC.EncryptStringToBytes_Aes(value, Key));
        }

        /// <summary>Decrypts a protected value; returns non-protected or undecryptable values unchanged.</summary>
        public static string Unprotect(string value)
        {
            // The match is ordinal, so "ENC:" counts as plain text. A null value throws here.
            if (!value.StartsWith(Marker, System.StringComparison.Ordinal)) return value;
            try
            {
                return APICMAC.DecryptStringFromBytes_Aes(
                    System.Convert.FromBase64String(value[Marker.Length..]), Key);
            }
            catch (System.FormatException)
            {
                // Text that starts with the marker but is not Base64 is returned as is.
                return value;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // wrong key or tampered data: keep the (unreadable) original text
                return value;
            }
        }
    }
}
