using System;
using System.IO;


namespace NorreTo.Library
{
    /// <summary>
    /// Encodes integer values into a stream using a variable-length minimal encoding scheme.
    /// </summary>
    internal static class PackedIntEncoding
    {
        /// <summary>
        /// Writes an encoded variable-length integer value to a stream.
        /// </summary>
        /// <param name="stream">The stream to store the encoded integer in.</param>
        /// <param name="value">The integer value to encode.</param>
        public static void WritePackedInt(Stream stream, int value)
        {
            byte positiveOffset = 0;

            // Inverts the bits of all negative numbers, and flags this.
            if (value < 0)
            {
                positiveOffset = 0x40; // sign flag
                // Negative numbers are stored as their complement; -1 becomes 0 with the flag set,
                // written as 0x40.
                value = ~value;
            }

            // 0 .. 63
            if (value <= 0x3f)
            {
                stream.WriteByte(unchecked((byte) (value | positiveOffset)));
            }
            // 64 .. 8191
            else if (value <= 0x1fff)
            {
                // 100 is written as 0x80 (0x80 | 0) followed by 0x64.
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 7) | positiveOffset)));
                stream.WriteByte(unchecked((byte) (value & 0x7f)));
            }
            // 8192 .. 1048575
            else if (value <= 0xfffff)
            {
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 14) | positiveOffset)));
                // Only the low byte is kept, so bits above bit 7 from the shift are dropped and
                // the continuation bit is always set here.
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 7))));
                stream.WriteByte(unchecked((byte) (value & 0x7f)));
            }
            // 1048576 .. 134217727
            else if (value <= 0x7ffffff)
            {
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 21) | positiveOffset)));
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 14))));
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 7))));
                stream.WriteByte(unchecked((byte) (value & 0x7f)));
            }
            // 134217728 .. Int32.MaxValue
            else
            {
                // The top part is at most 3 bits, so it stays clear of the sign flag.
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 28) | positiveOffset)));
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 21))));
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 14))));
                stream.WriteByte(unchecked((byte) (0x80 | (value >> 7))));
                stream.WriteByte(unchecked((byte) (value & 0x7f)));
            }
        }

        /// <summary>
        /// Reads an encoded variable-length integer value from a stream.
        /// </summary>
        /// <param name="stream">The stream to read the encoded integer data from.</param>
        /// <returns>The decoded integer from the stream.</returns>
        /// <exception cref="T:System.InvalidOperationException">
        /// Failed to read the next packed integer because the stream ended prematurely, or its length is invalid.
        /// </exception>
        public static int ReadPackedInt(Stream stream)
        {
            int input = stream.ReadByte();

            if (input == -1)
            {
                throw new InvalidOperationException();
            }

            byte b = (byte) input;

            // Format looks like this..
            // 00xx xxxx     Single byte value (6 bit capacity of data)
            //   0x40 bit signifies negative number
            // 1xxx xxxx  00000000 21-bit capacity of data with sign

            // determine whether to invert value.
            bool flip = (0x40 & b) != 0;

            // mask off the initial 6 bits.
            int value = b & ~0xc0;

            // loop until all bytes are read.
            while ((0x80 & b) != 0)
            {
                input = stream.ReadByte();
                if (input == -1)
                {
                    throw new InvalidOperationException();
                }

                b = (byte) input;

                // mask off the 7 bits of data.
                value = (value << 7) | (b & ~0x80);
            }

            if (flip)
            {
                value = ~value;
            }

            return value;
        }
    }
}
