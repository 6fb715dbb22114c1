using System;
using System.Globalization;

namespace NorreTo.Library
{
    /// <summary>
    /// A converter type for converting between byte arrays and hexidecimal strings.
    /// </summary>
    internal static class HexStringConverter
    {
        private static readonly byte[] _EmptyBytes;
        private static readonly uint[] _StringLookup;

        /// <summary>
        /// Static constructor for <see cref="HexStringConverter"/>.
        /// </summary>
        static HexStringConverter()
        {
            _EmptyBytes = new byte[0];
            uint[] list = new uint[256];

            for (int i = 0; i < 256; i++)
            {
                string s = i.ToString("X2", CultureInfo.InvariantCulture).ToLowerInvariant();
                // Packs the two lowercase characters into one uint, high digit in the low 16 bits;
                // 0xAB gives 'a' | ('b' << 16).
                list[i] = s[0] + ((uint) s[1] << 16);
            }

            _StringLookup = list;
        }

        /// <summary>
        /// Converts a byte array of hexidecimal data to a string.
        /// </summary>
        /// <param name="bytes">A data byte array.</param>
        /// <returns>A hexidecimal string equivalent of the input byte array.</returns>
        public static string ToString(byte[] bytes)
        {
            if (bytes == null)
                return null;

            if (bytes.Length == 0)
                return string.Empty;

            int stringLength = bytes.Length * 2;
            char[] c = new char[stringLength];
            int byteIndex = 0;

            for (int charIndex = 0; charIndex < stringLength; charIndex += 2)
            {
                uint x1x2 = _StringLookup[bytes[byteIndex++]];

                // The output is always lowercase, two characters per byte.
                c[charIndex + 0] = (char) x1x2;
                c[charIndex + 1] = (char) (x1x2 >> 16);
            }

            return new string(c);
        }

        /// <summary>
        /// Converts a string of hexidecimal data to a byte array.
        /// </summary>
        /// <param name="stringValue">A string of hexidecimal characters.</param>
        /// <param name="bytesQuota">The maximum allowed size of the resulting byte array.</param>
        /// <returns>A byte array equivalent of the input string.</returns>
        public static byte[] FromString(string stringValue, int bytesQuota)
        {
            if (stringValue == null)
                return null;

            // Compares by value, so every empty input shares one cached empty array.
            if (stringValue == string.Empty)
                return _EmptyBytes;

            int oddBit = stringValue.Length & 1;
            // An odd length rounds up and is read as if led by a zero; "abc" gives 2 bytes, 0x0A
            // then 0xBC.
            int byteCount = (stringValue.Length / 2) + (oddBit);

            if (byteCount > bytesQuota)
                throw new ArgumentOutOfRangeException("stringValue");

            byte[] bytes = new byte[byteCount];

            int writeIndex = oddBit;
            int t;

            // odd bit check
            t = stringValue[0];
            // Maps '0'-'9' to 0-9 and 'a'-'f' or 'A'-'F' to 10-15, since letters have bit 0x40 set
            // and their low nibble is 1-6.
            t = (t & 0xf) + (((t & 0x40) >> 6) * 9);
            // This write counts only for odd lengths; for even lengths the loop writes byte 0
            // again.
            bytes[0] = unchecked((byte) t);

            // Characters that are not hex are not rejected; each is mapped from its low nibble and
            // bit 0x40.
            for (int i = oddBit; i < stringValue.Length; i += 2)
            {
                t = stringValue[i + 0];
                int x = stringValue[i + 1];

                t = (t & 0xf) + (((t & 0x40) >> 6) * 9);
                x = (x & 0xf) + (((x & 0x40) >> 6) * 9);

                bytes[writeIndex++] = unchecked((byte) ((t << 4) | x));
            }

            return bytes;
        }
    }
}
