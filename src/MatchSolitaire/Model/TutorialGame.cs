/*
 * Returns a newly built CardGame for each of three tutorial levels. Each method lists the deal
 * slot by slot, creates an open single-suit game with match size 3, sets SingleSuit to the suit
 * every card in the list uses, and passes the list to Deal with one MagicBear collectible. The
 * levels differ only in suit, in the order of cards and null slots, and in deckCount. In every
 * level each card value appears exactly three times, and the number of distinct values equals the
 * deckCount passed.
 */
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// Builds the fixed, non-random deals for the three tutorial levels, each an open game of
    /// three-card matches in a single suit, dealt over the derived four columns.
    /// </summary>
    public static class TutorialGame
    {
        /// <summary>
        /// Hearts deal: sixteen slots holding fifteen cards, Ace through Five three times each,
        /// with the null in the fourth slot. The list is positional, so inserting or removing an
        /// entry shifts every card after it.
        /// </summary>
        public static CardGame CreateGameLevel1()
        {
            var collectibles = new[] { CollectibleId.MagicBear };
            var cards = new List<Card>();
            cards.Add(new Card(CardSuit.Hearts, CardValue.Ace));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Ace));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Ace));
            cards.Add(null);
            cards.Add(new Card(CardSuit.Hearts, CardValue.Five));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Two));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Two));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Two));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Four));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Four));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Five));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Five));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Three));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Three));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Four));
            cards.Add(new Card(CardSuit.Hearts, CardValue.Three));
            // deckCount 5 sits beside sixteen slots, fifteen cards and one null; this count and
            // the list have to be changed together.
            var parameters = CardGameParameters.Create(matchSize: 3, suitCount: 1, deckCount: 5, GameType.Open);
            var game = CardGame.Create(parameters);
            game.SingleSuit = CardSuit.Hearts;
            game.Deal(cards, collectibles);
            return game;
        }

        /// <summary>
        /// Diamonds deal: twelve slots holding Ace, Two and Three three times each, with nulls in
        /// the third, fourth and eighth slots. Those three distinct values line up with the
        /// deckCount of 3 below.
        /// </summary>
        public static CardGame CreateGameLevel2()
        {
            var collectibles = new[] { CollectibleId.MagicBear };
            var cards = new List<Card>();
            cards.Add(new Card(CardSuit.Diamonds, CardValue.Three));
            cards.Add(new Card(CardSuit.Diamonds, CardValue.Two));
            cards.Add(null);
            cards.Add(null);
            cards.Add(new Card(CardSuit.Diamonds, CardValue.Two));
            cards.Add(new Card(CardSuit.Diamonds, CardValue.Ace));
            cards.Add(new Card(CardSuit.Diamonds, CardValue.Ace));
            cards.Add(null);
            cards.Add(new Card(CardSuit.Diamonds, CardValue.Ace));
            cards.Add(new Card(CardSuit.Diamonds, CardValue.Three));
            cards.Add(new Card(CardSuit.Diamonds, CardValue.Two));
            cards.Add(new Card(CardSuit.Diamonds, CardValue.Three));
            // deckCount 3 here against nine cards.
            var parameters = CardGameParameters.Create(matchSize: 3, suitCount: 1, deckCount: 3, GameType.Open);
            var game = CardGame.Create(parameters);
            game.SingleSuit = CardSuit.Diamonds;
            game.Deal(cards, collectibles);
            return game;
        }

        /// <summary>
        /// Spades deal: sixteen slots like level 1, but the single null comes first, followed by
        /// Ace through Five three times each in a different order.
        /// </summary>
        public static CardGame CreateGameLevel3()
        {
            var collectibles = new[] { CollectibleId.MagicBear };
            var cards = new List<Card>();
            cards.Add(null);
            cards.Add(new Card(CardSuit.Spades, CardValue.Two));
            cards.Add(new Card(CardSuit.Spades, CardValue.Ace));
            cards.Add(new Card(CardSuit.Spades, CardValue.Ace));
            cards.Add(new Card(CardSuit.Spades, CardValue.Two));
            cards.Add(new Card(CardSuit.Spades, CardValue.Five));
            cards.Add(new Card(CardSuit.Spades, CardValue.Ace));
            cards.Add(new Card(CardSuit.Spades, CardValue.Five));
            cards.Add(new Card(CardSuit.Spades, CardValue.Three));
            cards.Add(new Card(CardSuit.Spades, CardValue.Four));
            cards.Add(new Card(CardSuit.Spades, CardValue.Two));
            cards.Add(new Card(CardSuit.Spades, CardValue.Five));
            cards.Add(new Card(CardSuit.Spades, CardValue.Four));
            cards.Add(new Card(CardSuit.Spades, CardValue.Three));
            cards.Add(new Card(CardSuit.Spades, CardValue.Four));
            cards.Add(new Card(CardSuit.Spades, CardValue.Three));
            // Five distinct values here, so the parameters are the same as level 1. If a value is
            // added or dropped, deckCount has to follow.
            var parameters = CardGameParameters.Create(matchSize: 3, suitCount: 1, deckCount: 5, GameType.Open);
            var game = CardGame.Create(parameters);
            game.SingleSuit = CardSuit.Spades;
            game.Deal(cards, collectibles);
            return game;
        }
    }
}
