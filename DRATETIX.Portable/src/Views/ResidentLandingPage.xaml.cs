/*
 * Shows a list of residents from a ResidentsViewModel, lets the user filter it by user name from a
 * search bar, and opens a detail page for a tapped resident. The list's ItemsSource is swapped
 * between the view model's full collection and filtered copies, and the count label is rewritten
 * each time to match what is shown. Errors in each handler are logged rather than thrown.
 */
using FFImageLoading.Work;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResidentLandingPage : BaseContentPage
    {
        /// <summary>
        /// Created once in the constructor and kept as the source every filter reads from;
        /// filtering builds new lists and leaves this collection unchanged.
        /// </summary>
        ResidentsViewModel vm;
        public ResidentLandingPage()
        {
            InitializeComponent();
            this.Title = "Residents";
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            // The view model receives this page and becomes the binding context before the list
            // and label are filled.
            vm = new ResidentsViewModel(this);
            BindingContext = vm;
            FilterIcon.Source = ImageSource.FromResource("filter.png");
            try
            {
                // The count label is set once here; in this page it changes afterwards only
                // through the search handlers.
                ResidentsListView.ItemsSource = vm.Residents;
                ResidentsListView.ItemTapped += ResidentsListView_ItemTapped;
                ResidentCount.Text = "Residents(" + vm.Residents.Count().ToString() + ")";
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ResidentLandingPage", "Error while loading resident page", ex);
            }
        }

        private void ResidentsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is cast to ResidentDetailModel, and its Id is turned into a string
            // for the detail page's constructor.
            var item = (ResidentDetailModel)e.Item;
            try
            {
                Navigation.PushAsync(new ResidentDetailPage(Convert.ToString(item.Id)));
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ResidentsListView_ItemTapped", ex.Message, ex);
            }
        }

        private void ResidentSearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                var searchText = ResidentSearchBar.Text?.ToLower();
                // Matching is a case-insensitive substring test on UserName: searching "an"
                // matches both "Anna" and "Dan".
                var searchResult = vm.Residents.Where(x => x.UserName.ToLower().Contains(searchText)).ToList();
                if (searchResult != null && searchResult.Count() > 0)
                {
                    ResidentsListView.ItemsSource = searchResult;
                }
                else
                {
                    // With no match the list gets a new empty list rather than the full residents,
                    // so nothing is shown and the label reads Residents(0).
                    ResidentsListView.ItemsSource = new System.Collections.Generic.List<ResidentDetailModel>();
                }
                // The label shows the filtered count, so two matches give Residents(2).
                ResidentCount.Text = "Residents(" + searchResult.Count().ToString() + ")";
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ResidentSearchBar_SearchButtonPressed", "Error occurred on resident search button pressed", ex);
            }
        }

        private void ResidentSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Clearing the search box restores the full collection and its count, undoing any
                // earlier filter.
                if (e.NewTextValue == null || string.IsNullOrEmpty(e.NewTextValue.ToString()))
                {
                    ResidentsListView.ItemsSource = vm.Residents;
                    ResidentCount.Text = "Residents(" + vm.Residents.Count().ToString() + ")";
                }
                else
                {
                    // Same filtering as the search button, so the results follow each keystroke
                    // without pressing search.
                    var searchText = ResidentSearchBar.Text?.ToLower();
                    var searchResult = vm.Residents.Where(x => x.UserName.ToLower().Contains(searchText)).ToList();
                    if (searchResult != null && searchResult.Count() > 0)
                    {
                        ResidentsListView.ItemsSource = searchResult;
                    }
                    else
                    {
                        ResidentsListView.ItemsSource = new System.Collections.Generic.List<ResidentDetailModel>();
                    }
                    ResidentCount.Text = "Residents(" + searchResult.Count().ToString() + ")";
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ResidentSearchBar_TextChanged", "Error occured on resident search text changed", ex);
            }
        }
    }
}
