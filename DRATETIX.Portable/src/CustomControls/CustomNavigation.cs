/*
 * NavigationPage subclass whose two constructors pass straight to the base, with or without a root
 * page.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CustomNavigation : NavigationPage
    {
        public CustomNavigation()
        {
        }

        public CustomNavigation(Page root) : base(root)
        {
        }
    }
}
