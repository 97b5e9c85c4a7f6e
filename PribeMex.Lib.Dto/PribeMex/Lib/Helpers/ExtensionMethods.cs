/*
 * Provides extension helpers that strip non-ASCII text and turn bools into 0 or 1.
 */
using System.Text.RegularExpressions;

namespace PribeMex.Lib.Helpers
{
    public static class ExtensionMethods
    {
        public static string CleanString(this string value)
        {
            // Removes every run of non-ASCII characters, so "café" becomes "caf". A null value
            // makes Regex.Replace throw ArgumentNullException.
            var cleaned = Regex.Replace(value, @"[^\u0000-\u007F]+", string.Empty);
            // An empty or whitespace-only result becomes null, so input made only of non-ASCII
            // characters also returns null.
            return string.IsNullOrWhiteSpace(cleaned) ? null : cleaned;
        }

        public static int BoolToInt(this bool valueToConvert)
        {
            return valueToConvert ? 1 : 0;
        }

        public static int BoolToInt(this bool? valueToConvert)
        {
            // Null counts as false, so it gives 0.
            return (valueToConvert ?? false).BoolToInt();
        }
    }
}
