using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Connectivity;
using Autofac;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Services.Contracts;
using System.Linq;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Common;

namespace DRATETIX.Portable.Views
{
    /// <summary>
    /// Settings view for notification turn off and updating reader
    /// </summary>
    public partial class SettingPage : BaseContentPage
    {
        /// <summary>
        /// The user preference manager
        /// </summary>
        readonly IUserPreference UserPreferenceManager;
        /// <summary>
        /// Static variable for reference value.
        /// </summary>
        public static int NotiVal;

        //View model
        SettingViewModel model;

        bool isError;

        bool isOfflineAlertShown;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DRATETIX.Portable.Views.SettingPage"/> class.
        /// </summary>
        public SettingPage()
        {
            InitializeComponent();
            try
            {
                model = new SettingViewModel(this);
                BindingContext = model;
                // Resolved after the view model is created; if an earlier step throws, this stays
                // null and the error is only logged.
                UserPreferenceManager = App.ApplicationContainer.Resolve<IUserPreference>();
                NavigationPage.SetBackButtonTitle(this, string.Empty); // To hide back button text from iOS.

                //Creating the event for toggle switch(SliderNotification).
                SliderNotification.Toggled += (sender, e) => Toggle(sender, e);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(SettingPage), ex.Message, ex);
            }

        }

        #endregion

        #region Overrides
        /// <summary>
        /// Update the toggle switch and the noti preference from the saved app data.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // Layout can run before app data has loaded, so the switch is only set once
                // App.appData exists.
                if (App.appData != null)
                {
                    // The switch and model.NotiPreference hold opposite forms of the same choice:
                    // true here becomes 0 in the model.
                    SliderNotification.IsToggled = App.appData.UserData.NotiPreference;
                    // model.NotiPreference uses the server encoding, where 0 means the switch is
                    // on and 1 means it is off.
                    model.NotiPreference = App.appData.UserData.NotiPreference ? 0 : 1;
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLog(LogType.Error, nameof(OnSizeAllocated), e.Message);
            }
        }

        /// <summary>
        /// Retrieve the user preference data from api.
        /// If api fails then toggle swith is based on the last saved value.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                //Will call the get api if there is an internet connection or else it will be based on the saved value.
                if (CrossConnectivity.Current.IsConnected)
                {
                    if (!App.appData.UserData.UserPrefernceSaved)
                    {
                        //Calling API
                        Task.Run(async () =>
                        {
                            var response = await UserPreferenceManager.GetUserPreference();
                            if (response != null && response.IsSuccess)
                            {
                                // The preference list must contain an entry named "Notification";
                                // only the first match is used.
                                var obj = response.Data.UserPreferencesList.Where(x => x.Name == "Notification").ToList();
                                //Binding the response to the model.
                                model.NotiPreference = obj[0].Value;
                                // The value is kept in NotiVal as well, so statePreserve has
                                // something to restore if a later save fails.
                                NotiVal = model.NotiPreference;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // 0 means the switch is on, which on this screen means
                                    // notifications are turned off; 1 means off.
                                    if (NotiVal == 0)
                                    {
                                        SliderNotification.IsToggled = true;
                                    }
                                    else
                                    {
                                        SliderNotification.IsToggled = false;
                                    }
                                });

                                // Once the server value has been stored, later visits use the
                                // saved copy instead of calling the API again.
                                App.appData.UserData.UserPrefernceSaved = true;
                                await StorageHelper.Write(App.appData);
                            }
                        });
                    }

                    // This does not wait for the API call above. It shows the saved value straight
                    // away, and the server result, posted later, replaces it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (App.appData.UserData.NotiPreference)
                        {
                            SliderNotification.IsToggled = true;
                            model.NotiPreference = 0;
                        }
                        else
                        {
                            SliderNotification.IsToggled = false;
                            model.NotiPreference = 1;
                        }
                    });
                }
                else
                {
                    // Offline with nothing fetched from the server yet, the switch keeps whatever
                    // OnSizeAllocated set.
                    if (App.appData.UserData.UserPrefernceSaved)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (App.appData.UserData.NotiPreference)
                            {
                                SliderNotification.IsToggled = true;
                                model.NotiPreference = 0;
                            }
                            else
                            {
                                SliderNotification.IsToggled = false;
                                model.NotiPreference = 1;
                            }
                        });
                    }
                }

                //Saving app data to storage.
                Task.Run(async () => { await StorageHelper.Write(App.appData); });
            }
            catch (Exception e)
            {
                Console.WriteLine("SettingPage => OnAppearing" + e);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This event is called when we change the switch value in the sliderNotification button.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event argument.</param>
        private void Toggle(object sender, ToggledEventArgs e)
        {
            // Setting the switch from code raises this handler too, including from OnSizeAllocated
            // and OnAppearing.
            if (e.Value)
            {
                NotiVal = 0;
                App.appData.UserData.NotiPreference = true;
            }
            else
            {
                NotiVal = 1;
                App.appData.UserData.NotiPreference = false;
            }

            //Will call the set api if there is an internet connection or else it will show the popup.
            if (CrossConnectivity.Current.IsConnected)
            {
                isOfflineAlertShown = false;
                Task.Run(async () =>
                {
                    // The isError flag swallows exactly one Toggled event, the one raised when
                    // statePreserve flips the switch back after a failed save, so that reset does
                    // not send another request.
                    if (isError)
                    {
                        isError = false;
                        return;
                    }
                    // SetUserPreference receives the page itself, so NotiVal and the preference
                    // flag must be set above before this call runs.
                    var result = await UserPreferenceManager.SetUserPreference(this);
                    if (result == null || !result.IsSuccess)
                    {
                        result = await UserPreferenceManager.SetUserPreference(this); //retry the api.
                    }
                    if (result == null || !result.IsSuccess)
                    {
                        isError = true;
                        // statePreserve runs only after the user dismisses the alert, so the
                        // switch stays in its new position while the message is shown.
                        Device.BeginInvokeOnMainThread(async () => await ShowMessage(ConstantMessages.ExceptionMsg, "", ConstantMessages.Ok, () => statePreserve())); //state preserve will be called when on ok.
                    }
                });
            }
            else
            {
                // Offline, the first toggle shows the network alert and sets isOfflineAlertShown; later
                // toggles return here without another alert.
                if (isOfflineAlertShown)
                {
                    return;
                }

                isOfflineAlertShown = true;
                Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
            }
        }

        /// <summary>
        /// This method is used when apis are invoked and the response fails.
        /// So we need to give the switch preserved value again.
        /// </summary>
        private void statePreserve()
        {
            // NotiVal 0 means the switch was just turned on, so the previous state was off; the
            // switch and the stored flag are put back to that value.
            if (NotiVal == 0)
            {
                App.appData.UserData.NotiPreference = false;
                SliderNotification.IsToggled = false;
            }
            else
            {
                App.appData.UserData.NotiPreference = true;
                SliderNotification.IsToggled = true;
            }
        }

        /// <summary>
        /// Shows the display message.
        /// </summary>
        /// <returns>The message.</returns>
        /// <param name="message">Message.</param>
        /// <param name="title">Title.</param>
        /// <param name="buttonText">Button text.</param>
        /// <param name="afterHideCallback">After hide callback.</param>
        async Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback)
        {
            try
            {
                await DisplayAlert(title, message, buttonText);
                // The callback runs only after the alert is closed; an exception from it is
                // logged, not rethrown.
                afterHideCallback?.Invoke();
            }
            catch (Exception e)
            {
                LogWriter.WriteLog(LogType.Error, nameof(ShowMessage), e.Message, e);
            }
        }

        #endregion
    }
}
