using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Encapsulates control origin positioning.
    /// </summary>
    public struct Origin
    {
        /// <summary>
        /// Fractions of the control's size, not pixels: (0,0) is the top-left and (1,1) the
        /// bottom-right, so Center on a control 200 wide and 100 tall falls at (100, 50).
        /// default(Origin) is (0,0), the same as TopLeft, and skips the range check.
        /// </summary>
        internal Vector2 Vector2;

        /// <summary>
        /// Specifies a custom origin.
        /// </summary>
        /// <remarks>
        /// Specifies a custom origin that is any position within [0,1].
        /// </remarks>
        public Origin(float x, float y)
        {
            // Both ends are inclusive, so 0 and 1 pass. NaN passes too, since every comparison
            // with NaN is false. The presets below go through this same check.
            if (x < 0 || x > 1)
            {
                throw new System.ArgumentOutOfRangeException("x");
            }
            if (y < 0 || y > 1)
            {
                throw new System.ArgumentOutOfRangeException("y");
            }
            Vector2 = new Vector2(x, y);
        }

        /// <summary>
        /// The x-coordinate of the origin.
        /// </summary>
        public float X
        {
            // Read-only from outside the assembly; only internal code can change Vector2.
            get { return Vector2.X; }
        }

        /// <summary>
        /// The y-coordinate of the origin.
        /// </summary>
        public float Y
        {
            get { return Vector2.Y; }
        }

        /// <summary>
        /// Specifies the top-left corner of the control as origin.
        /// </summary>
        /// <remarks>
        /// Specifies the top-left corner of the control as origin. That is (0,0).
        /// </remarks>
        public static readonly Origin TopLeft = new Origin(0, 0);

        /// <summary>
        /// Specifies the top-center of the control as origin.
        /// </summary>
        /// <remarks>
        /// Specifies the top-center of the control as origin. That is (0.5,0).
        /// </remarks>
        public static readonly Origin TopCenter = new Origin(.5f, 0);

        /// <summary>
        /// Specifies the top-right corner of the control as origin.
        /// </summary>
        /// <remarks>
        /// Specifies the top-right corner of the control as origin. That is (1.0,0).
        /// </remarks>
        public static readonly Origin TopRight = new Origin(1f, 0);

        /// <summary>
        /// Specifies the middle-left of the control as origin.
        /// </summary>
        /// <remarks>
        /// Specifies the middle-left of the control as origin. That is (0,0.5).
        /// </remarks>
        public static readonly Origin MiddleLeft = new Origin(0, .5f);

        /// <summary>
        /// Specifies the middle-center of the control as origin.
        /// </summary>
        /// <remarks>
        /// Specifies the middle-center of the control as origin. That is (0.5,0.5).
        /// </remarks>
        public static readonly Origin Center = new Origin(0.5f, 0.5f);

        /// <summary>
        /// Specifies the middle-right of the control as origin.
        /// </summary>
        /// <remarks>
        /// Specifies the middle-right of the control as origin. That is (1,0.5).
        /// </remarks>
        public static readonly Origin MiddleRight = new Origin(1, .5f);

        /// <summary>
        /// Specifies the bottom-left corner of the control as origin.
        /// </summary>
        /// <remarks>
        /// Specifies the bottom-left corner of the control as origin. That is (0,1).
        /// </remarks>
        public static readonly Origin BottomLeft = new Origin(0, 1);

        /// <summary>
        /// Specifies the bottom-center of the control as origin.
        /// </summary>
        /// <remarks>
        /// Specifies the bottom-center of the control as origin. That is (0.5,1).
        /// </remarks>
        public static readonly Origin BottomCenter = new Origin(.5f, 1);

        /// <summary>
        /// Specifies the bottom-right corner of the control as origin.
        /// </summary>
        /// <remarks>
        /// Specifies the bottom-right corner of the control as origin. That is (1,1).
        /// </remarks>
        public static readonly Origin BottomRight = new Origin(1, 1);
    }
}
