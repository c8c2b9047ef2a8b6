using Microsoft.AspNetCore.WebUtilities;
using System.Security.Cryptography;
using System.Text;

namespace TerminalManagementsystem.Data
{
    public static class StringObfuscator
    {
        // Obfuscate by encoding to URL-safe Base64 with XOR using the specified secret
        public static string Obfuscate(string input, string secretKey)
        {
            // Convert the input to a byte array
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);

            // Create a chiper byte array using the secret key directly
            byte[] keyBytes = Encoding.UTF8.GetBytes(secretKey);
            byte[] obfuscatedBytes = new byte[inputBytes.Length];

            // XOR each byte of the input with the corresponding byte of the chiper
            for (int i = 0; i < inputBytes.Length; i++)
            {
                // The key repeats by index modulo its length: with a 3-byte key, input byte 4 uses
                // key byte 1. The output always has the same length as the input's UTF-8 bytes.
                obfuscatedBytes[i] = (byte)(inputBytes[i] ^ keyBytes[i % keyBytes.Length]);
            }

            // Convert to URL-safe Base64 string
            return WebEncoders.Base64UrlEncode(obfuscatedBytes);
        }

        // Deobfuscate by decoding URL-safe Base64 and reversing XOR
        public static string Deobfuscate(string obfuscatedInput, string secretKey)
        {
            // Only decoding errors become an ArgumentException; other exceptions pass through
            // unchanged.
            try
            {
                // Decode the URL-safe Base64 string
                byte[] obfuscatedBytes = WebEncoders.Base64UrlDecode(obfuscatedInput);

                // Create a chiper byte array using the secret key directly
                byte[] keyBytes = Encoding.UTF8.GetBytes(secretKey);
                byte[] originalBytes = new byte[obfuscatedBytes.Length];

                // Reverse XOR operation using the same chiper
                for (int i = 0; i < obfuscatedBytes.Length; i++)
                {
                    // A wrong key still produces bytes; UTF-8 decoding replaces invalid sequences
                    // with replacement characters, so a mismatch yields garbled text rather than
                    // an error.
                    originalBytes[i] = (byte)(obfuscatedBytes[i] ^ keyBytes[i % keyBytes.Length]);
                }

                // Convert the byte array back to the original string
                return Encoding.UTF8.GetString(originalBytes);
            }
            catch (FormatException)
            {
                throw new ArgumentException("Invalid obfuscated input format. Ensure it is a Base64Url string.", nameof(obfuscatedInput));
            }
        }
    }
}
