/*
 * Pairs the size of a seed range with the seeds in that range recorded as unsolved; the
 * constructor rejects a null list and any size that IsPowerOfTwo refuses.
 */
using System;

namespace MatchSolitaire.Model
{
    public sealed class SeedList
    {
        public readonly int Count;
        public readonly ByteArrayList UnsolvedSeeds;

        public SeedList(int count, ByteArrayList unsolvedSeeds)
        {
            if (!IsPowerOfTwo(count))
            {
                throw new ArgumentOutOfRangeException("count");
            }

            if (unsolvedSeeds == null)
            {
                throw new ArgumentNullException("unsolvedSeeds");
            }

            this.Count = count;
            this.UnsolvedSeeds = unsolvedSeeds;
        }

        /// <summary>
        /// Clearing the lowest set bit leaves zero only when exactly one bit was set, e.g. 8 &amp;
        /// 7 = 0 but 12 &amp; 11 = 8.
        /// </summary>
        private static bool IsPowerOfTwo(int x)
        {
            return (x != 0) && ((x & (x - 1)) == 0);
        }
    }
}
