/*
 * Two one-way binding converters: one tests whether a count is positive, the other formats a
 * number with the culture's group separators and no decimals. Converting back throws in both.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValbeVel
{
    /// <summary>
    /// True when a count is above zero.
    /// </summary>
    public class CountToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Numbers and numeric strings are accepted; null gives 0 and so false, 0.4 rounds to 0
            // and gives false, and a non-numeric string throws FormatException.
            return System.Convert.ToInt64(value) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A number with group separators, such as 1,234.
    /// </summary>
    public class NumberSeparatorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Under en-US, 1234.6 becomes "1,235", rounded and grouped; a value that is not a
            // number, such as a string, is printed unchanged.
            return string.Format(culture, "{0:n0}", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
