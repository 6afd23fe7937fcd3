/*
 * Replaces the renderer for every Xamarin.Forms Frame and overrides OnElementChanged with an empty
 * body that does not call the FrameRenderer base.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using DRATETIX.Portable;
using DRATETIX.Portable.Droid.Renderers;
using Android.Graphics;
using Android.Util;

[assembly: ExportRenderer(typeof(Frame), typeof(CustomFrameRenderer))]
namespace DRATETIX.Portable.Droid.Renderers
{
    public class CustomFrameRenderer : Xamarin.Forms.Platform.Android.FrameRenderer
    {

        float _cornerRadius;

        Android.Graphics.RectF _bounds;
        Android.Graphics.Path _path;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
        }
    }
}
