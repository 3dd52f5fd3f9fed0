/*
 * Turns Value, Minimum, Maximum and a container's ActualWidth, plus an optional Margin, into a bar
 * width proportional to where Value lies in the range.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lanrotor.Common.Gui.Wpf
{
    public class ValueToRelativeWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 4 && values[0] is double && values[1] is double && values[2] is double && values[3] is double)
            {
                var currentValue = (double)values[0];
                var minimum = (double)values[1];
                var maximum = (double)values[2];
                if (!double.IsInfinity(minimum) && !double.IsInfinity(maximum))
                {
                    var margin = new Thickness(0);
                    if (values.Length >= 5)
                    {
                        margin = (Thickness)values[4];
                    }
                    // Width is (ActualWidth − left − right margin) × (value − min) / (max − min);
                    // width 100, margins 2 and 2, range 0..10 and value 2.5 give 96 × 0.25 = 24.
                    var actualWidth = (double)values[3] - (margin.Left + margin.Right);
                    // With limits double.MinValue and double.MaxValue this difference overflows to
                    // infinity, so k and the width come out 0.
                    var range = maximum - minimum;
                    var k = (currentValue - minimum) / range;
                    return actualWidth * k;
                }
            }
            // Returned for infinite limits, unresolved values or too few values, which leaves the bar empty.
            return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
