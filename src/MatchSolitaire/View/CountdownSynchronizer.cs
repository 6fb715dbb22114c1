/*
 * Shared one-second clock. Whenever Update sees game time reach NextUpdateGameTime, it moves the
 * mark to one second past the current game time. Countdown labels schedule their next refresh at
 * that mark, so they tick together.
 */
using Microsoft.Xna.Framework;
using System;

namespace MatchSolitaire.View
{
    internal sealed class CountdownSynchronizer
    {
        internal CountdownSynchronizer()
            => NextUpdateGameTime = TimeSpan.Zero;

        internal void Update(GameTime gameTime)
        {
            if (gameTime.TotalGameTime >= NextUpdateGameTime)
                NextUpdateGameTime = gameTime.TotalGameTime.Add(TimeSpan.FromSeconds(1));
        }

        internal TimeSpan NextUpdateGameTime;

        internal static readonly CountdownSynchronizer Default = new CountdownSynchronizer();
    }
}
