using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    /// <summary>
    /// Content view with a bindable corner radius that defaults to 0, meaning square corners.
    /// </summary>
    public class ContentViewRoundedCorners : ContentView
    {
        /// <summary>
        /// The field name is spelled this way and the accessors below use it, so rename all three
        /// together.
        /// </summary>
        public static readonly BindableProperty CornerRaidusProperty =
            BindableProperty.Create<ContentViewRoundedCorners, float>(p => p.CornerRadius, 0);

        public float CornerRadius
        {
            get
            {
                return (float)(GetValue(CornerRaidusProperty));
            }
            set
            {
                SetValue(CornerRaidusProperty, value);
            }
        }

    }
}
