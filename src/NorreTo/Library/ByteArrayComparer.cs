/*
 * Compares two byte spans and returns true only when their lengths and every byte match.
 */
using System;

namespace NorreTo.Library
{
    internal static class ByteArrayComparer
    {
        public static bool Equals(ReadOnlySpan<byte> a, ReadOnlySpan<byte> b)
        {
            return a.SequenceEqual(b);
        }
    }
}
