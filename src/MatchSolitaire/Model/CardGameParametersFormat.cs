/*
 * Names three formats for card game parameters: Identifier, Display and Link.
 */
namespace MatchSolitaire.Model
{
	public enum CardGameParametersFormat
	{
		Identifier,
		Display,
		Link
	}
}
