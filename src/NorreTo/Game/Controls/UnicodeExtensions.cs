/*
 * Iterates a string by Unicode code point and turns a code point back into a string. A surrogate
 * pair yields one value, and null or empty text yields nothing.
 */
using System.Collections.Generic;

namespace NorreTo.Game.Controls
{
    static class UnicodeExtensions
    {
        public static IEnumerable<int> GetUnicodeCodePoints(string text)
        {
            if (!string.IsNullOrEmpty(text))
                for (int i = 0; i < text.Length; i++)
                {
                    // Skipped because ConvertToUtf32 at the preceding high surrogate has already
                    // combined the pair.
                    if (char.IsLowSurrogate(text, i)) continue;
                    yield return char.ConvertToUtf32(text, i);
                }
        }

        /// <summary>
        /// Returns a .NET string of one or two chars, two when the code point needs a surrogate
        /// pair.
        /// </summary>
        public static string GetUtf8String(int unicodeCodePoint) =>
            char.ConvertFromUtf32(unicodeCodePoint);
    }
}
