using System;
using System.Globalization;

namespace NorreTo.Library
{
    /// <summary>
    /// Writes a number in decimal followed by its Verhoeff check digit, which catches every
    /// single-digit error and every swap of two adjacent digits.
    /// </summary>
    internal static class VerhoeffCheckDigitEncoding
    {
        // Multiplication table of the dihedral group D5.
        private static readonly byte[,] _Multiplication =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
            { 1, 2, 3, 4, 0, 6, 7, 8, 9, 5 },
            { 2, 3, 4, 0, 1, 7, 8, 9, 5, 6 },
            { 3, 4, 0, 1, 2, 8, 9, 5, 6, 7 },
            { 4, 0, 1, 2, 3, 9, 5, 6, 7, 8 },
            { 5, 9, 8, 7, 6, 0, 4, 3, 2, 1 },
            { 6, 5, 9, 8, 7, 1, 0, 4, 3, 2 },
            { 7, 6, 5, 9, 8, 2, 1, 0, 4, 3 },
            { 8, 7, 6, 5, 9, 3, 2, 1, 0, 4 },
            { 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 },
        };

        // Permutation applied to a digit according to its position from the right.
        private static readonly byte[,] _Permutation =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
            { 1, 5, 7, 6, 2, 8, 3, 0, 9, 4 },
            { 5, 8, 0, 3, 7, 9, 6, 1, 4, 2 },
            { 8, 9, 1, 6, 0, 4, 3, 5, 2, 7 },
            { 9, 4, 5, 3, 1, 2, 6, 8, 7, 0 },
            { 4, 2, 8, 6, 5, 7, 3, 9, 0, 1 },
            { 2, 7, 9, 3, 8, 0, 6, 4, 1, 5 },
            { 7, 0, 4, 6, 9, 1, 3, 2, 5, 8 },
        };

        private static readonly byte[] _Inverse = { 0, 4, 3, 2, 1, 5, 6, 7, 8, 9 };

        /// <summary>
        /// Returns the decimal digits of the value followed by the check digit.
        /// </summary>
        public static string EncodeValueWithCheckDigit(ulong value)
        {
            string digits = value.ToString(CultureInfo.InvariantCulture);
            int check = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                // Position 0 is taken by the check digit that is appended.
                int digit = digits[digits.Length - 1 - i] - '0';
                check = _Multiplication[check, _Permutation[(i + 1) % 8, digit]];
            }

            return digits + (char)('0' + _Inverse[check]);
        }

        /// <summary>
        /// Returns false for anything but decimal digits whose last digit checks the others.
        /// </summary>
        public static bool TryDecodeValueWithCheckDigit(string text, out ulong value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text) || text.Length < 2)
            {
                return false;
            }

            int check = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int digit = text[text.Length - 1 - i] - '0';
                if (digit < 0 || digit > 9)
                {
                    return false;
                }
                check = _Multiplication[check, _Permutation[i % 8, digit]];
            }

            if (check != 0)
            {
                return false;
            }

            return ulong.TryParse(text.Substring(0, text.Length - 1), NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }
    }
}
