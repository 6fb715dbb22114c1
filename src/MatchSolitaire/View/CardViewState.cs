/*
 * Flags and a suit color that together describe one card's visual state. As struct fields, all
 * flags default to false.
 */
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public struct CardViewState
    {
        public SuitColor SuitColor;
        
        public bool IsSelected;
        public bool IsHighlighted;
        public bool IsEnabled;
        public bool IsDropTarget;

        public bool IsDarkMode;

        public bool IsWild;
        public bool IsHint;
    }
}
