// Stands in for Xamarin.FFImageLoading.Svg.Forms: SvgCachedImage is a CachedImage, SvgImageSource an ImageSource naming an SVG file or embedded resource.
using System.Reflection;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }

    public class SvgImageSource : ImageSource
    {
        public SvgImageSource(ImageSource imageSource)
        {
            ImageSource = imageSource;
        }

        // The file or resource holding the SVG.
        public ImageSource ImageSource { get; }

        public override bool IsEmpty
        {
            get { return ImageSource == null || ImageSource.IsEmpty; }
        }

        public static new SvgImageSource FromFile(string file)
        {
            return new SvgImageSource(ImageSource.FromFile(file));
        }

        // The resource is looked up in the caller's assembly.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SvgImageSource FromResource(string resource)
        {
            return new SvgImageSource(ImageSource.FromResource(resource, Assembly.GetCallingAssembly()));
        }
    }
}
