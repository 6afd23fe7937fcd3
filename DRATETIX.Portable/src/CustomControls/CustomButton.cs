/*
 * Plain Button subclass that adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CustomButton : Button
    {
        public CustomButton()
        {
        }
    }
}
