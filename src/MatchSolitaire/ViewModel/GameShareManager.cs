/*
 * Shares a card game through the platform share service in three forms: as a link, as a link with
 * its solution, or as a link plus a hint and the encoded solution notation. The solution and
 * notation forms need a completed game with at least one recorded move and no power-up moves.
 * CanShareSolution applies the same test, so callers can offer the option only when it will be
 * accepted. The solution and notation paths catch and trace errors and then return false.
 */
namespace MatchSolitaire.ViewModel;

using System;
using System.Threading.Tasks;

using NorreTo.Diagnostics;
using NorreTo.Library;
using NorreTo.Sharing;
using Model;

static class GameShareManager
{
    public static bool CanShareSolution(CardGame game)
    {
        bool canShareSolution = false;
        if (game?.IsComplete == true)
        {
            CardMove[] playerMoves = game.GetMoves();
            // A null or empty move list blocks sharing, as does any power-up move.
            if (playerMoves?.Length > 0 && !HasPowerUps(playerMoves))
                canShareSolution = true;
        }

        return canShareSolution;
    }

    public static async Task<bool> TryShareLink(CardGame game)
    {
        bool didShare = false;
        if (game != null)
        {
            string title = LocalizableString.Localize("Match Solitaire Game Link");
            // Errors here are not caught and reach the caller. The result of TryShareTextAsync is
            // ignored, so true only means the call returned.
            await ShareManager.TryShareTextAsync(game.ToString(CardGameParametersFormat.Link), title);
            didShare = true;
        }

        return didShare;
    }

    public static async Task<bool> TryShareSolution(CardGame game)
    {
        bool didShare = false;
        if (game?.IsComplete == true)
        {
            CardMove[] playerMoves = game.GetMoves();
            if (playerMoves?.Length > 0 && !HasPowerUps(playerMoves))
            {
                string title = LocalizableString.Localize("Match Solitaire Game Solution");

                try
                {
                    await ShareManager.TryShareTextAsync(game.ToString(CardGameParametersFormat.Link, true), title);
                    // Stays false if the share call throws, since the exception skips this line.
                    didShare = true;
                }
                catch (Exception error)
                {
                    Trace.Write(0x88C2E2AE, error);
                }
            }
        }

        return didShare;
    }

    public static async Task<bool> TryShareNotation(CardGame game)
    {
        bool didShare = false;
        if (game?.IsComplete == true)
        {
            CardMove[] playerMoves = game.GetMoves();
            if (playerMoves?.Length > 0 && !HasPowerUps(playerMoves))
            {
                string title = LocalizableString.Localize("Match Solitaire Game Notation");

                try
                {
                    string gameDescription = game.ToString(CardGameParametersFormat.Link);
                    string hint = BuildHint(game);
                    string notation = SolutionEncoding.Default.ToString(game);

                    // The notation is wrapped in '||' Discord spoiler tags, like the hint pieces
                    // BuildHint produces.
                    string text = $"{gameDescription} [{hint}] ||{notation}||";
                    await ShareManager.TryShareTextAsync(text, title);
                    didShare = true;
                }
                catch (Exception error)
                {
                    Trace.Write(0x88C2E2AF, error);
                }
            }
        }

        return didShare;
    }

    /// <summary>
    /// Takes every matchSize-th card of the completed stack, one per completed match, and joins the
    /// value names with '-'. With tags on, matches 1 to 3 each get their own '||' pair, and match 4
    /// onward share one pair that the final '||' closes. Five matches give
    /// ||A||-||B||-||C||-||D-E||.
    /// </summary>
    private static string BuildHint(CardGame game, bool includeDiscordTags = true)
    {
        string hint;
        using (PooledStringBuilder stringBuilder = PooledStringBuilder.Acquire())
        {
            int matchSize = game.MatchSize;
            int count = game.Board.CompletedStack.Count;

            int matchCount = 0;
            for (int i = 0; i < count; i += matchSize)
            {
                matchCount++;

                if (matchCount > 1)
                    stringBuilder.Append('-');

                if (includeDiscordTags)
                {
                    if (matchCount == 1)
                        stringBuilder.Append("||");
                    else if (matchCount == 2 || matchCount == 3 || matchCount == 4)
                        stringBuilder.Append("||");
                }

                CardValue value = game.Board.CompletedStack.GetAt(i).Value;
                stringBuilder.Append(Card.GetValueName(value));

                if (includeDiscordTags)
                {
                    if (matchCount == 1 || matchCount == 2 || matchCount == 3)
                        stringBuilder.Append("||");
                }
            }

            if (includeDiscordTags)
                stringBuilder.Append("||");

            hint = stringBuilder.ToString();
        }

        return hint;
    }

    /// <summary>
    /// Null or empty move lists count as having no power-ups.
    /// </summary>
    private static bool HasPowerUps(CardMove[] playerMoves)
    {
        bool hasPowerUps = false;
        if (playerMoves?.Length > 0)
        {
            foreach (CardMove move in playerMoves)
            {
                CardMoveType moveType = move.MoveType;
                // Any move type other than a plain move, match or deal counts as a power-up and blocks
                // sharing.
                if (moveType != CardMoveType.Move
                    && moveType != CardMoveType.Match
                    && moveType != CardMoveType.Deal)
                {
                    hasPowerUps = true;
                    break;
                }
            }
        }

        return hasPowerUps;
    }
}
