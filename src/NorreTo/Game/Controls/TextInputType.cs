/*
 * Kinds of text input: Text, Number and Email.
 */
namespace NorreTo.Game.Controls
{
	public enum TextInputType
	{
		Text,
		Number,
		Email,
	}
}
