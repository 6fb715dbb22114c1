/*
 * Creates a fixed set of shared collectibles, one static field per listed id, through a private
 * constructor, so no other instances can exist. Each keeps its id plus two mutable flags, unlocked
 * and selectable. Reading IsUnlocked combines the stored flag with a static debug switch, so debug
 * mode can show every collectible as unlocked without touching any stored state. ToString gives
 * the id's enum name.
 */
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// A character or item the player collects, one instance per <see cref="CollectibleId"/>. The
    /// journey unlocks them as sections and subsections are finished.
    /// </summary>
    public sealed class Collectible
    {
        /// <summary>
        /// These instances are static, readonly and shared, so setting IsUnlocked or IsSelectable
        /// through any reference changes it for every holder of that collectible.
        /// </summary>
        public static readonly Collectible SoccerElephant = new Collectible(CollectibleId.SoccerElephant);
        public static readonly Collectible PartyPlatypus = new Collectible(CollectibleId.PartyPlatypus);
        public static readonly Collectible TutuPig = new Collectible(CollectibleId.TutuPig);
        public static readonly Collectible MagicBear = new Collectible(CollectibleId.MagicBear);
        public static readonly Collectible JugglingSloth = new Collectible(CollectibleId.JugglingSloth);
        public static readonly Collectible BusinessDeer = new Collectible(CollectibleId.BusinessDeer);
        public static readonly Collectible UnicycleHippo = new Collectible(CollectibleId.UnicycleHippo);
        public static readonly Collectible SkateboardDog = new Collectible(CollectibleId.SkateboardDog);
        public static readonly Collectible BasketballGiraffe = new Collectible(CollectibleId.BasketballGiraffe);
        public static readonly Collectible KaraokeChicken = new Collectible(CollectibleId.KaraokeChicken);
        public static readonly Collectible Coin = new Collectible(CollectibleId.Coin);
        public static readonly Collectible Wildcard = new Collectible(CollectibleId.Wildcard);
        public static readonly Collectible Collect = new Collectible(CollectibleId.Collect);
        public static readonly Collectible Sink = new Collectible(CollectibleId.Sink);
        public static readonly Collectible Penguin = new Collectible(CollectibleId.Penguin);
        public static readonly Collectible Pigeon = new Collectible(CollectibleId.Pigeon);
        public static readonly Collectible Owl = new Collectible(CollectibleId.Owl);
        public static readonly Collectible Crane = new Collectible(CollectibleId.Crane);
        public static readonly Collectible Camel = new Collectible(CollectibleId.Camel);
        public static readonly Collectible Rhino = new Collectible(CollectibleId.Rhino);
        public static readonly Collectible Goat = new Collectible(CollectibleId.Goat);
        public static readonly Collectible Rabbit = new Collectible(CollectibleId.Rabbit);
        public static readonly Collectible Beaver = new Collectible(CollectibleId.Beaver);
        public static readonly Collectible Bison = new Collectible(CollectibleId.Bison);
        public static readonly Collectible Hint = new Collectible(CollectibleId.Hint);
        public static readonly Collectible Lion = new Collectible(CollectibleId.Lion);
        public static readonly Collectible Turtle = new Collectible(CollectibleId.Turtle);
        public static readonly Collectible Dragon = new Collectible(CollectibleId.Dragon);
        public static readonly Collectible Dolphin = new Collectible(CollectibleId.Dolphin);
        public static readonly Collectible Kangaroo = new Collectible(CollectibleId.Kangaroo);
        public static readonly Collectible Snail = new Collectible(CollectibleId.Snail);
        public static readonly Collectible Octopus = new Collectible(CollectibleId.Octopus);
        public static readonly Collectible Chameleon = new Collectible(CollectibleId.Chameleon);
        public static readonly Collectible Hedgehog = new Collectible(CollectibleId.Hedgehog);
        public static readonly Collectible Husky = new Collectible(CollectibleId.Husky);
        public static readonly Collectible Otters = new Collectible(CollectibleId.Otters);
        public static readonly Collectible Orangutan = new Collectible(CollectibleId.Orangutan);
        public static readonly Collectible Nessie = new Collectible(CollectibleId.Nessie);
        public static readonly Collectible MythicDragon = new Collectible(CollectibleId.MythicDragon);
        public static readonly Collectible Pegasus = new Collectible(CollectibleId.Pegasus);
        public static readonly Collectible Lloodle = new Collectible(CollectibleId.Lloodle);
        public static readonly Collectible Phoenix = new Collectible(CollectibleId.Phoenix);
        /// <summary>
        /// Each numbered entry is its own instance with its own flags; nothing in this class ties
        /// its unlocked state to the unnumbered Nessie or to the other numbered ones.
        /// </summary>
        public static readonly Collectible Nessie1 = new Collectible(CollectibleId.Nessie1);
        public static readonly Collectible Nessie2 = new Collectible(CollectibleId.Nessie2);
        public static readonly Collectible Nessie3 = new Collectible(CollectibleId.Nessie3);
        public static readonly Collectible MythicDragon1 = new Collectible(CollectibleId.MythicDragon1);
        public static readonly Collectible MythicDragon2 = new Collectible(CollectibleId.MythicDragon2);
        public static readonly Collectible MythicDragon3 = new Collectible(CollectibleId.MythicDragon3);
        public static readonly Collectible Pegasus1 = new Collectible(CollectibleId.Pegasus1);
        public static readonly Collectible Pegasus2 = new Collectible(CollectibleId.Pegasus2);
        public static readonly Collectible Pegasus3 = new Collectible(CollectibleId.Pegasus3);
        public static readonly Collectible Lloodle1 = new Collectible(CollectibleId.Lloodle1);
        public static readonly Collectible Lloodle2 = new Collectible(CollectibleId.Lloodle2);
        public static readonly Collectible Lloodle3 = new Collectible(CollectibleId.Lloodle3);
        public static readonly Collectible Phoenix1 = new Collectible(CollectibleId.Phoenix1);
        public static readonly Collectible Phoenix2 = new Collectible(CollectibleId.Phoenix2);
        public static readonly Collectible Phoenix3 = new Collectible(CollectibleId.Phoenix3);
        public static readonly Collectible FinalTrophy = new Collectible(CollectibleId.FinalTrophy);

        /// <summary>
        /// Holds only the player's real unlocked state; the debug switch is applied when IsUnlocked
        /// is read, never stored here.
        /// </summary>
        private bool _isUnlocked;

        /// <summary>
        /// Because the constructor is private, the static fields are the only instances, so
        /// comparing references is enough to tell two collectibles apart.
        /// </summary>
        private Collectible(CollectibleId id)
        {
            this.Id = id;
        }

        /// <summary>
        /// While set, every collectible reads as unlocked (developer mode).
        /// </summary>
        public static bool IsDebugModeEnabled { get; set; }

        /// <summary>
        /// Set once in the constructor and never changed, so a collectible's identity is fixed.
        /// </summary>
        public CollectibleId Id { get; }

        /// <summary>
        /// Whether the player has unlocked this collectible; always true in debug mode.
        /// </summary>
        public bool IsUnlocked
        {
            // Example: with the stored flag false, this reads true while debug mode is on and
            // false again once it is off. Reading it in debug mode and writing the result back
            // would store true for good.
            get { return _isUnlocked || IsDebugModeEnabled; }
            // Writes the stored flag whatever the debug mode, so setting false while debug mode is
            // on still reads true until debug mode is turned off.
            set { _isUnlocked = value; }
        }

        /// <summary>
        /// Whether this collectible can be chosen to appear on cards.
        /// </summary>
        public bool IsSelectable { get; set; }

        public override string ToString()
        {
            // Returns the enum member's name, so Collectible.TutuPig prints as "TutuPig".
            return this.Id.ToString();
        }
    }
}
