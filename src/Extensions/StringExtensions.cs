/*
 * Removes one exact match of a given prefix, suffix or both from a string, comparing ordinally and
 * returning the input unchanged when nothing matches.
 */
namespace RalmeTra.Extensions
{
    public static class StringExtensions
    {
        public static string TrimLeft(this string wordToWorkOn, string toRemove)
        {
            // Null or whitespace-only text or pattern returns the text as is, e.g. "ab".TrimLeft("
            // ") gives "ab".
            if (string.IsNullOrWhiteSpace(wordToWorkOn) || string.IsNullOrWhiteSpace(toRemove)) return wordToWorkOn;

            if (toRemove.Length > wordToWorkOn.Length) return wordToWorkOn;

            var tempString = wordToWorkOn.Substring(0, toRemove.Length);
            // Only one match is removed: "aaab".TrimLeft("a") gives "aab".
            return tempString == toRemove ? wordToWorkOn.Substring(toRemove.Length) : wordToWorkOn;
        }

        public static string TrimRight(this string wordToWorkOn, string toRemove)
        {
            if (string.IsNullOrWhiteSpace(wordToWorkOn) || string.IsNullOrWhiteSpace(toRemove)) return wordToWorkOn;

            if (toRemove.Length > wordToWorkOn.Length) return wordToWorkOn;

            var tempString = wordToWorkOn.Substring(wordToWorkOn.Length - toRemove.Length);

            return tempString == toRemove ? wordToWorkOn.Substring(0, wordToWorkOn.Length - tempString.Length) : wordToWorkOn;
        }

        public static string TrimBoth(this string wordToWorkOn, string toRemove)
        {
            // The prefix goes first, then the suffix is checked on what is left:
            // "xx".TrimBoth("x") gives "x", then "".
            return wordToWorkOn.TrimLeft(toRemove).TrimRight(toRemove);
        }
    }
}
