/*
 * Which owner a texture belongs to: the content manager, a parent or itself.
 */
namespace NorreTo.Game
{
	internal enum TextureOwner
	{
		ContentManager,
		Parent,
		Self
	}
}
