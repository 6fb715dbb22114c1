/*
 * Adds a DrawContext extension that outlines a rectangle with four lines of one color and width.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;
using System.Runtime.CompilerServices;

namespace MatchSolitaire.View
{
    public static class DrawContextExtensions
    {
        public static void DrawRectangleOutline(this DrawContext context, Rectangle rectangle, Color color, float lineWidth)
        {
            // Lines run clockwise from the top-left corner, each starting where the previous one
            // ends; for X 10, Y 20, width 30 and height 40 the corners are (10,20), (40,20),
            // (40,60) and (10,60).
            context.DrawLine(new Vector2(rectangle.Left, rectangle.Top), new Vector2(rectangle.Right, rectangle.Top), color, lineWidth);
            context.DrawLine(new Vector2(rectangle.Right, rectangle.Top), new Vector2(rectangle.Right, rectangle.Bottom), color, lineWidth);
            context.DrawLine(new Vector2(rectangle.Right, rectangle.Bottom), new Vector2(rectangle.Left, rectangle.Bottom), color, lineWidth);
            context.DrawLine(new Vector2(rectangle.Left, rectangle.Bottom), new Vector2(rectangle.Left, rectangle.Top), color, lineWidth);
        }
    }
}
