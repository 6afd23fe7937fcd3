using System;
using System.Globalization;
using Xamarin.Forms;

namespace DRATETIX.Portable.ValueConverters
{
    /// <summary>
    /// Returns the opposite of a bool.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
