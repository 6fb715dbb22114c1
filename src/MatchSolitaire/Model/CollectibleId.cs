/*
 * Collectible ids with explicit numbers, so reordering members leaves stored values unchanged.
 * None is 0, which is also the default value. The numbering has gaps, with 5, 7, 12 and 14 unused,
 * so the values are not a dense range.
 */
namespace MatchSolitaire.Model
{
    public enum CollectibleId
    {
        None = 0,

        SoccerElephant = 1,
        PartyPlatypus = 2,
        TutuPig = 3,
        MagicBear = 4,
        JugglingSloth = 6,
        BusinessDeer = 8,
        UnicycleHippo = 9,
        SkateboardDog = 10,
        BasketballGiraffe = 11,
        KaraokeChicken = 13,
        Coin = 15,
        Wildcard = 16,
        Collect = 17,
        Sink = 18,
        Penguin = 19,
        Pigeon = 20,
        Owl = 21,
        Crane = 22,
        Camel = 23,
        Rhino = 24,
        Goat = 25,
        Rabbit = 26,
        Beaver = 27,
        Bison = 28,
        Hint = 29,
        Lion = 30,
        Turtle = 31,
        Dragon = 32,
        Dolphin = 33,
        Kangaroo = 34,
        Snail = 35,
        Octopus = 36,
        Chameleon = 37,
        Hedgehog = 38,
        Husky = 39,
        Otters = 40,
        Orangutan = 41,
        Nessie = 42,
        MythicDragon = 43,
        Pegasus = 44,
        Lloodle = 45,
        Phoenix = 46,
        /// <summary>
        /// Nessie, MythicDragon, Pegasus, Lloodle and Phoenix are 42 to 46. Their three numbered
        /// variants each follow in blocks of three from 47 to 61, for example Pegasus1 to Pegasus3
        /// as 53 to 55.
        /// </summary>
        Nessie1 = 47,
        Nessie2 = 48,
        Nessie3 = 49,
        MythicDragon1 = 50,
        MythicDragon2 = 51,
        MythicDragon3 = 52,
        Pegasus1 = 53,
        Pegasus2 = 54,
        Pegasus3 = 55,
        Lloodle1 = 56,
        Lloodle2 = 57,
        Lloodle3 = 58,
        Phoenix1 = 59,
        Phoenix2 = 60,
        Phoenix3 = 61,
        /// <summary>
        /// FinalTrophy, 62, is the highest value.
        /// </summary>
        FinalTrophy = 62
    }
}
