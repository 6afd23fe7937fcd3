/*
 * Backs the settings screen, which shows when the reader list was last updated, refreshes that
 * list through ICommunitySelectionManager, opens the change-PIN page and holds a notification
 * preference toggle. The constructor reads App.appData for the update time and any saved
 * preference. Each of the three commands calls one private handler.
 */
using Acr.UserDialogs;
using DRATETIX.Entities;
using DRATETIX.Portable.Helpers;
using static DRATETIX.Portable.Helpers.Utilities;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Autofac;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.Connectivity;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Common;


namespace DRATETIX.Portable.ViewModels
{
    public class SettingViewModel : BaseViewModel
    {
        private readonly IUserPreference UserPreferenceManager;

        /// <summary>
        /// App.appData.UserData must be set here, because its flags are read without a null check.
        /// </summary>
        public SettingViewModel(BaseContentPage page) : base(page)
        {
            UserPreferenceManager = App.ApplicationContainer.Resolve<IUserPreference>();
            Title = "Settings";
            // Formats the date as day-month-year with a 12-hour clock and an AM/PM marker.
            UpdatedTime = "Last updated on " + App.appData.WhiteListUpdateDate.ToString("dd-MM-yyyy hh:mm:ss tt ");
            RefreshReader = new Command(RefreshReaderList);
            NavigateToChangePin = new Command(NavigateChangePin);
            UserNotiPreference = new Command(UserNotiPreferenceClicked);
            // NotiPreference becomes 0 when notifications are preferred and 1 when not. If no
            // preference was saved it keeps the default 0.
            if (App.appData.UserData.UserPrefernceSaved)
            {
                if (App.appData.UserData.NotiPreference)
                    NotiPreference = 0;
                else
                    NotiPreference = 1;
            }
        }

        public System.Windows.Input.ICommand NavigateToChangePin { get; protected set; }
        public System.Windows.Input.ICommand UserNotiPreference { get; protected set; }
        bool userNotiyPreference;
        /// <summary>
        /// The UserNotiPreference command calls UserNotiPreferenceClicked, which toggles this
        /// property.
        /// </summary>
        public bool UserNotiyPreference { get => userNotiyPreference; set { SetProperty(ref userNotiyPreference, value); } }
   
        int notiPreference;
        public int NotiPreference { get => notiPreference; set { SetProperty(ref notiPreference, value); } }

        string updatedTime;
        public string UpdatedTime { get => updatedTime; set { SetProperty(ref updatedTime, value); } }

        public System.Windows.Input.ICommand RefreshReader { get; protected set; }

        /// <summary>
        /// Declared async void because it is the Command's action; the outer catch keeps any
        /// exception from escaping it.
        /// </summary>
        private async void RefreshReaderList()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                    return;
                }
                // The finally below hides the indicator on every path after this point, including
                // the early returns.
                UserDialogs.Instance.ShowLoading("Refreshing", MaskType.None);
                try
                {
                    ICommunitySelectionManager managerCom = App.ApplicationContainer.Resolve<ICommunitySelectionManager>();
                    if (managerCom == null) return;
                    var result = await managerCom.GetAuthorizeReader();
                    UserDialogs.Instance.HideLoading();
                    if (result == null) return;
                    // Stops without any message when the token check on the response fails.
                    if (!GenericUtilities<DRATETIX.Entities.Response.AuthorizeReaderResponse>.IsValidToken(result)) return;
                    if (result.IsSuccess)
                    {
                        await UserDialogs.Instance.AlertAsync("Reader List Updated");
                        UpdatedTime = "Last updated on " + App.appData.WhiteListUpdateDate.ToString("dd-MM-yyyy hh:mm:ss tt ");
                    }
                    else if (!string.IsNullOrEmpty(result.Message) && !result.IsSuccess && result.Data.ReaderDetails == null)
                    {
                        App.BLEReaderDetails = new List<DRATETIX.Portable.Models.BLEReaderDetails>();
                        App.appData.WhiteListUpdateDate = DateTime.Now;
                        await StorageHelper.Write<List<DRATETIX.Portable.Models.BLEReaderDetails>>(App.BLEReaderDetails, "BLEReaderDetails");
                        await UserDialogs.Instance.AlertAsync(result.Message);
                    }
                    else
                        await UserDialogs.Instance.AlertAsync("Please Try Again");
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    Console.WriteLine($"Login{ex}");
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception)
            {
            }
        }

        private void NavigateChangePin()
        {
            // Pushes ChangePinPage with false; the push is started but not awaited.
            Application.Current.MainPage.Navigation.PushAsync(new ChangePinPage(false)).ConfigureAwait(true);
        }

        private void UserNotiPreferenceClicked()
        {
            // Flips the flag only in this property; nothing here writes it to App.appData.
            if (!UserNotiyPreference)
                UserNotiyPreference = true;
            else
                UserNotiyPreference = false;
        }
    }
}
