using System;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// A quick xorshift generator for visual effects; not for game deals, which use the seeded
    /// <see cref="NorreTo.PlatformServices.RandomSequenceGenerator"/>.
    /// </summary>
    public class FastRandom
    {
        private uint _state;

        public FastRandom()
            : this(Environment.TickCount)
        {
        }

        public FastRandom(int seed)
        {
            // Xorshift never leaves a zero state, so zero is replaced.
            _state = seed == 0 ? 0x9E3779B9u : (uint)seed;
        }

        private uint NextUInt32()
        {
            uint x = _state;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            _state = x;
            return x;
        }

        /// <summary>
        /// A non-negative value below int.MaxValue.
        /// </summary>
        public int Next()
        {
            return (int)(NextUInt32() % int.MaxValue);
        }

        /// <summary>
        /// A value from minValue up to, but not including, maxValue.
        /// </summary>
        public int Next(int minValue, int maxValue)
        {
            if (maxValue <= minValue)
            {
                return minValue;
            }
            return minValue + (int)(NextUInt32() % (uint)(maxValue - minValue));
        }

        /// <summary>
        /// A value from 0 up to, but not including, 1.
        /// </summary>
        public float NextSingle()
        {
            return (NextUInt32() >> 8) * (1.0f / (1 << 24));
        }

        /// <summary>
        /// A value from minValue up to, but not including, maxValue.
        /// </summary>
        public float NextSingle(float minValue, float maxValue)
        {
            return minValue + (NextSingle() * (maxValue - minValue));
        }
    }
}
