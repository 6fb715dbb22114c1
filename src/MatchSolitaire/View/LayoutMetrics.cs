using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Defines the arrangement of the main card panels.
    /// </summary>
    internal abstract class LayoutMetrics
    {
        public static readonly LayoutMetrics LandscapeRight = new LandscapeLayoutMetrics();
        public static readonly LayoutMetrics Portrait = new PortraitLayoutMetrics();

        /// <summary>
        /// Defaults to portrait until orientation is known; reassigned on startup and orientation
        /// change. Declared after Portrait, whose initializer must have run first.
        /// </summary>
        public static LayoutMetrics Current = LayoutMetrics.Portrait;

        /// <summary>
        /// Virtual scene size is set by each subclass; the shared limits are the same for both
        /// orientations.
        /// </summary>
        public LayoutMetrics()
        {
            MaximumColumnWidth = 80;
            MaximumCardStackSpacing = 0.35f;
        }

        public Size VirtualSceneSize { get; protected set; }
        public int MaximumColumnWidth { get; }
        public float MaximumCardStackSpacing { get; }
        public Size TileSize = new Size(330, 170);
        public int TilesSpacing = 180;
        public Size NarrowTileSize = new Size(330, 85);
        public int NarrowTilesSpacing = 90;

        public abstract bool IsLandscape { get; }
        public abstract Rectangle TitleBounds { get; }
        public abstract int TilesTop { get; }
    }

    /// <summary>
    /// Defines the arrangement of the main card panels in when the phone is in portrait.
    /// </summary>
    internal class PortraitLayoutMetrics : LayoutMetrics
    {
        internal PortraitLayoutMetrics()
        {
            // All portrait layout values are in this 360 by 640 virtual space.
            VirtualSceneSize = new Size(360, 640);
        }

        public override bool IsLandscape
        {
            get { return false; }
        }

        public override Rectangle TitleBounds
        {
            get { return new Rectangle(0, 10, 360, 60); }
        }

        public override int TilesTop
        {
            get { return 10; }
        }
    }

    /// <summary>
    /// Defines the arrangement of the main card panels in when the phone is in landscape.
    /// </summary>
    internal class LandscapeLayoutMetrics : LayoutMetrics
    {
        internal LandscapeLayoutMetrics()
        {
            // All landscape layout values are in this 640 by 480 virtual space.
            VirtualSceneSize = new Size(640, 480);
        }

        public override bool IsLandscape
        {
            get { return true; }
        }

        public override Rectangle TitleBounds
        {
            get { return new Rectangle(0, 10, 640, 60); }
        }

        public override int TilesTop
        {
            get { return 0; }
        }
    }
}
