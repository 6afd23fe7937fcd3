/*
 * Popup page for editing several guests at once; the constructor builds the XAML view, then binds
 * it to a view model created from the given guest ids.
 */
using DRATETIX.Portable.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitorMultipleEdit : Rg.Plugins.Popup.Pages.PopupPage
    {
        public VisitorMultipleEditViewModel viewModel;
        public VisitorMultipleEdit(List<int> guestIds)
        {
            InitializeComponent();
            // The same instance goes into the public field, so code holding the page can reach the
            // view model its bindings use.
            this.BindingContext = this.viewModel = new VisitorMultipleEditViewModel(guestIds);
        }
    }
}
