// Stands in for Xamarin.FFImageLoading.Forms: CachedImage is a plain Xamarin.Forms view with the bindable properties the XAML sets.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }

    public enum LoadingPriority
    {
        Normal,
        Highest
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage),
                defaultValueCreator: bindable => new List<ITransformation>());

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty LoadingPriorityProperty =
            BindableProperty.Create(nameof(LoadingPriority), typeof(LoadingPriority), typeof(CachedImage), LoadingPriority.Normal);

        static readonly BindablePropertyKey IsLoadingPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsLoading), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty IsLoadingProperty = IsLoadingPropertyKey.BindableProperty;

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public List<ITransformation> Transformations
        {
            get { return (List<ITransformation>)GetValue(TransformationsProperty); }
            set { SetValue(TransformationsProperty, value); }
        }

        public ImageSource LoadingPlaceholder
        {
            get { return (ImageSource)GetValue(LoadingPlaceholderProperty); }
            set { SetValue(LoadingPlaceholderProperty, value); }
        }

        public LoadingPriority LoadingPriority
        {
            get { return (LoadingPriority)GetValue(LoadingPriorityProperty); }
            set { SetValue(LoadingPriorityProperty, value); }
        }

        // Nothing is drawn here, so no image is ever loading.
        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
        }
    }
}
