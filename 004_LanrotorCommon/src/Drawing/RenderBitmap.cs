using System;
using System.Runtime.InteropServices;

namespace Lanrotor.Common.Drawing
{
    /// <summary>
    /// Draws into a 32-bit ARGB pixel buffer: either memory owned by the caller (a locked back
    /// buffer) or a managed array pinned for the lifetime of the bitmap. Rows are Stride bytes
    /// apart; drawing is clipped to the buffer.
    /// </summary>
    public sealed unsafe class RenderBitmap : IDisposable
    {
        private GCHandle _handle;
        private IntPtr _bits;

        private RenderBitmap(IntPtr bits, int width, int height, GCHandle handle)
        {
            _bits = bits;
            _handle = handle;
            PixelWidth = width;
            PixelHeight = height;
            Stride = width * 4;
        }

        ~RenderBitmap()
        {
            Dispose(false);
        }

        public IntPtr Bits => _bits;
        public int Stride { get; }
        public int PixelWidth { get; }
        public int PixelHeight { get; }

        /// <summary>
        /// Wraps width x height pixels at bits, which must stay valid until disposal.
        /// </summary>
        public static RenderBitmap Create(IntPtr bits, int width, int height)
        {
            return new RenderBitmap(bits, width, height, default(GCHandle));
        }

        /// <summary>
        /// Wraps a managed array of width x height pixels, pinning it until disposal.
        /// </summary>
        public static RenderBitmap Create(byte[] bits, int width, int height)
        {
            var handle = GCHandle.Alloc(bits, GCHandleType.Pinned);
            return new RenderBitmap(handle.AddrOfPinnedObject(), width, height, handle);
        }

        /// <summary>
        /// Sets the pixels from (x1, y1) up to, but not including, (x2, y2).
        /// </summary>
        public void FillRectangle(int x1, int y1, int x2, int y2, ColorArgb color)
        {
            x1 = Math.Max(x1, 0);
            y1 = Math.Max(y1, 0);
            x2 = Math.Min(x2, PixelWidth);
            y2 = Math.Min(y2, PixelHeight);

            var value = color.Argb;
            for (var y = y1; y < y2; ++y)
            {
                var row = Row(y);
                for (var x = x1; x < x2; ++x)
                    row[x] = value;
            }
        }

        public void FillRectangle(IntegerRect rect, ColorArgb color)
        {
            FillRectangle(rect.Left, rect.Top, rect.Right, rect.Bottom, color);
        }

        /// <summary>
        /// Draws a one-pixel line from (x1, y1) to (x2, y2), both ends included.
        /// </summary>
        public void DrawLine(int x1, int y1, int x2, int y2, ColorArgb color)
        {
            var value = color.Argb;
            var dx = Math.Abs(x2 - x1);
            var dy = -Math.Abs(y2 - y1);
            var sx = x1 < x2 ? 1 : -1;
            var sy = y1 < y2 ? 1 : -1;
            var error = dx + dy;

            while (true)
            {
                if (x1 >= 0 && x1 < PixelWidth && y1 >= 0 && y1 < PixelHeight)
                    Row(y1)[x1] = value;

                if (x1 == x2 && y1 == y2)
                    break;

                var e2 = 2 * error;
                if (e2 >= dy)
                {
                    error += dy;
                    x1 += sx;
                }
                if (e2 <= dx)
                {
                    error += dx;
                    y1 += sy;
                }
            }
        }

        /// <summary>
        /// Moves the pixels of source within this bitmap so its top left lands on (x, y); source
        /// and target may overlap.
        /// </summary>
        public void MoveBits(int x, int y, IntegerRect source)
        {
            Blit(x, y, this, source);
        }

        public void MoveBits(IntegerPoint target, IntegerRect source)
        {
            MoveBits(target.X, target.Y, source);
        }

        /// <summary>
        /// Copies the pixels of sourceRect in source so its top left lands on (x, y) here.
        /// </summary>
        public void Blit(int x, int y, RenderBitmap source, IntegerRect sourceRect)
        {
            // Clip to the source bitmap, then to this one, moving the target along.
            var clipped = IntegerRect.Intersect(sourceRect, new IntegerRect(0, 0, source.PixelWidth, source.PixelHeight));
            x += clipped.X - sourceRect.X;
            y += clipped.Y - sourceRect.Y;

            var target = IntegerRect.Intersect(new IntegerRect(x, y, clipped.Width, clipped.Height), new IntegerRect(0, 0, PixelWidth, PixelHeight));
            if (target.Width <= 0 || target.Height <= 0)
                return;

            var sx = clipped.X + target.X - x;
            var sy = clipped.Y + target.Y - y;
            var bytes = target.Width * 4;

            // Rows go bottom up when moving down within one buffer, so no row is overwritten
            // before it is read; each row copy handles overlap itself.
            if (source == this && target.Y > sy)
            {
                for (var row = target.Height - 1; row >= 0; --row)
                    Buffer.MemoryCopy(source.Row(sy + row) + sx, Row(target.Y + row) + target.X, bytes, bytes);
            }
            else
            {
                for (var row = 0; row < target.Height; ++row)
                    Buffer.MemoryCopy(source.Row(sy + row) + sx, Row(target.Y + row) + target.X, bytes, bytes);
            }
        }

        private uint* Row(int y)
        {
            return (uint*)((byte*)_bits + (long)y * Stride);
        }

        private void Dispose(bool disposing)
        {
            if (_handle.IsAllocated)
                _handle.Free();

            _bits = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
