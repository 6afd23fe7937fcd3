// Stands in for the Android halves of the plugins the head starts: HockeyApp.Android (crash reports: none here), Plugin.CurrentActivity, and the renderer Init calls of FFImageLoading, CarouselView and OxyPlot.
using System;

namespace HockeyApp.Android
{
    public abstract class CrashManagerListener : Java.Lang.Object
    {
        public virtual bool ShouldAutoUploadCrashes() => false;
    }

    public static class CrashManager
    {
        public static void Register(global::Android.Content.Context context, string appIdentifier, CrashManagerListener listener)
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        global::Android.App.Activity Activity { get; set; }
    }

    // Holds the activity the app sets; null until then.
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityHolder();

        sealed class CurrentActivityHolder : ICurrentActivity
        {
            public global::Android.App.Activity Activity { get; set; }
        }
    }
}

namespace FFImageLoading.Forms.Droid
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public class PlotViewRenderer
    {
        public static void Init()
        {
        }
    }
}
