namespace Lanrotor.Common.Drawing
{
    /// <summary>
    /// A 32-bit color laid out as 0xAARRGGBB, the pixel value of a 32-bit ARGB (BGRA in memory)
    /// buffer.
    /// </summary>
    public struct ColorArgb
    {
        private readonly uint _argb;

        private ColorArgb(uint argb)
        {
            _argb = argb;
        }

        public static ColorArgb Transparent => new ColorArgb(0);

        public uint Argb => _argb;

        /// <summary>
        /// Combines alpha with a 0xRRGGBB value.
        /// </summary>
        public static ColorArgb FromArgb(byte a, int rgb)
        {
            return new ColorArgb(((uint)a << 24) | ((uint)rgb & 0xffffff));
        }

        public static ColorArgb FromArgb(byte a, byte r, byte g, byte b)
        {
            return new ColorArgb(((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b);
        }

        /// <summary>
        /// An opaque color from a 0xRRGGBB value.
        /// </summary>
        public static ColorArgb FromRgb(int rgb)
        {
            return FromArgb(0xff, rgb);
        }

        public static ColorArgb FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(0xff, r, g, b);
        }
    }
}
