/*
 * Shows an item's details: the item constructor builds a view model from this page and the item
 * and binds it, logging rather than rethrowing any failure.
 */
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailPage : BaseContentPage
    {
        ItemDetailViewModel viewModel;

        public ItemDetailPage()
        {
            InitializeComponent();
        }

        public ItemDetailPage(Item item)
        {
            InitializeComponent();

            try
            {
                // Constructor failures are caught, so the page is still created; if the view model
                // throws, no binding context is assigned here and viewModel stays null.
                BindingContext = viewModel = new ItemDetailViewModel(this, item);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ItemDetailPage", ex.Message, ex, false);
            }
        }
    }
}
