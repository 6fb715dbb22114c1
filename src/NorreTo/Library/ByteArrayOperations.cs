using System;

namespace NorreTo.Library
{
    /// <summary>
    /// Provides for advanced manipulation of arrays of bytes.
    /// </summary>
    internal static class ByteArrayOperations
    {
        /// <summary>
        /// Performs a bit-wise logical OR (disjunction) on the values of corresponding elements in
        /// each given byte array.
        /// </summary>
        /// <param name="a">The first operand byte array containing the initial bits.</param>
        /// <param name="b">The second operand byte array which must contain the same number of bytes as the first. Its
        /// bit values will be OR'ed with the first supplied byte array.</param>
        /// <returns>
        /// A byte array containing the result of the logical OR operation between each bit in the supplied arrays.
        /// This output array contains the same number of bytes as each of the input arrays.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="a"/> is a null reference.</exception>
        /// <exception cref="T:System.NotSupportedException">The supplied byte arrays were not equal in length.
        /// </exception>
        public static byte[] Or(byte[] a, byte[] b)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }

            // A null or mismatched second array gives NotSupportedException, not an argument
            // exception.
            if (b == null || b.Length != a.Length)
            {
                throw new NotSupportedException();
            }

            byte[] result = new byte[a.Length];

            for (int i = 0; i < result.Length; i++)
            {
                // Neither input is changed; the result is always a new array.
                result[i] = unchecked((byte) (a[i] | b[i]));
            }

            return result;
        }
    }
}
