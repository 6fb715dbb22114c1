/*
 * Contract for playing a coin-collect animation for a reward, returning a TimeSpan.
 */
using System;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public interface ICollectCoinRewardAnimation
    {
        TimeSpan DoCollectCoinRewardAnimation(Reward reward);
    }
}
