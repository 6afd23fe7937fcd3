// Stands in for Xamarin.FFImageLoading.Transformations: the round crop, named in XAML; nothing is drawn here.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }
}
