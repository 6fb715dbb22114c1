/*
 * Picks game seeds, skipping those that a validator loaded from a content file marks as known
 * unsolvable. The validator is loaded once, lazily, and each NextSeed call runs Initialize first.
 * GetSeedStatus does not, so Initialize or NextSeed must have run before it is called.
 */
using NorreTo.PlatformServices;
using NorreTo.Serialization.PortableBinary;

using Microsoft.Xna.Framework;

using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class SeedGenerator
    {
        public static readonly SeedGenerator Instance = new SeedGenerator();

        private SeedValidator _seedValidator;

        private SeedGenerator() { }

        public void Initialize()
        {
            if (_seedValidator == null)
            {
                using (var seedValidationFile = TitleContainer.OpenStream("Content/Data/unsolvable.pbon"))
                {
                    var reader = new PortableBinaryObjectReader(seedValidationFile);
                    _seedValidator = SeedValidator.ReadFrom(reader);
                }
            }
        }

        public int NextSeed(RandomSequenceGenerator random, CardGameParameters cardGameParameters)
        {
            Initialize();

            var seedMask = _seedValidator.GetSeedMask(cardGameParameters);

            int seed;
            do
            {
                // Keeps drawing until the masked value is nonzero and not known unsolvable.
                seed = random.Next() & seedMask;
            }
            while (seed == 0 || IsInvalid(cardGameParameters, seed));

            return seed;
        }

        public int NextSeed(int currentSeed, CardGameParameters cardGameParameters)
        {
            Initialize();

            var seedMask = _seedValidator.GetSeedMask(cardGameParameters);

            // Steps upward from currentSeed under the mask, and returns currentSeed itself when it
            // passes. With a mask of 1023, if 1023 were known unsolvable, it would step to 0,
            // which is rejected, and then to 1.
            int seed = currentSeed & seedMask;
            while (seed == 0 || IsInvalid(cardGameParameters, seed))
            {
                seed = (seed + 1) & seedMask;
            }

            return seed;
        }

        public SeedStatus GetSeedStatus(CardGameParameters cardGameParameters, int seed)
        {
            return _seedValidator.GetSeedStatus(cardGameParameters, seed);
        }

        private bool IsInvalid(CardGameParameters cardGameParameters, int seed)
        {
            return _seedValidator.GetSeedStatus(cardGameParameters, seed) == SeedStatus.KnownUnsolvable;
        }
    }
}
