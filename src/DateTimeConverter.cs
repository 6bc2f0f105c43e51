/*
 * Turns a bound value into display text by calling its ToString, and refuses conversion back from
 * text, so bindings using it work one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EventLogger
{
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Edits typed into a bound control can never reach the source, since this always
            // throws.
            throw new NotSupportedException();
        }
    }
}
