/*
 * Draws a vertical level bar in OnRender. InputValue, Minimum and Maximum are Variants turned into
 * doubles by VariantToStringConverter.ApplyFormulaOrStreamDescriptor, using the current
 * StreamDescription, Formula and Factor. The input is clamped into the range and scaled to the
 * control's height, and a light green rectangle is filled from the bottom up to that level. A
 * one-pixel line in the Foreground brush marks where 0 falls. The converted bounds are cached in
 * _minimum and _maximum and refreshed when Minimum, Maximum, Factor or Formula changes, while
 * InputValue is converted again on every render.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EmberPlusView.ValueConverters;
using Lanrotor.Common.Types;
using Ember.Dtd.Glow;

namespace EmberPlusView.Controls
{
    /// <summary>
    /// PeakMeter drawn in OnRender
    /// </summary>
    public class PeakMeter : Control
    {
        #region InputValue

        public Variant InputValue
        {
            get { return (Variant)GetValue(InputValueProperty); }
            set { SetValue(InputValueProperty, value); }
        }

        /// <summary>
        /// A new value only schedules a redraw, because the conversion happens inside OnRender.
        /// </summary>
        public static readonly DependencyProperty InputValueProperty =
            DependencyProperty.Register("InputValue", typeof(Variant), typeof(PeakMeter),
            new FrameworkPropertyMetadata(null,
    new PropertyChangedCallback((obj, e) =>
    {
        var peakMeter = (PeakMeter)obj;
        peakMeter.InvalidateVisual();
    })));

        #endregion

        #region Minimum

        public Variant Minimum
        {
            get { return (Variant)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(Variant), typeof(PeakMeter),
            new FrameworkPropertyMetadata(null,
    new PropertyChangedCallback((obj, e) =>
    {
        var peakMeter = (PeakMeter)obj;
        // The bound is converted once here, using whatever Formula, Factor and StreamDescription
        // are set at this moment.
        peakMeter._minimum = peakMeter.VariantToDouble((Variant)e.NewValue);
        peakMeter.InvalidateVisual();
    })));

        #endregion

        #region Maximum

        public Variant Maximum
        {
            get { return (Variant)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(Variant), typeof(PeakMeter),
            new FrameworkPropertyMetadata(null,
    new PropertyChangedCallback((obj, e) =>
    {
        var peakMeter = (PeakMeter)obj;
        peakMeter._maximum = peakMeter.VariantToDouble((Variant)e.NewValue);
        peakMeter.InvalidateVisual();
    })));

        #endregion

        #region StreamDescription

        public StreamDescription StreamDescription
        {
            get { return (StreamDescription)GetValue(StreamDescriptionProperty); }
            set { SetValue(StreamDescriptionProperty, value); }
        }

        public static readonly DependencyProperty StreamDescriptionProperty =
            DependencyProperty.Register("StreamDescription", typeof(StreamDescription), typeof(PeakMeter),
            new FrameworkPropertyMetadata(null,
    new PropertyChangedCallback((obj, e) =>
    {
        var peakMeter = (PeakMeter)obj;
        peakMeter.InvalidateVisual();
    })));

        #endregion

        #region Factor

        public long? Factor
        {
            get { return (long?)GetValue(FactorProperty); }
            set { SetValue(FactorProperty, value); }
        }

        public static readonly DependencyProperty FactorProperty =
            DependencyProperty.Register("Factor", typeof(long?), typeof(PeakMeter),
            new FrameworkPropertyMetadata(null,
    new PropertyChangedCallback((obj, e) =>
    {
        var peakMeter = (PeakMeter)obj;
        // Both cached bounds depend on Factor through VariantToDouble, so they are recomputed from
        // the stored Variants.
        peakMeter._minimum = peakMeter.VariantToDouble(peakMeter.Minimum);
        peakMeter._maximum = peakMeter.VariantToDouble(peakMeter.Maximum);
        peakMeter.InvalidateVisual();
    })));

        #endregion

        #region Formula

        public string Formula
        {
            get { return (string)GetValue(FormulaProperty); }
            set { SetValue(FormulaProperty, value); }
        }

        public static readonly DependencyProperty FormulaProperty =
            DependencyProperty.Register("Formula", typeof(string), typeof(PeakMeter),
            new FrameworkPropertyMetadata(null,
                new PropertyChangedCallback((obj, e) =>
                {
                    var peakMeter = (PeakMeter)obj;
                    // Same refresh as for Factor, since the formula also feeds the conversion.
                    peakMeter._minimum = peakMeter.VariantToDouble(peakMeter.Minimum);
                    peakMeter._maximum = peakMeter.VariantToDouble(peakMeter.Maximum);
                    peakMeter.InvalidateVisual();
                })));

        #endregion

        /// <summary>
        /// Cached converted bounds. They stay 0 until Minimum or Maximum is set.
        /// </summary>
        private double _minimum;
        private double _maximum;

        #region Constructors

        static PeakMeter()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PeakMeter), new FrameworkPropertyMetadata(typeof(PeakMeter)));
        }

        public PeakMeter()
        {
            // Aliased edges keep the bar boundary and the one-pixel line sharp, without
            // anti-aliased blending.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        #endregion

        #region Private methods

        protected override void OnRender(DrawingContext dc)
        {
            var height = ActualHeight;
            var width = ActualWidth;

            // Draw bar
            var barHeight = GetBarHeightFromInput(height);
            // WPF's y axis points down, so subtracting the bar height from the control height
            // anchors the bar to the bottom edge.
            var top = height - barHeight;
            var barRect = new Rect(0, top, width, barHeight);
            dc.DrawRectangle(Brushes.LightGreen, null, barRect);

            // Draw line
            var y = height - GetBarHeightFromInput(height, 0);
            dc.DrawLine(new Pen(Foreground, 1), new Point(0, y), new Point(width, y));
        }

        double VariantToDouble(Variant value)
        {
            // A null Variant converts to 0.
            double result = 0;
            if (value != null)
            {
                // The last argument is passed as null. The converted Variant is then read with
                // AsDouble.
                value = VariantToStringConverter.ApplyFormulaOrStreamDescriptor(
                    value, StreamDescription, Formula, Factor, null);
                result = value.AsDouble();
            }
            return result;
        }
        double GetBarHeightFromInput(double height, double? input = default(double?))
        {
            double maximum = _maximum;
            double minimum = _minimum;
            double value = input ?? VariantToDouble(InputValue);
            if (value < minimum)
                value = minimum;
            if (value > maximum)
                value = maximum;
            // delta is value units per pixel. For example, with minimum -60, maximum 0 and height
            // 120, delta is 0.5, so an input of -30 gives (-30 + 60) / 0.5 = 60 pixels, and an
            // input of -80 is clamped to -60 and gives 0.
            var delta = (maximum - minimum) / height;
            return (value - minimum) / delta;
        }

        #endregion
    }
}
