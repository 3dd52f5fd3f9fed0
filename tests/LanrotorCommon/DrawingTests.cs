/*
 * Draws a clipped rectangle, two lines and a block move into an 8 by 6 pixel buffer, then checks
 * single pixels.
 */
using System.Runtime.InteropServices;
using Lanrotor.Common.Drawing;
using Xunit;

namespace Tests.LanrotorCommon
{
    public class DrawingTests
    {
        [Fact]
        public void RenderBitmap_FillsAndDrawsIntoItsPixelBuffer()
        {
            const int width = 8, height = 6;
            var pixels = new byte[width * height * 4];
            var red = ColorArgb.FromRgb(0xff, 0, 0);
            var blue = ColorArgb.FromArgb(0x80, 0x0000ff);

            using (var bitmap = RenderBitmap.Create(pixels, width, height))
            {
                // Right and bottom are exclusive, and parts outside the buffer are clipped.
                bitmap.FillRectangle(-2, -2, 3, 2, red);
                bitmap.DrawLine(0, 5, 7, 5, blue);
                // The vertical line runs past the bottom to y 9 and is clipped at row 5.
                bitmap.DrawLine(7, 0, 7, 9, blue);
                // Copies the red 3 by 2 block at the origin so that its top left lands at (4, 2),
                // filling x 4..6 and y 2..3.
                bitmap.MoveBits(4, 2, new IntegerRect(0, 0, 3, 2));
            }

            uint Pixel(int x, int y) => (uint)(pixels[(y * width + x) * 4] | pixels[(y * width + x) * 4 + 1] << 8 | pixels[(y * width + x) * 4 + 2] << 16 | pixels[(y * width + x) * 4 + 3] << 24);

            // The fill spans x -2..2 and y -2..1, which clips to x 0..2 and y 0..1. So (2, 1) is
            // red while (3, 0) and (0, 2) stay 0.
            Assert.Equal(0xffff0000u, Pixel(0, 0));
            Assert.Equal(0xffff0000u, Pixel(2, 1));
            Assert.Equal(0u, Pixel(3, 0));
            Assert.Equal(0u, Pixel(0, 2));
            // Blue keeps its 0x80 alpha in the buffer, so the line writes the color as given
            // rather than blending it over the zero background.
            Assert.Equal(0x800000ffu, Pixel(0, 5));
            Assert.Equal(0x800000ffu, Pixel(7, 0));
            Assert.Equal(0x800000ffu, Pixel(7, 5));
            Assert.Equal(0u, Pixel(6, 4));
            Assert.Equal(0xffff0000u, Pixel(4, 2));
            Assert.Equal(0xffff0000u, Pixel(6, 3));
            Assert.Equal(0u, Pixel(3, 2));
        }
    }
}
