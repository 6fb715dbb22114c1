namespace NorreTo.Game
{
    /// <summary>
    /// Names the page of a sprite-sheet animation used as a particle texture; only the name is
    /// kept, the page is read when an animation over it loads.
    /// </summary>
    public sealed class SpriteSheetAnimationTexture
    {
        public SpriteSheetAnimationTexture(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
