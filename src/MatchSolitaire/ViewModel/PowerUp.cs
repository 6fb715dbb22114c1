/*
 * Defines a fixed set of power ups as static instances, each with an id, display name,
 * description, cost and unit count. The private constructor keeps other code from adding to the
 * set.
 */
namespace MatchSolitaire.ViewModel
{
    public sealed class PowerUp
    {
        private PowerUp(string id, string name, string description, int cost, int units)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Cost = cost;
            this.Units = units;
            // Integer division, and 0 when there are no units; e.g. 25 over 1 unit gives 25, while
            // 25 over 2 would give 12.
            this.CostPerUnit = (units == 0) ? 0 : (cost / units);
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public int Cost { get; }
        public int Units { get; }
        public int CostPerUnit { get; }

        /// <summary>
        /// Costs nothing and has no units, so its CostPerUnit is 0.
        /// </summary>
        public static readonly PowerUp None = new PowerUp("none", "None", "", 0, 0);
        public static readonly PowerUp Undo = new PowerUp("undo", "Undo", "Undoes the last move", 0, 1);
        public static readonly PowerUp Swap = new PowerUp("swap", "Swap", "Swaps a card with a random card!", 25, 1);
        public static readonly PowerUp Shuffle = new PowerUp("shuffle", "Shuffle", "Shuffles a column!", 25, 1);
        public static readonly PowerUp Sink = new PowerUp("sink", "Push", "Pushes a card under the stack!", 25, 1);
        public static readonly PowerUp Wild = new PowerUp("wild", "Wild", "Creates a wild card!", 50, 1);
        public static readonly PowerUp Collect = new PowerUp("collect", "Collect", "Collects a match!", 50, 1);
        public static readonly PowerUp Hint = new PowerUp("hint", "Hint", "Provides a hint!", 50, 1);
    }
}
