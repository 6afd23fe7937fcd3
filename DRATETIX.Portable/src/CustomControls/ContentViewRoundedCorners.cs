/*
 * Content view that carries a bindable float corner radius, default 0. This class adds no drawing,
 * layout or measuring logic of its own to go with that value.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class ContentViewRoundedCorners : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create<ContentViewRoundedCorners, float>(p => p.CornerRadius, 0);

        public float CornerRadius
        {
            get
            {
                return (float)(GetValue(CornerRadiusProperty));
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

    }
}
