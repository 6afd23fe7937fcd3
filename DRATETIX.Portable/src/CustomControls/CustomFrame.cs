/*
 * Frame with border radius, width and colour kept as plain properties, so changes raise no
 * property notifications.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CustomFrame : Frame
    {
        public CustomFrame()
        {
        }
        public float BorderRadius { get; set; }
        public float BorderWidth { get; set; }
        public string BorderColor { get; set; }
    }
}
