/*
 * Shows the user's own visitors and shared visitors in two list views and lets the user edit or
 * delete them through row context menu items. The constructor sets up the view model and loads
 * stored AppProperties into the static appData, which the shared-visitor edit check reads later.
 * OnAppearing refills both view model collections, only when the device is online, then sizes and
 * shows or hides each list. The menu handlers take the VisitorModel from MenuItem.CommandParameter
 * and either push a ManageVisitorPage or confirm, call the view model delete and remove the item
 * from its collection. Blocked visitors are ignored by every handler except OnEditMyVisitor, and
 * OnBindingContextChanged clears their row context actions.
 */
using System;
using System.Threading.Tasks;
using DRATETIX.Portable.Models;
using Plugin.Connectivity;
using DRATETIX.Portable.Common;
using Xamarin.Forms;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Services.Contracts;

namespace DRATETIX.Portable.Views
{
    public partial class PastVisitors : BaseContentPage
    {
        VisitorsLandingViewModel vm;
        private readonly IVisitorManager visitorManager;
        /// <summary>
        /// Static, so all PastVisitors instances share it; each constructor overwrites it, and if
        /// the read throws it keeps its earlier value.
        /// </summary>
        public static AppProperties appData;
        public PastVisitors()
        {
            InitializeComponent();
            vm = new VisitorsLandingViewModel(this, false);
            BindingContext = vm;
            Title = "Visitors";
            NavigationPage.SetBackButtonTitle(this, "Back");
            try
            {
                // Task.Run with .Result waits synchronously inside the constructor, so appData is
                // set before any handler can run.
                appData = Task.Run(async () => await StorageHelper.Read<AppProperties>("")).Result;
            }
            catch (Exception ex)
            {
                Helpers.LogWriter.WriteLog(LogType.Error, "PastVisitors", ex.Message, ex);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {                
                // When offline nothing is loaded, and both lists keep whatever sources and sizes
                // they already had.
                if (CrossConnectivity.Current.IsConnected)
                {
                    await vm.FillVisitors();
                    // Each row gets a fixed 112.5 units, so 3 visitors give a height of 337.5, and
                    // a null collection gives 0.
                    MyVisitorsListView.HeightRequest = 112.5 * ((vm.MyVisitors == null) ? 0 : vm.MyVisitors.Count);
                    MyVisitorsListView.ItemsSource = vm.MyVisitors;
                    SharedVisitorsListView.HeightRequest = 112.5 * ((vm.SharedVisitors == null) ? 0 : vm.SharedVisitors.Count);
                    SharedVisitorsListView.ItemsSource = vm.SharedVisitors;
                    // Only an empty, non-null collection hides the list and its label; a null
                    // collection leaves both visible with zero height.
                    if (vm.MyVisitors != null && vm.MyVisitors.Count == 0)
                    {
                        MyVisitorsListView.IsVisible = false;
                        MyVisitorLabel.IsVisible = false;
                    }
                    else
                    {
                        MyVisitorsListView.IsVisible = true;
                        MyVisitorLabel.IsVisible = true;
                    }
                    if (vm.SharedVisitors != null && vm.SharedVisitors.Count == 0)
                    {
                        SharedVisitorsListView.IsVisible = false;
                        SharedVisitorLabel.IsVisible = false;
                    }
                    else
                    {
                        SharedVisitorsListView.IsVisible = true;
                        SharedVisitorLabel.IsVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.LogWriter.WriteLog(LogType.Error, "OnAppearing", ex.Message, ex);
            }
        }

        async void OnEditMyVisitor(object sender, EventArgs e)
        {
            var mi = sender as MenuItem;
            var visitor = mi.CommandParameter as VisitorModel;
            var manageVisitorPage = new ManageVisitorPage(visitor);
            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(manageVisitorPage);
            }
            catch (Exception ex)
            {
                Helpers.LogWriter.WriteLog(LogType.Error, "OnEditMyVisitor", "Error occurred while editing MyVisitor", ex);
            }
        }

        async void OnDeleteMyVisitor(object sender, EventArgs e)
        {
            var mi = sender as MenuItem;
            var visitor = mi.CommandParameter as VisitorModel;
            // A blocked visitor is returned from at once, with no confirmation prompt.
            if (visitor.IsBlocked)
            {
                return;
            }

            try
            {
                string message = string.Format("Are you sure you want to delete {0} from your visitor list ? ", visitor.FirstName + " " + visitor.LastName);
                // DisplayAlert returns true only for the Yes button, so answering No leaves the
                // visitor in place.
                if (await DisplayAlert("Delete", message, ConstantMessages.Yes, ConstantMessages.No))
                {
                    // The delete call is not awaited, so the row is removed from the collection
                    // without waiting for the delete to complete.
                    vm.DeleteVisitorAsync(visitor);
                    vm.MyVisitors.Remove(visitor);
                }

                if (CrossConnectivity.Current.IsConnected)
                {
                    // The height is recomputed whether or not the user confirmed, using the
                    // collection's current count, e.g. 2 rows left give 225.
                    Device.BeginInvokeOnMainThread(() => MyVisitorsListView.HeightRequest = 112.5 * vm.MyVisitors.Count);

                }
            }
            catch (Exception ex)
            {
                Helpers.LogWriter.WriteLog(LogType.Error, "OnDeleteMyVisitor", "Error occurred while deleting MyVisitor", ex);
            }
        }

        async void OnEditSharedVisitor(object sender, EventArgs e)
        {
            var mi = sender as MenuItem;
            var visitor = mi.CommandParameter as VisitorModel;
            // A shared visitor can be edited only when the current card holder is the one who
            // added it, and never when blocked.
            if (visitor.IsBlocked || appData.UserData.CardHolderId != visitor.AddedBy)
            {
                return;
            }

            var manageVisitorPage = new ManageVisitorPage(visitor);
            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(manageVisitorPage);
            }
            catch(Exception ex)
            {
                Helpers.LogWriter.WriteLog(LogType.Error, "OnEditSharedVisitor", "Error occurred while editing Shared Visitor", ex);
            }
        }

        async void OnDeleteSharedVisitor(object sender, EventArgs e)
        {
            var mi = sender as MenuItem;
            var visitor = mi.CommandParameter as VisitorModel;
            if (visitor.IsBlocked)
            {
                return;
            }

            try
            {
                string message = string.Format("Are you sure you want to delete {0} from your visitor list ? ", visitor.FirstName + " " + visitor.LastName);
                if (await DisplayAlert("Delete", message, ConstantMessages.Yes, ConstantMessages.No))
                {
                    // Same flow as OnDeleteMyVisitor, but against the shared collection and the
                    // view model's shared delete method.
                    vm.DeleteSharedVisitorAsync(visitor);
                    vm.SharedVisitors.Remove(visitor);
                }

                if (CrossConnectivity.Current.IsConnected)
                {
                    // Resizes the shared list from its current count, 112.5 units per row.
                    Device.BeginInvokeOnMainThread(() => SharedVisitorsListView.HeightRequest = 112.5 * vm.SharedVisitors.Count);

                }
            }
            catch (Exception ex)
            {
                Helpers.LogWriter.WriteLog(LogType.Error, "OnDeleteSharedVisitor", "Error occurred while deleting Shared Visitor", ex);
            }
        }

        /// <summary>
        /// Runs once per row cell as its binding changes, so each row's menu reflects its own
        /// visitor.
        /// </summary>
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            if (BindingContext == null)
                return;

            var viewCell = (ViewCell)sender;
            // Cells not bound to a VisitorModel keep their context actions.
            if (!(viewCell.BindingContext is VisitorModel item))
                return;

            // Clearing the actions removes the edit and delete menu items from blocked rows.
            if (item.IsBlocked)
                viewCell.ContextActions.Clear();

        }
    }
}
