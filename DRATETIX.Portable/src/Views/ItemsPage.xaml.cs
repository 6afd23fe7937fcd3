/*
 * Shows a list of items bound to an ItemsViewModel that the page creates for itself. Selecting an
 * item opens its detail page and then clears the selection; the add handler opens a page for a new
 * item. The list is loaded when the page appears with no items. Each handler logs any exception
 * through LogWriter instead of letting it escape.
 */
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using System;

using Xamarin.Forms;

namespace DRATETIX.Portable.Views
{
    public partial class ItemsPage : BaseContentPage
    {
        ItemsViewModel viewModel;

        public ItemsPage()
        {
            InitializeComponent();

            try
            {
                // The chained assignment makes the field and the BindingContext the same instance,
                // so OnAppearing reads the view model that the XAML bindings display.
                BindingContext = viewModel = new ItemsViewModel(this);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ItemsPage", ex.Message, ex, false);
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            try
            {

                var item = args.SelectedItem as Item;
                // Clearing the selection below raises this handler again with a null SelectedItem,
                // which returns here. Clearing it also lets the same row be tapped again.
                if (item == null)
                    return;

                await Navigation.PushAsync(new ItemDetailPage(item));

                // Manually deselect item.
                ItemsListView.SelectedItem = null;

                
            }
            catch(Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnItemSelected", ex.Message, ex, false);
            }
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new NewItemPage());
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "AddItem_Clicked", ex.Message, ex, false);
            }
        }
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Loading only when the list is empty stops a reload each time the user returns
                // from a pushed page. If construction failed, viewModel is null, and the resulting
                // exception is logged below.
                if (viewModel.Items.Count == 0)
                    viewModel.LoadItemsCommand.Execute(null);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnAppearing", ex.Message, ex, false);
            }

        }
    }
}
