/*
 * Extension that returns a copy of a string with the character at one index replaced.
 */
namespace TerminalManagementsystem.Data
{
    public static class StringOperation
    {
        public static string ReplaceCharAt(this string str, int index, char replacement)
        {
            var chars = str.ToCharArray();
            chars[index] = replacement;
            return new string(chars);
        }
    }
}
