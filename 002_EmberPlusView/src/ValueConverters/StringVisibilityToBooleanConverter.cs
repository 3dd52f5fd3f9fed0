namespace EmberPlusView.ValueConverters
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Indicates whether a string is visible.
    /// </summary>
    internal sealed class StringVisibilityToBooleanConverter : System.Windows.Data.IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts a <paramref name="value"/> into a boolean.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        object System.Windows.Data.IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True for any non-empty string, including whitespace; non-string values give false.
            return string.IsNullOrEmpty(value as string) == false;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }

        #endregion
    }
}
