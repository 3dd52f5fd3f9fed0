namespace Lanrotor.Common.Drawing
{
    public struct IntegerSize
    {
        public static readonly IntegerSize Zero = new IntegerSize(0, 0);

        public IntegerSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// The point at the far corner of a size laid from the origin.
        /// </summary>
        public static explicit operator IntegerPoint(IntegerSize size)
        {
            return new IntegerPoint(size.Width, size.Height);
        }
    }
}
