/*
 * Holds components that can be added, removed or cleared under a lock, while Update iterates a
 * copied array. Changes made during an update, including from inside a component's own Update,
 * take effect on the next call. A dirty flag marks when the copy must be rebuilt.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class ComponentCollection
    {
        List<Component> _components;
        IEnumerable<Component> _snapshot;
        bool _isDirty;
        private readonly object _syncObject = new object();

        public ComponentCollection(int capacity = 0)
        {
            if (capacity == 0)
            {
                _components = new List<Component>();
            }
            else
            {
                _components = new List<Component>(capacity);
            }
            // An empty starting snapshot lets Update run before any Add without a null check.
            _snapshot = new Component[0];
        }

        public void Add(Component component)
        {
            // Rejecting null here means Update never calls through a null entry.
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            lock(_syncObject)
            {
                _components.Add(component);
                _isDirty = true;
            }
        }

        public bool Remove(Component component)
        {
            var result = false;
            lock (_syncObject)
            {
                result = _components.Remove(component);
                if (result)
                {
                    _isDirty = true;
                }
            }
            return result;
        }

        public void Clear()
        {
            lock (_syncObject)
            {
                _components.Clear();
                _isDirty = true;
            }
        }

        void Snapshot()
        {
            // The unlocked check skips the lock when nothing changed, and the recheck inside the
            // lock stops two callers from both rebuilding the array.
            if (_isDirty)
            {
                lock (_syncObject)
                {
                    if (_isDirty)
                    {
                        _snapshot = _components.ToArray();
                        _isDirty = false;
                    }
                }
            }
        }

        public void Update(GameTime gameTime)
        {
            if (_isDirty)
                Snapshot();

            // The snapshot array is iterated rather than the list, so Add or Remove during this
            // loop cannot disturb it.
            foreach (var component in _snapshot)
            {
                component.Update(gameTime);
            }
        }
    }
}
