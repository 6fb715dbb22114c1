using System;
using System.Collections.Generic;
using NorreTo.Library;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// Compares byte arrays by content, so they can key a dictionary or set.
    /// </summary>
    public class ByteArrayEqualityComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] x, byte[] y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return ByteArrayComparer.Equals((ReadOnlySpan<byte>)x, (ReadOnlySpan<byte>)y);
        }

        public int GetHashCode(byte[] obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // FNV-1a over every byte.
            unchecked
            {
                int hash = (int)2166136261;
                foreach (byte b in obj)
                {
                    hash = (hash ^ b) * 16777619;
                }
                return hash;
            }
        }
    }
}
