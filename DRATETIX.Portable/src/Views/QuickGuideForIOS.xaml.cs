/*
 * iOS quick guide page that loads its XAML layout and gives the back button an empty title on
 * pages pushed above it.
 */
using DRATETIX.Portable.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickGuideForIOS : ContentPage
    {
		public QuickGuideForIOS()
		{
			InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }
    }
}
