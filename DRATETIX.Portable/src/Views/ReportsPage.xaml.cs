/*
 * Loads the reports page layout and binds it to a ReportsViewModel that receives the page itself.
 */
using DRATETIX.Portable.ViewModels;


using Xamarin.Forms;

namespace DRATETIX.Portable.Views
{
    public partial class ReportsPage : BaseContentPage
    {
        public ReportsPage()
        {
            InitializeComponent();
            BindingContext = new ReportsViewModel(this);
            // Leaves the back button of pages pushed above this one without a text label.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }
    }
}
