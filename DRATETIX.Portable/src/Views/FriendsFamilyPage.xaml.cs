/*
 * Shows a friends and family list bound to a FriendsFamilyViewModel, which receives this page in
 * its constructor. The toolbar add button and the edit context action both push an
 * AddFriendsFamilyPage; edit passes the selected GuestInformation. Delete asks for confirmation,
 * calls the view model's delete, and switches the view model to its no-records state when the list
 * becomes empty. Each handler catches and logs its own exceptions.
 */
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FriendsFamilyPage : BaseContentPage
    {
        FriendsFamilyViewModel viewModel;
        public FriendsFamilyPage()
        {
            try
            {
                InitializeComponent();
                Title = ConstantMessages.FriendsFamily;
                Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, string.Empty);
                // Sets the field and the binding context together; OnDelete uses this field, so if
                // an earlier line throws it stays null.
                this.BindingContext = viewModel = new FriendsFamilyViewModel(this);
                ToolBarAdd.Clicked += ToolBarAdd_Clicked;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "FriendsFamilyPage", ex.Message, ex);
            }
        }

        /// <summary>
        /// As an async void handler it has no caller to return errors to, so failures are caught
        /// and logged here.
        /// </summary>
        private async void ToolBarAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(new AddFriendsFamilyPage());
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ToolBarAdd_Clicked", ex.Message, ex);
            }
        }
        /// <summary>
        /// To handle event on edit button clicked from context action menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnEdit(object sender, EventArgs e)
        {
            try
            {
                // Edit quietly does nothing when the connection check fails; no message is shown.
                if (!await Utilities.IsConnected())
                {
                    return;
                }
                // The context menu item's CommandParameter must be a GuestInformation; any other
                // value makes the cast throw, which is logged.
                var item = (GuestInformation)((MenuItem)sender).CommandParameter;
                await Application.Current.MainPage.Navigation.PushAsync(new AddFriendsFamilyPage(item));
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnEdit", "Error in Friends and family edit", ex);
            }
        }
        /// <summary>
        /// To handle event on delete button clicked from context action menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnDelete(object sender, EventArgs e)
        {
            try
            {
                var mi = ((MenuItem)sender);
                GuestInformation detail = ((GuestInformation)mi.CommandParameter);
                var answer = await DisplayAlert("Delete", string.Format("Are you sure you want to delete {0} from your friends & family list ? ", detail.FirstName + " " + detail.LastName), ConstantMessages.Yes, ConstantMessages.No);
                if (answer)
                {
                    await viewModel.DeleteGuestAsync(detail);
                    //to show no Guest found message
                    if (viewModel.ObservablGuestList.Count == 0)
                    {
                        // Hides the list and shows the no-record text in red once the last guest
                        // is removed.
                        viewModel.IsListVisible = false;
                        viewModel.TotalGuest = ConstantMessages.NoRecordFound;
                        viewModel.GuestTextColor = "#CE0000";
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnDelete", "error while deleting friends and family", ex);
            }
        }
    }
}
