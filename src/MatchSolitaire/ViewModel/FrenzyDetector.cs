using System;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Detects games started in rapid succession by keeping a ring of the last three game times.
    /// </summary>
    public sealed class FrenzyDetector
    {
        /// <summary>Instance of the FrenzyDetector for the game.</summary>
        public static readonly FrenzyDetector Instance = new FrenzyDetector();

        /// <summary>
        /// The minimum amount of time that needs to pass between three games to not be considered a frenzy.
        /// </summary>
        private static readonly TimeSpan MinimumFrenzyDuration = TimeSpan.FromSeconds(5);

        private int _nextSample;
        private TimeSpan[] _samples = new TimeSpan[3];

        private FrenzyDetector()
        {
        }

        /// <summary>
        /// Returns true when this call comes within 5 s of the call three calls back. Calls at 10,
        /// 11, 12 and 13 s give 13 - 10 = 3 s, a frenzy. The first three calls after a reset never
        /// count.
        /// </summary>
        public bool IsFrenzy(TimeSpan totalGameTime)
        {
            var oldestSample = _samples[_nextSample];

            _samples[_nextSample] = totalGameTime;
            ++_nextSample;

            if (_nextSample >= _samples.Length)
                _nextSample = 0;

            TimeSpan delta;

            // An empty slot, or a sample of exactly zero, counts as no history.
            if (oldestSample == default(TimeSpan))
                delta = TimeSpan.MaxValue;
            else
                delta = totalGameTime - oldestSample;

            return (delta < MinimumFrenzyDuration);
        }

        public void Reset()
        {
            _nextSample = 0;

            for (int i = 0; i < _samples.Length; ++i)
                _samples[i] = default(TimeSpan);
        }
    }
}
