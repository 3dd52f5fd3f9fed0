/*
 * A WPF control that keeps a WriteableBitmap the size of its template's image container in device
 * pixels, and has handlers draw into it through a bubbling Paint routed event. The event carries a
 * RenderBitmap over the back buffer, a clip rectangle and a RedrawHint. OnApplyTemplate finds
 * PART_Image and PART_ImageContainer, hooks the container's SizeChanged and tries to create the
 * first buffer; each resize builds a new buffer and swaps it in through SetBuffer. Changing
 * HorizontalOffset or VerticalOffset shifts the existing pixels and asks only for the exposed band
 * to be repainted, unless the jump is at least a third of the viewport. All drawing happens
 * between Lock and Unlock of a buffer, and dirty rectangles are added so WPF presents the change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lanrotor.Common.Drawing;
using EmberPlusView.Drawing;

namespace EmberPlusView.Controls
{
    /// <summary>
    /// The redraw hint provides additional information about the 
    /// reason for a request to re-draw the surface.
    /// </summary>
    public enum RedrawHint
    {
        /// <summary>
        /// Manual is the hint used by the public Invalidate overloads. The other values are passed
        /// by the offset and resize handlers.
        /// </summary>
        Manual = 0,
        VerticalOffsetChanged,
        HorizontalOffsetChanged,
        WidthChanged,
        HeightChanged,
        SizeChanged
    }

    /// <summary>
    /// Without both PART_Image and PART_ImageContainer in the template no buffer is ever created,
    /// so Invalidate and offset changes do nothing.
    /// </summary>
    public class BitmapSurface : Control
    {
        #region Routed events

        public delegate void PaintRoutedEventHandler(object sender, BitmapSurface.PaintRoutedEventArgs e);

        public event PaintRoutedEventHandler Paint
        {
            add { AddHandler(PaintEvent, value); }
            remove { RemoveHandler(PaintEvent, value); }
        }

        /// <summary>
        /// The event bubbles, so an ancestor element can handle Paint for this surface.
        /// </summary>
        public static readonly RoutedEvent PaintEvent =
            EventManager.RegisterRoutedEvent("Paint", RoutingStrategy.Bubble, typeof(PaintRoutedEventHandler), typeof(BitmapSurface));

        /// <summary>
        /// Bitmap wraps the locked back buffer and is disposed as soon as the event returns, so
        /// handlers must not keep it. ClipRect is in buffer (view) pixel coordinates.
        /// </summary>
        public class PaintRoutedEventArgs : RoutedEventArgs
        {
            public PaintRoutedEventArgs(RoutedEvent routedEvent, object source, RenderBitmap bitmap, IntegerRect clipRect, RedrawHint hint)
                : base(routedEvent, source)
            {
                Bitmap = bitmap;
                ClipRect = clipRect;
                Hint = hint;
            }

            public RenderBitmap Bitmap { get; private set; }
            public IntegerRect ClipRect { get; private set; }
            public RedrawHint Hint { get; private set; }
        }

        /// <summary>
        /// RaiseEvent runs all handlers before returning, which is what lets callers dispose the
        /// bitmap and add dirty rectangles right after this call.
        /// </summary>
        private void RaisePaintEvent(
            RenderBitmap bitmap, IntegerRect clipRect, RedrawHint hint)
        {
            var args = new PaintRoutedEventArgs(PaintEvent, this, bitmap, clipRect, hint);
            RaiseEvent(args);
        }

        public event RoutedPropertyChangedEventHandler<IntegerSize> ViewportSizeChanged
        {
            add { AddHandler(ViewportSizeChangedEvent, value); }
            remove { RemoveHandler(ViewportSizeChangedEvent, value); }
        }

        /// <summary>
        /// Raised from the ViewportSize change callback, which SetBuffer triggers whenever a buffer
        /// is installed or cleared.
        /// </summary>
        public static readonly RoutedEvent ViewportSizeChangedEvent =
            EventManager.RegisterRoutedEvent("ViewportSizeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<IntegerSize>), typeof(BitmapSurface));

        private void RaiseViewportSizeChangedEvent(
            IntegerSize oldValue,
            IntegerSize newValue)
        {
            var args =
                new RoutedPropertyChangedEventArgs<IntegerSize>(oldValue, newValue)
                {
                    RoutedEvent = ViewportSizeChangedEvent,
                    Source = this
                };
            RaiseEvent(args);
        }

        #endregion Routed events

        #region Dependency properties

        /// <summary>
        /// The callback hands over the new value first and the old value second, and
        /// OnVerticalOffsetChanged uses their difference to scroll the pixels.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register("VerticalOffset", typeof(int), typeof(BitmapSurface),
                new FrameworkPropertyMetadata(0,
                    new PropertyChangedCallback((obj, e) =>
                    {
                        ((BitmapSurface)obj).OnVerticalOffsetChanged((int)e.NewValue, (int)e.OldValue);
                    })));

        public int VerticalOffset
        {
            get { return (int)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        /// <summary>
        /// Same pattern as VerticalOffset, routed to OnHorizontalOffsetChanged.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof(int), typeof(BitmapSurface),
                new FrameworkPropertyMetadata(0,
                    new PropertyChangedCallback((obj, e) =>
                    {
                        ((BitmapSurface)obj).OnHorizontalOffsetChanged((int)e.NewValue, (int)e.OldValue);
                    })));

        public int HorizontalOffset
        {
            get { return (int)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// Read-only to callers, and written only by SetBuffer through the private setter. It
        /// starts at IntegerSize.Zero.
        /// </summary>
        private static readonly DependencyPropertyKey ViewportSizePropertyKey =
            DependencyProperty.RegisterReadOnly("ViewportSize", typeof(IntegerSize), typeof(BitmapSurface),
                new FrameworkPropertyMetadata(IntegerSize.Zero,
                    new PropertyChangedCallback((obj, e) =>
                    {
                        ((BitmapSurface)obj).RaiseViewportSizeChangedEvent((IntegerSize)e.OldValue, (IntegerSize)e.NewValue);
                    })));

        public static readonly DependencyProperty ViewportSizeProperty =
            ViewportSizePropertyKey.DependencyProperty;

        public IntegerSize ViewportSize
        {
            get { return (IntegerSize)GetValue(ViewportSizeProperty); }
            private set { SetValue(ViewportSizePropertyKey, value); }
        }

        /// <summary>
        /// When true, which is the default, each area about to be repainted is first filled with
        /// transparent. When false, handlers draw over the old pixels.
        /// </summary>
        public static readonly DependencyProperty IsClearBackgroundEnabledProperty =
            DependencyProperty.Register("IsClearBackgroundEnabled", typeof(bool), typeof(BitmapSurface),
                new FrameworkPropertyMetadata(true));

        public bool IsClearBackgroundEnabled
        {
            get { return (bool)GetValue(IsClearBackgroundEnabledProperty); }
            set { SetValue(IsClearBackgroundEnabledProperty, value); }
        }

        /// <summary>
        /// When true, which is the default, a resize keeps the overlapping pixels and repaints only
        /// the strips that grew. When false, the whole new buffer is painted with the SizeChanged
        /// hint.
        /// </summary>
        public static readonly DependencyProperty IsDifferentialResizeEnabledProperty =
            DependencyProperty.Register("IsDifferentialResizeEnabled", typeof(bool), typeof(BitmapSurface),
                new FrameworkPropertyMetadata(true));

        public bool IsDifferentialResizeEnabled
        {
            get { return (bool)GetValue(IsDifferentialResizeEnabledProperty); }
            set { SetValue(IsDifferentialResizeEnabledProperty, value); }
        }

        #endregion

        private Image _image;
        private FrameworkElement _imageContainer;
        /// <summary>
        /// Current drawing target. It is null until a template is applied and the container has a
        /// non-zero size.
        /// </summary>
        private WriteableBitmap _buffer;

        #region Instance management

        /// <summary>
        /// Points the default style key at this type, so the control's default style for
        /// BitmapSurface supplies the template with the named parts.
        /// </summary>
        static BitmapSurface()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BitmapSurface), new FrameworkPropertyMetadata(typeof(BitmapSurface)));
        }

        #endregion

        /// <summary>
        /// Repaints the whole buffer, and does nothing while there is no buffer.
        /// </summary>
        public void Invalidate()
        {
            if (_buffer != null)
                Invalidate(new IntegerRect(0, 0, _buffer.PixelWidth, _buffer.PixelHeight));
        }

        /// <summary>
        /// clipRect is in buffer pixel coordinates. Handlers see RedrawHint.Manual.
        /// </summary>
        public void Invalidate(IntegerRect clipRect)
        {
            Invalidate(clipRect, RedrawHint.Manual);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The handler is unhooked from the previous container first, so re-templating neither
            // leaves it attached to the old element nor subscribes it twice.
            if (_imageContainer != null)
                _imageContainer.SizeChanged -= imageContainer_SizeChanged;

            _image = GetTemplateChild("PART_Image") as Image;
            _imageContainer = GetTemplateChild("PART_ImageContainer") as FrameworkElement;

            if (_imageContainer != null)
                _imageContainer.SizeChanged += imageContainer_SizeChanged;

            // CreateBuffer returns null if the container has no size yet. In that case
            // SetBuffer(null) sets ViewportSize to zero, and the first SizeChanged creates the
            // real buffer.
            if (_image != null)
                SetBuffer(CreateBuffer());
        }

        #region Offset transformations

        /// <summary>
        /// View coordinates are buffer pixels and world coordinates add the scroll offsets. For
        /// example, with HorizontalOffset 100, view x 5 becomes world x 105. The rectangle
        /// overloads move only the position and keep the size.
        /// </summary>
        public int ViewToWorldX(int x)
        {
            return x + HorizontalOffset;
        }

        public int ViewToWorldY(int y)
        {
            return y + VerticalOffset;
        }

        public Int32Rect ViewToWorld(Int32Rect rect)
        {
            return new Int32Rect(
                rect.X + HorizontalOffset, rect.Y + VerticalOffset,
                rect.Width, rect.Height);
        }

        public IntegerRect ViewToWorld(IntegerRect rect)
        {
            return IntegerRect.Offset(rect, HorizontalOffset, VerticalOffset);
        }

        public IntegerPoint ViewToWorld(int x, int y)
        {
            return new IntegerPoint(
                x + HorizontalOffset, y + VerticalOffset);
        }

        public IntegerPoint ViewToWorld(IntegerPoint point)
        {
            return new IntegerPoint(
                point.X + HorizontalOffset, point.Y + VerticalOffset);
        }

        /// <summary>
        /// Inverse of the ViewTo methods: subtracting the offsets maps world x 105 back to view x 5
        /// when HorizontalOffset is 100.
        /// </summary>
        public int WorldToViewX(int x)
        {
            return x - HorizontalOffset;
        }

        public int WorldToViewY(int y)
        {
            return y - VerticalOffset;
        }

        public Int32Rect WorldToView(Int32Rect rect)
        {
            return new Int32Rect(
                rect.X - HorizontalOffset, rect.Y - VerticalOffset,
                rect.Width, rect.Height);
        }

        public IntegerRect WorldToView(IntegerRect rect)
        {
            return IntegerRect.Offset(rect, -HorizontalOffset, -VerticalOffset);
        }

        public IntegerPoint WorldToView(int x, int y)
        {
            return new IntegerPoint(
                x - HorizontalOffset, y - VerticalOffset);
        }

        public IntegerPoint WorldToView(IntegerPoint point)
        {
            return new IntegerPoint(
                point.X - HorizontalOffset, point.Y - VerticalOffset);
        }

        #endregion

        #region Buffer management

        /// <summary>
        /// Helper method to create WriteableBitmaps that have the same
        /// dimensions as the client area.
        /// 
        /// This method ensures that we have a 1:1 pixel mapping even
        /// when there's an overall transformation for DPI scaling.
        /// </summary>
        private WriteableBitmap CreateBuffer()
        {
            if (_imageContainer != null)
            {
                var viewSize = _imageContainer.RenderSize;
                if (viewSize.Width > 0 && viewSize.Height > 0)
                {
                    var source = PresentationSource.FromVisual(_image);
                    var topLeft = source.CompositionTarget.TransformToDevice.Transform(new Point(0, 0));
                    var bottomRight = source.CompositionTarget.TransformToDevice.Transform(new Point(viewSize.Width, viewSize.Height));
                    // For example, a 200 by 100 container on a 144 DPI display transforms to
                    // corners (0,0) and (300,150), giving a 300 by 150 buffer. Rounding absorbs
                    // fractional device sizes, and Max(1, ...) keeps a sub-pixel size from
                    // producing zero.
                    int w = Math.Max(1, (int)Math.Round(bottomRight.X - topLeft.X));
                    int h = Math.Max(1, (int)Math.Round(bottomRight.Y - topLeft.Y));
                    // The bitmap is tagged 96 DPI with 32-bit BGRA pixels, including alpha, which
                    // is what the transparent fills rely on.
                    return new WriteableBitmap(w, h, 96, 96, PixelFormats.Bgra32, null);
                }
            }
            return null;
        }

        //
        // Sets the buffer and performs all necessary actions.
        //
        private void SetBuffer(WriteableBitmap newBuffer)
        {
            _buffer = newBuffer;

            if (_image != null)
            {
                // We must make sure that the WriteableBitmap is applied 
                // last, or our visible offsets will be reset.
                _image.Source = newBuffer;
            }

            // Setting ViewportSize here is what raises ViewportSizeChanged, so listeners learn the
            // new pixel size only after Image.Source already shows the new buffer.
            if (newBuffer != null)
                ViewportSize = new IntegerSize(newBuffer.PixelWidth, newBuffer.PixelHeight);
            else
                ViewportSize = IntegerSize.Zero;
        }

        #endregion

        /// <summary>
        /// Locks the buffer, wraps its BackBuffer in a RenderBitmap, clears the clip area if
        /// enabled, raises Paint and then marks the clip area dirty. Any
        /// ArgumentOutOfRangeException inside the try, for example from AddDirtyRect on a rectangle
        /// outside the bitmap, is discarded. The finally block still unlocks the buffer.
        /// </summary>
        private void Invalidate(IntegerRect clipRect, RedrawHint hint)
        {
            if (_buffer != null)
            {
                _buffer.Lock();
                try
                {
                    using (var bitmap = RenderBitmap.Create(_buffer.BackBuffer, _buffer.PixelWidth, _buffer.PixelHeight))
                    {
                        if (IsClearBackgroundEnabled)
                            bitmap.FillRectangle(clipRect.X, clipRect.Y, clipRect.Right, clipRect.Bottom, ColorArgb.Transparent);
                        RaisePaintEvent(bitmap, clipRect, hint);
                    }
                    // AddDirtyRect takes an Int32Rect in position-plus-size form, so the clip
                    // rectangle is converted field by field.
                    _buffer.AddDirtyRect(new Int32Rect(clipRect.X, clipRect.Y, clipRect.Width, clipRect.Height));
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                finally
                {
                    _buffer.Unlock();
                }
            }
        }

        /// <summary>
        /// For example, growing from 300 by 200 to 400 by 150 copies the 300 by 150 overlap at 0,0.
        /// Height did not grow, so only a right strip at x 300, y 0, 100 wide and 150 high is
        /// painted, with the WidthChanged hint. If both dimensions grow, the bottom strip spans the
        /// full new width and the right strip spans the full new height, so the corner is painted
        /// twice. A pure shrink only copies pixels.
        /// </summary>
        private void imageContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_image != null)
            {
                var buffer = CreateBuffer();
                if (buffer != null)
                {
                    // This stays true only when there was no previous buffer. In that case the
                    // first buffer is painted in full by Invalidate after it is installed.
                    bool doInvalidate = true;

                    if (_buffer != null)
                    {
                        // Copy as much of the buffer as possible to the new one
                        // and let the renderer take care of the rest.
                        buffer.Lock();
                        // Both buffers stay locked so both BackBuffer pointers remain valid while
                        // pixels are copied between them.
                        _buffer.Lock();
                        var newSize = new IntegerRect(0, 0, buffer.PixelWidth, buffer.PixelHeight);

                        if (IsDifferentialResizeEnabled)
                        {
                            var oldSize = new IntegerRect(0, 0, _buffer.PixelWidth, _buffer.PixelHeight);
                            using (var newBitmap = RenderBitmap.Create(buffer.BackBuffer, newSize.Width, newSize.Height))
                            using (var oldBitmap = RenderBitmap.Create(_buffer.BackBuffer, oldSize.Width, oldSize.Height))
                            {
                                // Copy old to new
                                var copy = IntegerRect.Intersect(newSize, oldSize);
                                // Both rectangles start at 0,0, so the overlap is copied to the
                                // same position in the new bitmap.
                                newBitmap.Blit(copy.X, copy.Y, oldBitmap, copy);

                                // Render additional data in case that we're growing
                                if (newSize.Height > oldSize.Height)
                                {
                                    var bottomStrip = new IntegerRect(
                                        newSize.X, oldSize.Bottom,
                                        newSize.Width, newSize.Bottom - oldSize.Bottom);
                                    RaisePaintEvent(newBitmap, bottomStrip, RedrawHint.HeightChanged);
                                }
                                if (newSize.Width > oldSize.Width)
                                {
                                    var rightStrip = new IntegerRect(
                                        oldSize.Right, newSize.Y,
                                        newSize.Right - oldSize.Right, newSize.Height);
                                    RaisePaintEvent(newBitmap, rightStrip, RedrawHint.WidthChanged);
                                }
                            }
                            _buffer.Unlock();
                        }
                        else
                        {
                            // In this mode the old pixels are not reused, and handlers repaint the
                            // whole new buffer.
                            using (var newBimap = RenderBitmap.Create(buffer.BackBuffer, newSize.Width, newSize.Height))
                            {
                                RaisePaintEvent(newBimap, newSize, RedrawHint.SizeChanged);
                            }
                        }

                        // The whole new buffer is marked dirty, because every pixel in it was
                        // either copied or painted.
                        buffer.AddDirtyRect(new Int32Rect(0, 0, buffer.PixelWidth, buffer.PixelHeight));
                        buffer.Unlock();
                        doInvalidate = false;
                    }

                    // SetBuffer swaps the buffer in, points Image.Source at it and updates
                    // ViewportSize. The previous buffer is no longer referenced here.
                    SetBuffer(buffer);
                    if (doInvalidate)
                        Invalidate();
                }
            }
        }

        /// <summary>
        /// A jump of at least a third of the height repaints everything. For example, with h 300
        /// the threshold is 100. Scrolling down by 30 moves rows 30 to 300 up to 0 to 270 and
        /// clears rows 270 to 300. It then raises Paint for the rectangle at y 240 with height 90,
        /// which is three deltas starting one delta above the exposed band. Scrolling up by 30
        /// moves rows 0 to 270 down to 30, clears rows 0 to 30 and paints y 0 with height 90.
        /// </summary>
        private void OnVerticalOffsetChanged(int newValue, int oldValue)
        {
            if (_buffer != null)
            {
                _buffer.Lock();
                int w = _buffer.PixelWidth;
                int h = _buffer.PixelHeight;
                int delta = Math.Abs(newValue - oldValue);
                using (var bitmap = RenderBitmap.Create(_buffer.BackBuffer, w, h))
                {
                    // When h is below 3, h / 3 is 0, so every change takes the full repaint
                    // branch.
                    if (delta >= (h / 3))
                    {
                        var newRect = new IntegerRect(0, 0, w, h);
                        if (IsClearBackgroundEnabled)
                            bitmap.FillRectangle(0, 0, newRect.Right, newRect.Bottom, ColorArgb.Transparent);
                        RaisePaintEvent(bitmap, newRect, RedrawHint.VerticalOffsetChanged);
                    }
                    else
                    {
                        if (newValue > oldValue)
                        {
                            var oldRect = new IntegerRect(0, delta, w, h - delta);
                            var newRect = new IntegerRect(0, 0, w, oldRect.Height);
                            bitmap.MoveBits(newRect.X, newRect.Y, oldRect);
                            if (IsClearBackgroundEnabled)
                                bitmap.FillRectangle(0, newRect.Bottom, newRect.Right, newRect.Bottom + delta, ColorArgb.Transparent);
                            var dirtyRect = new IntegerRect(0, newRect.Bottom - delta, newRect.Right, delta * 3);
                            RaisePaintEvent(bitmap, dirtyRect, RedrawHint.VerticalOffsetChanged);
                        }
                        else
                        {
                            var oldRect = new IntegerRect(0, 0, w, h - delta);
                            var newRect = new IntegerRect(0, delta, oldRect.Width, oldRect.Height);
                            bitmap.MoveBits(newRect.TopLeft, oldRect);
                            if (IsClearBackgroundEnabled)
                                bitmap.FillRectangle(0, 0, newRect.Right, delta, ColorArgb.Transparent);
                            var dirtyRect = new IntegerRect(0, 0, newRect.Right, delta * 3);
                            RaisePaintEvent(bitmap, dirtyRect, RedrawHint.VerticalOffsetChanged);
                        }
                    }
                }
                // The shift touches every row, so the whole buffer is marked dirty rather than
                // just the repainted band.
                _buffer.AddDirtyRect(new Int32Rect(0, 0, w, h));
                _buffer.Unlock();
            }
        }

        /// <summary>
        /// Mirrors the vertical logic along x, with a threshold of w / 3. For example, with w 600,
        /// scrolling right by 50 moves columns 50 to 600 to 0 to 550 and clears 550 to 600. It then
        /// paints the rectangle at x 500 that is 150 wide. Scrolling left by 50 moves columns 0 to
        /// 550 to 50, clears 0 to 50 and paints x 0 with width 150.
        /// </summary>
        private void OnHorizontalOffsetChanged(int newValue, int oldValue)
        {
            if (_buffer != null)
            {
                _buffer.Lock();
                int w = _buffer.PixelWidth;
                int h = _buffer.PixelHeight;
                int delta = Math.Abs(newValue - oldValue);
                using (var bitmap = RenderBitmap.Create(_buffer.BackBuffer, w, h))
                {
                    if (delta >= (w / 3))
                    {
                        // In this branch the buffer is not filled with transparent before Paint,
                        // whatever IsClearBackgroundEnabled says.
                        var newRect = new IntegerRect(0, 0, w, h);
                        RaisePaintEvent(bitmap, newRect, RedrawHint.HorizontalOffsetChanged);
                    }
                    else
                    {
                        if (newValue > oldValue)
                        {
                            var oldRect = new IntegerRect(delta, 0, w - delta, h);
                            var newRect = new IntegerRect(0, 0, oldRect.Width, oldRect.Height);
                            bitmap.MoveBits(newRect.TopLeft, oldRect);
                            if (IsClearBackgroundEnabled)
                                bitmap.FillRectangle(newRect.Right, 0, newRect.Right + delta, newRect.Bottom, ColorArgb.Transparent);
                            var dirtyRect = new IntegerRect(newRect.Right - delta, newRect.Y, delta * 3, newRect.Height);
                            RaisePaintEvent(bitmap, dirtyRect, RedrawHint.HorizontalOffsetChanged);
                        }
                        else
                        {
                            var oldRect = new IntegerRect(0, 0, w - delta, h);
                            var newRect = new IntegerRect(delta, 0, oldRect.Width, oldRect.Height);
                            bitmap.MoveBits(newRect.TopLeft, oldRect);
                            if (IsClearBackgroundEnabled)
                                bitmap.FillRectangle(0, 0, delta, newRect.Bottom, ColorArgb.Transparent);
                            var dirtyRect = new IntegerRect(0, newRect.Y, delta * 3, newRect.Height);
                            RaisePaintEvent(bitmap, dirtyRect, RedrawHint.HorizontalOffsetChanged);
                        }
                    }
                }
                _buffer.AddDirtyRect(new Int32Rect(0, 0, w, h));
                _buffer.Unlock();
            }
        }
    }
}
