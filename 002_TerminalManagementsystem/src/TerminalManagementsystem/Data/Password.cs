/*
 * Collects helpers for random numbers, letters, salts and passwords, PBKDF2 key derivation, and a
 * password strength check. All randomness comes from the cryptographic RandomNumberGenerator.
 * getRandomSalt and getDerivedPassword pair up: the Base64 salt from the first is decoded by the
 * second, and both must use the same iterations and size to reproduce a hash.
 */
using System.Security.Cryptography;
using System.Text;

namespace TerminalManagementsystem.Data;

static class Password
{
    /// <summary>
    /// GetInt32 excludes max and throws when min is not below max. The equality guard returns min
    /// instead of throwing when min equals max; min greater than max still throws.
    /// </summary>
    public static int RandomNumber(int min, int max)
    {
        return min == max ? min : RandomNumberGenerator.GetInt32(min, max);
    }

    /// <summary>
    /// Returns Base64 text, so 32 random bytes become 44 characters.
    /// </summary>
    public static string getRandomSalt(int size = 32)
    {
        var bytes = new byte[size];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(bytes);
        }
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Derives the same output for the same password, salt, iterations and size. For example, size
    /// 32 yields 32 bytes, encoded as 44 Base64 characters.
    /// </summary>
    public static string getDerivedPassword(string password, string saltBas64, int iterations = 1000, int size = 32)
    {
        var salt = Convert.FromBase64String(saltBas64);
        var derivedPasswordRFC2898 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256);
        return Convert.ToBase64String(derivedPasswordRFC2898.GetBytes(size));
    }

    public static string RandomString(int size, bool lowerCase = false)
    {
        var builder = new StringBuilder(size);

        // Unicode/ASCII Letters are divided into two blocks
        // (Letters 65–90 / 97–122):
        // The first group containing the uppercase letters and
        // the second group containing the lowercase.

        // char is a single Unicode character
        char offset = lowerCase ? 'a' : 'A';
        const int lettersOffset = 26; // A...Z or a..z: length = 26

        for (var i = 0; i < size; i++)
        {
            // The upper bound is exclusive, so the codes run from offset to offset+25, that is
            // 'A'..'Z' or 'a'..'z'.
            var @char = (char)RandomNumberGenerator.GetInt32(offset, offset + lettersOffset);
            builder.Append(@char);
        }

        return lowerCase ? builder.ToString().ToLower() : builder.ToString();
    }

    /// <summary>
    /// Cycles lowercase letter, digit, uppercase letter. With length 16 it builds five full cycles
    /// plus one lowercase letter. Because RandomNumber(1, 9) excludes 9, the digits are 1 to 8. Any
    /// length of 3 or more contains all three kinds.
    /// </summary>
    public static string RandomPassword(int length = 16)
    {
        StringBuilder sb = new StringBuilder();
        int idx = 0;

        while (idx < length)
        {
            sb.Append(RandomString(1, lowerCase: true));
            idx++;
            if (idx < length) { sb.Append(RandomNumber(1, 9)); idx++; }
            if (idx < length) { sb.Append(RandomString(1, lowerCase: false)); idx++; }
        }
        return sb.ToString();
    }


    /// <summary>
    /// Requires 8 to 20 characters with at least one uppercase letter, one lowercase letter and one
    /// digit. Other characters are allowed but count toward nothing. If the length is out of range,
    /// the characters are never checked and the result is false.
    /// </summary>
    public static bool ValidatePassword(string password)
    {
        if (password == null)
        {
            throw new ArgumentNullException();
        }

        bool lengthRequirement = password.Length >= 8 && password.Length <= 20;
        bool upperCaseRequirement = false;
        bool lowerCaseRequirement = false;
        bool digitRequirement = false;

        if (lengthRequirement)
        {
            foreach (char item in password)
            {
                // The first matching case wins for each character; anything that is neither letter
                // case nor digit falls through without effect.
                switch (true)
                {
                    case bool _ when char.IsUpper(item):
                        upperCaseRequirement = true;
                        break;
                    case bool _ when char.IsLower(item):
                        lowerCaseRequirement = true;
                        break;
                    case bool _ when char.IsDigit(item):
                        digitRequirement = true;
                        break;
                }
            }
        }

        bool valid = lengthRequirement & upperCaseRequirement & lowerCaseRequirement & digitRequirement;
        return valid;
    }
}
