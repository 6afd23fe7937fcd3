/*
 * Renderer for TwoLineLabel that caps the native TextView at two lines after the base set-up. Any
 * exception, including one from a null Control, is swallowed, and the label is then left without
 * the cap.
 */
using Android.Content;
using Xamarin.Forms;
using DRATETIX.Portable.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using DRATETIX.Portable.CustomControls;

[assembly: ExportRenderer(typeof(DRATETIX.Portable.Renderers.TwoLineLabel), typeof(TwoLineLabelRenderer))]

namespace DRATETIX.Portable.Droid.Renderers
{
    /// <summary>
    /// Limits TwoLineLabel text to at most two lines.
    /// </summary>
    public class TwoLineLabelRenderer : LabelRenderer
    {
        public TwoLineLabelRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            try
            {
                base.OnElementChanged(e);

                // Set on every element change, so a renderer reused for a new label keeps the
                // limit.
                Control.SetMaxLines(2);
            }
            catch
            {
            }
        }
    }
}
