/*
 * Combinable bit flags for game variants. Open is 0, meaning no flag is set.
 */
using System;

namespace MatchSolitaire.Model
{
    [Flags]
    public enum GameType
    {
        Open = 0,
        Closed = 1,
        HalfDeal = 1 << 1,
        Blockers = 1 << 2,
        ItemCollect = 1 << 3,
        Planters = 1 << 4
    }
}
