using Xamarin.Forms;

namespace DRATETIX.Portable.Views
{
    /// <summary>
    /// Base of the app's pages. Pages set these flags in XAML; BaseViewModel reads
    /// EnableBackButtonOverride to give the page its CustomBackButtonCommand.
    /// </summary>
    public class BaseContentPage : ContentPage
    {
        public bool EnableBackButtonOverride { get; set; }

        public bool IsHomePage { get; set; }
    }
}
