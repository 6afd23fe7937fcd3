/*
 * Restyles every Xamarin.Forms Entry on Android, since the assembly attribute maps the Entry type
 * itself to this renderer: each native text field gets a transparent fill, a gray rectangle
 * outline and vertically centered text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DRATETIX.Portable.Droid.CustomRenderers;
using Android.Graphics.Drawables;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]


namespace DRATETIX.Portable.Droid.CustomRenderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
       public CustomEntryRenderer()
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {
                // The base call creates the native Control, so it must come before the styling
                // lines.
                base.OnElementChanged(e);
                Control?.SetBackgroundColor(Android.Graphics.Color.Transparent);
                ShapeDrawable background = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
                background.Paint.Color = Xamarin.Forms.Color.Gray.ToAndroid();
                background.Paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
                Control.Background = background;
                Control.Gravity = Android.Views.GravityFlags.CenterVertical;

            }
            catch { }
        }
    }
}
