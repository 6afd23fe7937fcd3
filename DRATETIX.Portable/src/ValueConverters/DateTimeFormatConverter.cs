using System;
using System.Globalization;
using Xamarin.Forms;

namespace DRATETIX.Portable.ValueConverters
{
    /// <summary>
    /// Shows a date string as "ddd, MMM d at time", the form the visitor pages use. A value that is
    /// not a date is shown as it is.
    /// </summary>
    public class DateTimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date;
            if (value is DateTime)
            {
                date = (DateTime)value;
            }
            else if (!DateTime.TryParse(value as string, out date))
            {
                return value;
            }
            return string.Format("{0:ddd, MMM d} at {0:t}", date);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
