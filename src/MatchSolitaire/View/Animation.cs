using System;
using System.Collections.Generic;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A sequence of groups of animation steps. The steps of one group start together, and the
    /// next group starts when every step of the group has called its completion action. Stop
    /// abandons the sequence: completions that arrive afterwards are ignored.
    /// </summary>
    public sealed class Animation
    {
        private readonly List<List<AnimationAction>> _groups = new List<List<AnimationAction>>();
        private bool _loop;
        private int _generation;

        public Animation()
        {
            _groups.Add(new List<AnimationAction>());
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Adds a step to the current group.
        /// </summary>
        public void Add(AnimationAction action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            _groups[_groups.Count - 1].Add(action);
        }

        /// <summary>
        /// Opens a new group, which waits for the steps added so far.
        /// </summary>
        public void AndThen()
        {
            _groups.Add(new List<AnimationAction>());
        }

        /// <summary>
        /// When set, the sequence starts again from the first group after the last one completes.
        /// </summary>
        public void Loop(bool loop)
        {
            _loop = loop;
        }

        public void Start()
        {
            _generation++;
            IsRunning = true;
            RunGroup(0, _generation);
        }

        public void Stop()
        {
            _generation++;
            IsRunning = false;
        }

        private void RunGroup(int index, int generation)
        {
            // Groups that hold no step are passed straight through. A looping sequence with no
            // step at all stops rather than spinning.
            while (index < _groups.Count && _groups[index].Count == 0)
            {
                index++;
            }

            if (index >= _groups.Count)
            {
                if (_loop && HasSteps())
                {
                    RunGroup(0, generation);
                }
                else
                {
                    IsRunning = false;
                }
                return;
            }

            var group = _groups[index];
            int remaining = group.Count;

            foreach (var action in group.ToArray())
            {
                bool completed = false;
                action(() =>
                {
                    // Each step completes once, and only for the run that started it.
                    if (completed || generation != _generation)
                        return;

                    completed = true;
                    remaining--;

                    if (remaining == 0)
                    {
                        RunGroup(index + 1, generation);
                    }
                });

                if (generation != _generation)
                    return;
            }
        }

        private bool HasSteps()
        {
            foreach (var group in _groups)
            {
                if (group.Count > 0)
                    return true;
            }
            return false;
        }
    }
}
