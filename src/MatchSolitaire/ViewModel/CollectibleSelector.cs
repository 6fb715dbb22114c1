/*
 * Picks collectible ids one at a time by walking a shuffled list, skipping entries that are not
 * selectable and reshuffling when a pass runs out. A queued collectible can take the next turn if
 * it is unlocked. The last returned id is kept so that the same collectible is not handed out
 * twice in a row. A single shared instance holds this state, and Clear starts a fresh, empty
 * selection.
 */
using System;
using System.Collections.Generic;
using NorreTo.PlatformServices;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class CollectibleSelector
    {
        public static readonly CollectibleSelector Instance = new CollectibleSelector();


        List<Collectible> _collectibles;
        int _currentIndex;
        /// <summary>
        /// Compared against the next pick, even across a reshuffle, to avoid immediate repeats.
        /// </summary>
        CollectibleId _lastSelectedCollectibleId;
        Collectible _queuedCollectible;
        RandomSequenceGenerator _random;


        CollectibleSelector()
        {
            Clear();
        }

        internal void Clear()
        {
            // An existing empty list is reused; a non-empty one is replaced with a new list rather
            // than emptied.
            if (_collectibles == null || (_collectibles.Count > 0))
            {
                _collectibles = new List<Collectible>();
            }
            // -1 makes the next GetNextCollectibleId shuffle before walking.
            _currentIndex = -1;
            _lastSelectedCollectibleId = CollectibleId.None;
            _queuedCollectible = null;
        }

        public void Add(Collectible collectible)
        {
            _collectibles.Add(collectible);
        }

        public CollectibleId GetNextCollectibleId()
        {
            var id = CollectibleId.None;

            // The queued collectible is used once only when unlocked, and is dropped either way;
            // IsSelectable is not checked for it.
            if (_queuedCollectible != null)
            {
                if (_queuedCollectible.IsUnlocked)
                {
                    id = _queuedCollectible.Id;
                    _lastSelectedCollectibleId = id;
                    _queuedCollectible = null;
                    return id;
                }
                _queuedCollectible = null;
            }

            if (_currentIndex < 0)
            {
                Reset();
            }

            if (MoveNext())
            {
                id = Current.Id;
            }
            else
            {
                // End of a pass: reshuffle and walk again. If nothing is selectable, id stays
                // None.
                Reset();
                if (MoveNext())
                {
                    id = Current.Id;
                }
            }

            // Example: with [A,B,C] a pass ends on C and the reshuffle puts C first. C moves to
            // the last slot so it comes up last in this pass, and the item taken from that slot is
            // returned if it is selectable.
            if ((id != CollectibleId.None) && (id == _lastSelectedCollectibleId))
            {
                int lastIndex = _collectibles.Count - 1;
                if (_currentIndex != lastIndex)
                {
                    var swap = _collectibles[lastIndex];
                    _collectibles[lastIndex] = _collectibles[_currentIndex];
                    _collectibles[_currentIndex] = swap;

                    if (swap.IsSelectable)
                    {
                        id = swap.Id;
                    }
                    else if (MoveNext())
                    {
                        id = Current.Id;
                    }
                }
            }

            _lastSelectedCollectibleId = id;
            return id;
        }

        public void QueueNextCollectible(Collectible collectible)
        {
            _queuedCollectible = collectible;
        }


        void Reset()
        {
            if (_random == null)
            {
                // Seeded once, from the tick count, and reused for later shuffles.
                _random = new RandomSequenceGenerator(Environment.TickCount, false);
            }
            if ((_collectibles != null) && (_collectibles.Count > 1))
            {
                _random.Shuffle(_collectibles);
            }
            _currentIndex = -1;
        }

        bool MoveNext()
        {
            if (_collectibles == null)
            {
                return false;
            }
            do
            {
                _currentIndex += 1;
            }
            while ((_currentIndex < _collectibles.Count) && !_collectibles[_currentIndex].IsSelectable);
            // When exhausted the index is left at Count, which GetNextCollectibleId treats as the
            // end of a pass.
            return (_currentIndex < _collectibles.Count);
        }

        Collectible Current => _collectibles[_currentIndex];
    }
}
