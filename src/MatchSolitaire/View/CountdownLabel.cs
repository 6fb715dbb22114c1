/*
 * Label showing the time left until a UTC event. It refreshes its text on the shared
 * CountdownSynchronizer tick and clears the text once the event has passed.
 */
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using System;
using System.Runtime.CompilerServices;

namespace MatchSolitaire.View
{
    internal sealed class CountdownLabel : Label
    {
        private DateTime _endTime = DateTime.MinValue;
        private TimeSpan _nextCountdownUpdate = TimeSpan.MinValue;

        /// <summary>
        /// Starts at MaxValue, so Update does no work until UtcEventTime is assigned.
        /// </summary>
        internal CountdownLabel()
            => _nextCountdownUpdate = TimeSpan.MaxValue;

        internal DateTime UtcEventTime
        {
            get => _endTime;
            set
            {
                // Only UTC times, or default, are accepted. Changing the time blanks the text and
                // sets the next update to MinValue, so the next Update recomputes it at once.
                if (value != default && value.Kind != DateTimeKind.Utc)
                    throw new ArgumentOutOfRangeException(nameof(value));

                if (value != _endTime)
                {
                    _endTime = value;
                    Text = null;
                    _nextCountdownUpdate = TimeSpan.MinValue;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // While the event is ahead, the next refresh is taken from the synchronizer's shared
            // mark, so all countdowns change together. Once it has passed, the text is cleared and
            // MaxValue stops further checks until a new time is set.
            if (gameTime.TotalGameTime > _nextCountdownUpdate)
            {
                var utcNow = DateTime.UtcNow;

                if (UtcEventTime > utcNow)
                {
                    Text = FormatCountdown(utcNow, UtcEventTime);
                    _nextCountdownUpdate = CountdownSynchronizer.Default.NextUpdateGameTime;
                }
                else
                {
                    Text = null;
                    _nextCountdownUpdate = TimeSpan.MaxValue;
                }
            }
        }

        internal static string FormatCountdown(DateTime utcNow, DateTime utcEndTime)
        {
            string text;

            var localEventTime = utcEndTime.ToLocalTime();

            // Compares local calendar dates. An event on another day shows as an upper-cased
            // weekday and short time; an event later today shows the remaining duration.
            if (utcNow.ToLocalTime().Date != localEventTime.Date)
                text = LocalizableString.ToUpper(string.Format(LocalizableString.CurrentCulture, "{0:dddd} {0:t}", localEventTime));
            else
                text = LocalizableString.FormatTimeRemaining(utcEndTime - utcNow);

            return text;
        }
    }
}
