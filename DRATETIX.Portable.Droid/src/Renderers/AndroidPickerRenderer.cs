/*
 * Picker renderer that adds nothing to the Xamarin.Forms PickerRenderer it inherits.
 */
using Android.Content;
using DRATETIX.Portable;
using DRATETIX.Portable.Droid.Renderers;
using Xamarin.Forms.Platform.Android;


namespace DRATETIX.Portable.Droid.Renderers
{
    public class AndroidPickerRenderer : PickerRenderer
    {
    }
}
