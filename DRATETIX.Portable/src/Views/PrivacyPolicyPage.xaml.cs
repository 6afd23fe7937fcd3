/*
 * Privacy policy page that sets a new PrivacyPolicyViewModel, built with the page itself, as its
 * binding context before loading its XAML.
 */
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPage : BaseContentPage
    {
        public PrivacyPolicyPage()
        {
            this.BindingContext = new PrivacyPolicyViewModel(this);
            InitializeComponent();
        }
    }
}
