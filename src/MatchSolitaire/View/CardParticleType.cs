/*
 * Kinds of card particle: Shard, Sparkle and Star.
 */
namespace MatchSolitaire.View
{
    public enum CardParticleType
    {
        Shard,
        Sparkle,
        Star
    }
}
