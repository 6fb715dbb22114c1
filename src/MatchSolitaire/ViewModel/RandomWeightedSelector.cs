/*
 * Picks a value at random with chances in proportion to integer weights. It stores each value as
 * many times as its weight and draws one list position. E.g. A with weight 3 and B with weight 1
 * fill four slots, three of them A.
 */
namespace MatchSolitaire.ViewModel
{
    using System;
    using System.Collections.Generic;
    using NorreTo.PlatformServices;

    public sealed class RandomWeightedSelector<TValue>
    {
        private List<TValue> _values;

        public RandomWeightedSelector()
        {
            _values = new List<TValue>();
        }

        public void AddSelection(int weight, TValue value)
        {
            // A weight of 0 or less adds nothing, and each unit of weight costs one list entry.
            for (int i = 0; i < weight; i++)
            {
                _values.Add(value);
            }
        }

        public bool TrySelect(int seed, out TValue selection)
        {
            // An empty selector returns false with the default value.
            if (_values == null || _values.Count == 0)
            {
                selection = default(TValue);
                return false;
            }

            // A new generator is built from the seed on each call.
            var random = new RandomSequenceGenerator(seed, false);
            return this.TrySelect(random, out selection);
        }

        public bool TrySelect(RandomSequenceGenerator random, out TValue selection)
        {
            if (_values == null || _values.Count == 0)
            {
                selection = default(TValue);
                return false;
            }

            int index = random.Next(0, _values.Count);
            selection = _values[index];
            return true;
        }
    }
}
