using System;
using System.Globalization;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace DRATETIX.Portable.ValueConverters
{
    /// <summary>
    /// Turns an embedded resource id such as "DRATETIX.Portable.Images.ic_arrow.svg" into an SVG
    /// image source.
    /// </summary>
    public class ImageSourceToSvgImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resource = value as string;
            if (string.IsNullOrEmpty(resource))
            {
                return null;
            }
            return SvgImageSource.FromResource(resource);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
