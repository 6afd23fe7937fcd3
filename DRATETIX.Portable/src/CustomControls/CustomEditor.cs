/*
 * Editor with border radius, width and colour as plain properties, which bindings cannot target or
 * observe.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CustomEditor : Editor
    {
        public double BorderRadius { get; set; }
        public double BorderWidth { get; set; }
        public string BorderColor { get; set; }

        public CustomEditor()
        {
        }
    }
}
