/*
 * Shows visitors in two lists, one for the user's own visitors and one for shared visitors, both
 * backed by a view model built in the constructor. On each appearance the page reads stored app
 * properties into a static field and asks the view model to refill both collections. It then sizes
 * each list at 112.5 units per row and hides an empty list together with its header. Context-menu
 * handlers edit a visitor, or delete one after a confirmation, and then update the collections,
 * visibility and no-records flag. Cells drop their context actions for blocked visitors or while
 * multi-edit is shown, and a tap toggles a visitor's check state when its checkbox is visible.
 */
using Acr.UserDialogs;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Services;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Connectivity;
using System.Diagnostics.Contracts;
using FFImageLoading.Svg.Forms;

namespace DRATETIX.Portable.Views
{
    public partial class VisitorsLandingPage : BaseContentPage
    {
        /// <summary>
        /// Every handler below reads and writes this view model's collections and flags.
        /// </summary>
        VisitorsLandingViewModel vm;
        /// <summary>
        /// Holds the context actions removed from each cell, so they can be put back when that cell
        /// is rebound to a row that may be edited.
        /// </summary>
        readonly Dictionary<ViewCell, List<MenuItem>> clearedContextActions = new Dictionary<ViewCell, List<MenuItem>>();
        /// <summary>
        /// Static, so the value read on the latest appearance is shared by all instances of this
        /// page; OnEditSharedVisitor compares its user data with each visitor's AddedBy.
        /// </summary>
        public static AppProperties appData;
        public VisitorsLandingPage()
        {
            InitializeComponent();
            vm = new VisitorsLandingViewModel(this, true);
            // Set after the view model is built, so the XAML bindings resolve against it.
            BindingContext = vm;
            Title = ConstantMessages.Visitor;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Loads on every appearance, the first one included, so the lists fill when the
                // page first shows.
                await onAppearing();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnAppearing", "Error while loading upcoming visitors", ex);
            }
        }

        async Task onAppearing()
        {
            try
            {
                // Closed before reloading, so cells bound during the refill keep their context
                // actions (see OnBindingContextChanged).
                vm.ShowMultiEditPanel = false;
                // Read again on every appearance, so the ownership check in OnEditSharedVisitor
                // uses the current user data.
                appData = (await StorageHelper.Read<AppProperties>(""));
                await vm.FillVisitors();
                vm.ShowEditMutipleAction();
                // Each row gets 112.5 units, so 3 visitors request 337.5; a null collection gives
                // 0 instead of throwing.
                MyVisitorsListView.HeightRequest = (112.5 * (vm.MyVisitors == null ? 0 : vm.MyVisitors.Count));
                MyVisitorsListView.ItemsSource = vm.MyVisitors;
                SharedVisitorsListView.HeightRequest = (112.5 * (vm.SharedVisitors == null ? 0 : vm.SharedVisitors.Count));
                SharedVisitorsListView.ItemsSource = vm.SharedVisitors;
                // Runs after ItemsSource is assigned, so the counts checked here are the ones just
                // bound.
                SetMyVisitorCount();
                SetSharedVisitorsCount();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "onAppearing", ex.Message, ex);
            }
        }
        void SetMyVisitorCount()
        {
            // Only a non-null, empty list is hidden; a null collection falls to the else branch
            // and stays visible.
            if (vm.MyVisitors != null && vm.MyVisitors.Count == 0)
            {
                MyVisitorsListView.IsVisible = false;
                MyVisitorLabel.IsVisible = false;
                // With no own visitors, the edit-multiple label moves to the shared section, but
                // only when vm.visitorsCount is 2 or more.
                if (vm.visitorsCount >= 2)
                {
                    vm.SharedEditMultipleLabel = true;
                }
                vm.IsEditMultipleRecords = false;
            }
            else
            {
                MyVisitorsListView.IsVisible = true;
                MyVisitorLabel.IsVisible = true;
                vm.SharedEditMultipleLabel = false;
                vm.IsEditMultipleRecords = true;
            }
        }
        void SetSharedVisitorsCount()
        {
            // Same rule as SetMyVisitorCount: a null collection keeps the list and its label
            // shown.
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

        private void SharedVisitorsListView_LongPress(object sender, System.EventArgs e)
        {

        }

        private void MyVisitorsListView_LongPress(object sender, System.EventArgs e)
        {

        }

        async void OnEditMyVisitor(object sender, System.EventArgs e)
        {
            try
            {
                // The sender is a context MenuItem whose CommandParameter holds the row's
                // VisitorModel; any other sender type throws into the catch below.
                var myMenuItem = (MenuItem)sender;
                var itemToEdit = (VisitorModel)myMenuItem.CommandParameter;
                var page = new ManageVisitorPage(itemToEdit);
                await vm.EditVisitorAsync(page);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnEditMyVisitor", ex.Message, ex);
            }
        }
        private async void OnDeleteMyVisitor(object sender, System.EventArgs e)
        {
            try
            {
                var myMenuItem = (MenuItem)sender;
                var itemToDelete = (VisitorModel)myMenuItem.CommandParameter;
                // Blocked visitors are skipped without a message; their cells normally carry no
                // context actions anyway.
                if (itemToDelete.IsBlocked)
                {
                    return;
                }
                // The prompt names the visitor by first and last name joined with one space.
                string txt = string.Format("Are you sure you want to delete {0} from your visitor list ? ", (itemToDelete.FirstName + " " + itemToDelete.LastName));
                var result = await DisplayAlert("Delete", txt, ConstantMessages.Yes, ConstantMessages.No);
                if (result)
                {
                    // The row is removed from the bound collection right after the view model
                    // delete is called, and the visibility and counts are refreshed from that
                    // collection.
                    vm.DeleteVisitorAsync(itemToDelete);
                    vm.MyVisitors.Remove(itemToDelete);
                    SetMyVisitorCount();
                    // NoRecordFound is true only when both collections are empty after the
                    // removal.
                    if (vm.MyVisitors.Count == 0 && vm.SharedVisitors.Count == 0)
                        vm.NoRecordFound = true;
                    else
                        vm.NoRecordFound = false;
                }
                // Runs whether or not the delete was confirmed, and only while connected; with 2
                // visitors left, the list requests 225 units.
                if (CrossConnectivity.Current.IsConnected)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MyVisitorsListView.HeightRequest = (112.5 * vm.MyVisitors.Count);
                    });
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnDeleteMyVisitor", "Error while deleting upcoming my visitors", ex);
            }
        }

        async void OnEditSharedVisitor(object sender, System.EventArgs e)
        {
            try
            {
                var myMenuItem = (MenuItem)sender;
                var itemToEdit = (VisitorModel)myMenuItem.CommandParameter;
                // Editing is allowed only for unblocked visitors added by the current user; with
                // no loaded user data, or when CardHolderId differs from AddedBy, the tap does
                // nothing.
                if (itemToEdit.IsBlocked || appData?.UserData == null || appData?.UserData?.CardHolderId != itemToEdit.AddedBy)
                {
                    return;
                }
                var page = new ManageVisitorPage(itemToEdit);
                await vm.EditVisitorAsync(page);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnEditSharedVisitor", ex.Message, ex);
            }
        }

        private async void OnDeleteSharedVisitor(object sender, System.EventArgs e)
        {
            try
            {
                var myMenuItem = (MenuItem)sender;
                var itemToDelete = (VisitorModel)myMenuItem.CommandParameter;
                if (itemToDelete.IsBlocked)
                {
                    return;
                }
                string txt = string.Format("Are you sure you want to delete {0} from your visitor list ? ", (itemToDelete.FirstName + " " + itemToDelete.LastName));
                var result = await DisplayAlert("Delete", txt, ConstantMessages.Yes, ConstantMessages.No);
                if (result)
                {
                    // The item is removed from both bound collections before the shared list's
                    // visibility is refreshed.
                    vm.DeleteSharedVisitorAsync(itemToDelete);
                    vm.MyVisitors.Remove(itemToDelete);
                    vm?.SharedVisitors?.Remove(itemToDelete);
                    SetSharedVisitorsCount();
                    if (vm.MyVisitors.Count == 0 && vm.SharedVisitors.Count == 0)
                        vm.NoRecordFound = true;
                    else
                        vm.NoRecordFound = false;
                }
                if (CrossConnectivity.Current.IsConnected)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // With 1 shared visitor left, the list requests 112.5 units.
                        SharedVisitorsListView.HeightRequest = (112.5 * vm.SharedVisitors.Count);
                    });
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnDeleteSharedVisitor", "Error while deleting upcoming shared visitors", ex);
            }
        }
        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            // Returns early while the page itself has no binding context.
            if (BindingContext == null)
                return;
            // The sender is the cell whose binding changed; its own BindingContext is the row, and
            // rows that are not VisitorModel are left unchanged.
            var viewCell = (ViewCell)(sender);
            var contact = viewCell.BindingContext as VisitorModel;
            if (contact != null)
            {
                // Strips Edit and Delete from blocked rows and from all rows while multi-edit is
                // active; a cleared cell gets its actions back when rebound to a normal row.
                if (contact.IsBlocked || vm.ShowMultiEditPanel)
                {
                    // Saving only when actions exist keeps a second clear of the same cell from
                    // replacing the saved list with an empty one.
                    if (viewCell.ContextActions.Count > 0)
                        clearedContextActions[viewCell] = viewCell.ContextActions.ToList();
                    viewCell.ContextActions.Clear();
                }
                else if (viewCell.ContextActions.Count == 0 && clearedContextActions.TryGetValue(viewCell, out var savedActions))
                {
                    // The empty check before this loop keeps a cell that still has its actions
                    // from receiving them twice.
                    foreach (var action in savedActions)
                        viewCell.ContextActions.Add(action);
                }
            }
        }
        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            VisitorModel visitor = (VisitorModel)e.Item;
            // Taps do nothing unless the row's checkbox is visible, that is, while rows are being
            // picked for multiple editing.
            if (!visitor.IsCheckBoxVisible)
                return;
            if (visitor.IsChecked)
            {
                // The icon and IsChecked change together, so the shown image always matches the
                // flag.
                visitor.MultipleEditImage = SvgImageSource.FromFile("ic_checkbox_unchecked.svg");
                visitor.IsChecked = false;
            }
            else
            {
                visitor.MultipleEditImage = SvgImageSource.FromFile("ic_check_box_checked.svg");
                visitor.IsChecked = true;
            }
        }
    }
}
