/*
 * Frame that clears its outline and background colour on every platform and turns its shadow on
 * only when running on Android.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CardView : Frame
    {
        public CardView()
        {
            // The platform is read once, in the constructor, so these settings are fixed at
            // creation. Any platform other than iOS or Android takes the no-shadow default branch.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Device.iOS:
                    HasShadow = false;
                    OutlineColor = Color.Transparent;
                    BackgroundColor = Color.Transparent;
                    break;
                case Device.Android:
                    HasShadow = true;
                    OutlineColor = Color.Transparent;
                    BackgroundColor = Color.Transparent;
                    break;
                default:
                    HasShadow = false;
                    OutlineColor = Color.Transparent;
                    BackgroundColor = Color.Transparent;
                    break;
            }

        }
    }
}
