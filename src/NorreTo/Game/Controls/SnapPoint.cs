using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// A scroll position a scroll view comes to rest at; only the coordinate along the view's
    /// scroll orientation counts.
    /// </summary>
    public struct SnapPoint
    {
        public SnapPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }

        public static implicit operator Vector2(SnapPoint snapPoint)
        {
            return new Vector2(snapPoint.X, snapPoint.Y);
        }
    }
}
