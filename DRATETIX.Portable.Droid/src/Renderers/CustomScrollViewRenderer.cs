/*
 * Copies CustomScrollView's horizontal and vertical scrollbar settings onto the native scroll
 * view. A PropertyChanged handler is attached only when the renderer first gets an element, and it
 * re-applies both settings on every property change of that element. The native scrollbars
 * therefore keep their defaults until the element raises its first property change.
 */
using System.ComponentModel;
using Android.Views;
using Android.Widget;
using DRATETIX.Portable;
using DRATETIX.Portable.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace DRATETIX.Portable.Droid.Renderers
{
    public class CustomScrollViewRenderer : ScrollViewRenderer
    {
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            try
            {
                base.OnElementChanged(e);

                if (e.OldElement != null || Element == null)
                    return;

                if (e.OldElement != null)
                    e.OldElement.PropertyChanged -= OnElementPropetyChanged;

                e.NewElement.PropertyChanged += OnElementPropetyChanged;
            }
            catch
            {
            }
        }

        private void OnElementPropetyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Any property change re-applies both flags, not only the scrollbar ones; an
                // element that is not a CustomScrollView is left alone.
                if (this.Element != null && Element is CustomControls.CustomScrollView)
                {
                    this.HorizontalScrollBarEnabled = ((CustomControls.CustomScrollView)this.Element).HorizontalScrollBarEnable;
                    this.VerticalScrollBarEnabled = ((CustomControls.CustomScrollView)this.Element).VerticalScrollBarEnable;
                }
            }
            catch
            {
            }
        }
    }
}
