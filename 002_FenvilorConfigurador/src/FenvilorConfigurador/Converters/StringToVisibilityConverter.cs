/*
 * Maps a binding value to Visible only when it is a string containing non-whitespace text; null,
 * non-string and blank values give Collapsed. The conversion works one way only, and converting
 * back throws.
 */
using System.Windows;
using System.Windows.Data;

namespace FenvilorConfigurador.Converters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is not string stringValue)
                return Visibility.Collapsed;

            if (string.IsNullOrWhiteSpace(stringValue))
                return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
