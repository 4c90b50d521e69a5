using System.Globalization;

namespace DalleTra.Helpers
{
    /// <summary>
    /// Capitalises the first letter of every word and lowers the rest, as the text is typed. The
    /// text keeps its length and spacing, and formatting it twice gives the same text.
    /// </summary>
    public static class TitleCaseHelper
    {
        public static string Format(string text)
        {
            var chars = (text ?? string.Empty).ToCharArray();
            var startOfWord = true;
            for (var index = 0; index < chars.Length; index++)
            {
                if (char.IsLetter(chars[index]))
                {
                    chars[index] = startOfWord
                        ? char.ToUpper(chars[index], CultureInfo.CurrentCulture)
                        : char.ToLower(chars[index], CultureInfo.CurrentCulture);
                    startOfWord = false;
                }
                else if (char.IsDigit(chars[index])) startOfWord = false;
                // An apostrophe keeps the word going, so "o'neil" becomes "O'neil".
                else if (chars[index] is not '\'' and not '’') startOfWord = true;
            }
            return new string(chars);
        }
    }
}
