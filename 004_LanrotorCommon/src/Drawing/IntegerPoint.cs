/*
 * A mutable pair of integer pixel coordinates.
 */
namespace Lanrotor.Common.Drawing
{
    public struct IntegerPoint
    {
        public IntegerPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }
}
