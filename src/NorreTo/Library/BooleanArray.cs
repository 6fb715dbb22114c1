using System;

namespace NorreTo.Library
{
    /// <summary>
    /// Wrapper class for working with an array of booleans stored as bit patterns within a byte array.
    /// </summary>
    internal sealed class BooleanArray
    {
        /// <summary>
        /// Bit i is stored in byte i / 8 at bit i % 8, least significant bit first.
        /// </summary>
        private byte[] _bytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorreTo.Library.BooleanArray"/> with the specified length of
        /// booleans.
        /// </summary>
        /// <param name="capacity">As many booleans as the size of array to allocate should contain.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// The <paramref name="capacity"/> is less than or equal to zero.
        /// </exception>
        public BooleanArray(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException("capacity");
            }

            int size, remainder;

            // Rounds up to whole bytes; a capacity of 10 gives 2 bytes.
            size = Math.DivRem(capacity, 8, out remainder);

            if (remainder > 0)
            {
                size++;
            }

            _bytes = new byte[size];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorreTo.Library.BooleanArray"/> backed with the specified
        /// bytes.
        /// </summary>
        /// <param name="bytes">The bytes to back the array.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="bytes"/> is a null reference.
        /// </exception>
        public BooleanArray(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            // The given array is used directly, not copied, so later changes from either side are
            // seen by both.
            _bytes = bytes;
        }

        /// <summary>Gets the value at the specified index.</summary>
        /// <value>The stored Boolean value at the specified <paramref name="index"/>.</value>
        /// <param name="index">A zero-based index of the Boolean value to get or set.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// The <paramref name="index"/> is out of range.
        /// </exception>
        public bool this[int index]
        {
            get
            {
                int offset, remainder;
                offset = Math.DivRem(index, 8, out remainder);

                // The check is on bytes, so indexes past the requested capacity but inside the
                // last byte are accepted; capacity 10 still allows index 15.
                if (index < 0 || offset >= _bytes.Length)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                // using the least significant bits first.
                int mask = 1 << remainder;

                return ((_bytes[offset] & mask) != 0);
            }

            set
            {
                int offset, remainder;
                offset = Math.DivRem(index, 8, out remainder);

                if (index < 0 || offset >= _bytes.Length)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                // using the least significant bits first.
                int mask = 1 << remainder;

                if (value)
                {
                    _bytes[offset] |= (byte) mask;
                }
                else
                {
                    // For index 3 the mask 0x08 becomes 0xF7, which clears only that bit.
                    _bytes[offset] &= (byte) ~mask;
                }
            }
        }

        /// <summary>Gets the underlying bytes with which this class was backed.</summary>
        /// <returns>A byte array containing all the bit patterns of the stored Boolean values.</returns>
        public byte[] GetBytes()
        {
            // The live backing array is returned, not a copy.
            return _bytes;
        }

        /// <summary>
        /// Clears the entire array of bits to false.
        /// </summary>
        public void Clear()
        {
            Array.Clear(_bytes, 0, _bytes.Length);
        }
    }
}
