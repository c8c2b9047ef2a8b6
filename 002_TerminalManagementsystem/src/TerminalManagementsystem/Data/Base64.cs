/*
 * Extension methods that turn a string into Base64 of its encoded bytes, UTF-8 by default, and
 * decode Base64 back, signalling failure by a false return instead of an exception.
 */
using System.Text;

namespace TerminalManagementsystem.Data
{
    public static class Base64
    {
        public static string ToBase64(this String text)
        {
            return ToBase64(text, Encoding.UTF8);
        }
        
        public static string ToBase64(this String text, Encoding encoding)
        {
            // Null or empty input comes back unchanged; otherwise "Hi" gives bytes 0x48 0x69 and
            // the result "SGk=".
            if (String.IsNullOrEmpty(text))
                return text;

            var textAsBytes = encoding.GetBytes(text);
            return System.Convert.ToBase64String(textAsBytes);
        }

        public static bool TryParseBase64(this String text, out string decodedText)
        {
            return TryParseBase64(text, Encoding.UTF8, out decodedText);
        }
        
        public static bool TryParseBase64(this String text, Encoding encoding, out string decodedText)
        {
            // Null or empty text returns false and hands that same text back; malformed Base64 is
            // caught below and gives false with null.
            if (string.IsNullOrEmpty(text))
            {
                decodedText = text;
                return false;
            }
            
            try
            {
                var decodedTextAsBytes = System.Convert.FromBase64String(text);
                decodedText = encoding.GetString(decodedTextAsBytes);
                return true;
            }
            catch (Exception)
            {
                decodedText = null;
                return false;
            }
        }
    }
}
