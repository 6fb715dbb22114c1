/*
 * Runs an action and then repeats it on request, spacing attempts by a list of delays in seconds.
 * StartOrContinue runs the action at once when idle and ignores calls while an attempt is pending.
 * The caller then reports FailAsync, which schedules the next attempt, or Succeed, which resets
 * the policy. A non-null stored action marks a policy in progress.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Diagnostics;

namespace NorreTo.Library
{
    internal sealed class RetryPolicy
    {
        private int _retryCount;
        /// <summary>
        /// Set just before each invocation, so a delay counts from the start of that attempt; a
        /// failure reported later than the delay waits zero.
        /// </summary>
        private DateTime _nextRetryTime;
        private readonly int[] _delays;
        private uint _tag;
        private Action _action;
        
        public RetryPolicy(params int[] delays)
        {
            if (delays == null)
                throw new ArgumentNullException("delays");

            _delays = delays;
            _retryCount = 0;
        }

        public Task StartOrContinue(uint tag, Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action").WithTag(tag);

            // If a retry policy is in progress, then ignore this call and continue.
            if (_action != null)
            {
                Trace.Write(_tag, "Continue retry policy");
                return Task.CompletedTask;
            }

            _tag = tag;
            _action = action;
            _retryCount = 0;

            Trace.Write(_tag, "Start retry policy");
            return WaitAndRetryAsync();
        }

        public Task FailAsync()
        {
            Trace.Write(_tag, "Fail retry policy");
            return WaitAndRetryAsync();
        }

        public void Succeed()
        {
            Trace.Write(_tag, "Succeed retry policy");
            Reset();
        }

        private void Reset()
        {
            _action = null;
            _retryCount = 0;
            _nextRetryTime = default(DateTime);
        }

        private async Task WaitAndRetryAsync()
        {
            Action action = _action;

            if (action == null)
            {
                Trace.Write(_tag, "Ignoring retry policy for completed task");
                return;
            }

            // With delays {1, 5}, Start runs the action at once. The first FailAsync waits out the
            // rest of that second and runs it again. The second FailAsync ends here, so the action
            // runs at most delays.Length times.
            if (_retryCount >= _delays.Length)
            {
                Trace.Write(_tag, "Max retries");
                Reset();
                return;
            }

            if (_retryCount > 0)
            {
                TimeSpan interval;
                DateTime now = DateTime.UtcNow;

                if (now < _nextRetryTime)
                {
                    interval = (_nextRetryTime - now);
                }
                else
                {
                    interval = TimeSpan.Zero;
                }

                Trace.Write(_tag, $"Retry {_retryCount} delay: {interval}");

                if (interval > TimeSpan.Zero)
                {
                    await Task.Delay(interval);
                }
            }

            _nextRetryTime = (DateTime.UtcNow + TimeSpan.FromSeconds(_delays[_retryCount]));
            _retryCount++;

            // An exception from the action surfaces through the returned Task. The policy stays in
            // progress, because only Succeed or running out of delays resets it.
            action.Invoke();
        }
    }
}
