/*
 * Adjusts the native button of each CustomButton when an element is attached: the padding is
 * removed and the text keeps its original case.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using DRATETIX.Portable;
using DRATETIX.Portable.CustomControls;
using Android.Content;
using DRATETIX.Portable.Droid.Renderers;
using Android.Views;

[assembly: ExportRenderer(typeof(CustomButton), typeof(CustomButtonRenderer))]
namespace DRATETIX.Portable.Droid.Renderers
{
    /// <summary>
    /// Removes the default padding and the forced upper-case text from CustomButton.
    /// </summary>
    public class CustomButtonRenderer : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // Must follow the base call, which sets up Control.
            Control.SetPadding(0, 0, 0, 0);
            Control.SetAllCaps(false);
        }
    }
}
