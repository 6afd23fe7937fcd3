/*
 * ScrollView with two plain scroll bar flags; nothing in this class reads them.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CustomScrollView : ScrollView
    {
        public bool HorizontalScrollBarEnable { get; set; }
        public bool VerticalScrollBarEnable { get; set; }


    }
}
