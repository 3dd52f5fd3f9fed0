/*
 * Holds a rectangle of whole pixels whose Right and Bottom edges are exclusive, so Width and
 * Height count pixels exactly. It offers an overlap test, a shifted copy and the overlap of two
 * rectangles.
 */
using System;

namespace Lanrotor.Common.Drawing
{
    /// <summary>
    /// A rectangle of whole pixels; Right and Bottom lie just outside it.
    /// </summary>
    public struct IntegerRect
    {
        public IntegerRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public int Left => X;
        public int Top => Y;
        public int Right => X + Width;
        public int Bottom => Y + Height;
        public IntegerPoint TopLeft => new IntegerPoint(X, Y);

        public bool IntersectsWith(IntegerRect rect)
        {
            // The comparisons are strict, so rectangles that only touch do not intersect: one with
            // Right 10 and another with Left 10 return false.
            return rect.Left < Right && Left < rect.Right && rect.Top < Bottom && Top < rect.Bottom;
        }

        public static IntegerRect Offset(IntegerRect rect, int dx, int dy)
        {
            return new IntegerRect(rect.X + dx, rect.Y + dy, rect.Width, rect.Height);
        }

        /// <summary>
        /// The overlap of both rectangles, or an empty rectangle when they do not overlap.
        /// </summary>
        public static IntegerRect Intersect(IntegerRect a, IntegerRect b)
        {
            var left = Math.Max(a.Left, b.Left);
            var top = Math.Max(a.Top, b.Top);
            var right = Math.Min(a.Right, b.Right);
            var bottom = Math.Min(a.Bottom, b.Bottom);

            // A zero or negative overlap in either direction yields the default rectangle, with
            // all four values zero.
            if (right <= left || bottom <= top)
                return new IntegerRect();

            // For example, (0,0,10,10) and (5,5,10,10) give left 5, top 5, right 10 and bottom 10,
            // so the result is (5,5,5,5).
            return new IntegerRect(left, top, right - left, bottom - top);
        }
    }
}
