/*
 * Drives the screen where a user enters a temporary PIN and a new PIN twice to register the
 * device. Failed attempts and time windows are tracked in the shared App.appData, which is
 * persisted with StorageHelper after changes. The three PIN fields feed EnableRegisterButton.
 * GotoCommunityPage then sends a RegisterUserRequest through IRegisterManager and either stores
 * the returned card data or counts down AttemptsRemaing. AccountLock and TimeTracking turn the
 * attempt count and the TemporaryPinTime or AccountLock times into countdown messages, using a
 * repeating Device timer that the RegisterClicked flag stops. ResendPINAsync restarts the
 * temporary PIN window, and StartOverAsync clears the user data and returns to LoginPage.
 */
using Acr.UserDialogs;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Extensions;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Autofac;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Expects the page passed in to be a SetPinPage, because the constructor casts CurrentPage to
    /// it to attach the back-button handler.
    /// </summary>
    public class SetPinViewModel : BaseViewModel
    {
        private readonly IRegisterManager _RegisterManager;
        private readonly ILoginManager LoginManager;

        public SetPinViewModel(BaseContentPage page) : base(page)
        {
            // Any exception during setup is logged and swallowed, so commands or handlers after
            // the failing step stay unassigned.
            try
            {
                pinTime = App.appData.TemporaryPinTime;
                ButtonTextColor = "#D3D3D3";
                _RegisterManager = App.ApplicationContainer.Resolve<IRegisterManager>();
                LoginManager = App.ApplicationContainer.Resolve<ILoginManager>();
                infoText = ConstantMessages.TempPINMesg;
                EntryEnabled = true;
                infoTextColor = "Black";


                ResendClicked = new BlockingCommand(this, async () => {
                    await ResendPINAsync();
                });
                StartOverClicked = new BlockingCommand(this, async () => { await StartOverAsync(); });
                ContinueBtnClicked = new BlockingCommand(this, async () => { await GotoCommunityPage(); });
                DoneClicked = new BlockingCommand(this, async () => { await KeyPadDoneClicked(); });
                setPinPage = (SetPinPage)CurrentPage;
                appHelper = DependencyService.Get<IAppHelper>();
                // Picks the starting state from stored data: a resend has happened with attempts
                // left, the lock is active with no attempts left, or one or two attempts remain.
                // With three attempts and no resend, none of the branches runs.
                if (App.appData.ResendClickCount > 0 && App.appData.AttemptsRemaing > 0)
                {
                    TimeTracking(ConstantMessages.ValidPINMsg);
                    // timePassed is negative once TemporaryPinTime is in the past. For a time 7
                    // min 30 s ago it is -7.5 minutes, the cast gives -7, and TemporaryPinTime
                    // becomes Now minus 7 minutes.
                    var timePassed = App.appData.TemporaryPinTime.Subtract(DateTime.Now);
                    // Whole minutes are kept, so seconds are dropped.
                    App.appData.TemporaryPinTime = DateTime.Now.AddMinutes((int)timePassed.TotalMinutes);
                    // The write runs on a background task that is not awaited, so the constructor
                    // returns before the data is stored.
                    Task.Run(async () => { await StorageHelper.Write(App.appData); });
                }
                else if (IsAccountLock && App.appData.AttemptsRemaing == 0)
                {
                    TimeTracking(ConstantMessages.AccountLockMsg);
                    EntryEnabled = false;
                }
                else if (App.appData.AttemptsRemaing <= 2 && App.appData.AttemptsRemaing != 0)
                {
                    EntryEnabled = true;
                    ButtonTextColor = "#D3D3D3";
                    AccountLock();
                }
                // The first press, or any press more than 3000 ms after the last one that showed
                // the toast, shows the toast and records backTime. A press within those 3000 ms
                // closes the app. backTime starts at DateTime.MinValue, so the very first press
                // always shows the toast.
                setPinPage.objBackButton.BackButtonPressed += (sender, e) =>
                {
                    try
                    {
                        if ((backTime.AddMilliseconds(3000)) < (DateTime.Now))
                        {
                            backTime = DateTime.Now;
                            appHelper.ShowToastMessage(ConstantMessages.CloseMessage, 3000);
                        }
                        else
                        {
                            appHelper.CloseApp();

                        }
                    }
                    catch (Exception)
                    {
                    }
                };
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "SetPinViewModel", ex.Message, ex);
            }
        }

        protected override void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            // Sets the navigation bar text on the app's main page to black each time this page
            // appears.
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.Black);

        }

        /// <summary>
        /// Attempt counter used when AttemptsRemaing is already 0 at a wrong-PIN reply.
        /// TimeTracking and ResendPINAsync set it back to 3, and StartOverAsync copies it into
        /// AttemptsRemaing.
        /// </summary>
        private int count = 3;

        public ICommand ContinueBtnClicked { get; protected set; }
        public ICommand DoneClicked { get; protected set; }
        string tempPinText;
        /// <summary>
        /// Assigning any of the three PIN fields, including clearing one from code, overwrites
        /// InfoText and InfoTextColor and re-runs EnableRegisterButton. A message set before such
        /// an assignment is therefore replaced: the temporary PIN shows TempPINMesg, the other two
        /// show EnterPINMesg.
        /// </summary>
        public string TempPinText { get => tempPinText; set { SetProperty(ref tempPinText, value); InfoText = ConstantMessages.TempPINMesg; InfoTextColor = "Black"; EnableRegisterButton(); } }
        string newPinText;
        public string NewPinText { get => newPinText; set { SetProperty(ref newPinText, value); InfoText = ConstantMessages.EnterPINMesg; InfoTextColor = "Black"; EnableRegisterButton(); } }
        string confirmPinText;
        public string ConfirmPinText { get => confirmPinText; set { SetProperty(ref confirmPinText, value); InfoText = ConstantMessages.EnterPINMesg; InfoTextColor = "Black"; EnableRegisterButton(); } }
        bool buttonEnabled;
        public bool ButtonEnabled { get => buttonEnabled; set => SetProperty(ref buttonEnabled, value); }
        bool entryEnabled;
        public bool EntryEnabled { get => entryEnabled; set => SetProperty(ref entryEnabled, value); }
        string infoText;
        string infoTextColor = "Black";

        public string InfoText { get => infoText; set => SetProperty(ref infoText, value); }

        public string InfoTextColor { get => infoTextColor; set => SetProperty(ref infoTextColor, value); }
        string buttonTextColor = "#D3D3D3";


        public string ButtonTextColor { get => buttonTextColor; set => SetProperty(ref buttonTextColor, value); }
        public ICommand ResendClicked { get; protected set; }
        public ICommand StartOverClicked { get; protected set; }
        /// <summary>
        /// True while 0 to 15 whole minutes have passed since TemporaryPinTime, or while the
        /// attempts are used up and the stored AccountLock time has not passed.
        /// </summary>
        public bool IsAccountLock
        {
            get
            {
                if (IsAttemptsLockActive)
                    return true;
                // Elapsed time is truncated toward zero. 15 min 59 s gives 15 and still counts as
                // locked, while 16 min gives 16 and does not. A TemporaryPinTime less than a
                // minute in the future gives 0 and also counts as locked.
                int minutes = (int)DateTime.Now.Subtract(App.appData.TemporaryPinTime).TotalMinutes;
                return minutes + 0 >= 0 && minutes <= 15;
            }
        }
        /// <summary>
        /// True while the attempts are used up and the stored AccountLock time has not passed.
        /// </summary>
        bool IsAttemptsLockActive => App.appData.AttemptsRemaing == 0 && App.appData.AccountLock > DateTime.Now;
        DateTime pinTime;
        SetPinPage setPinPage;
        DateTime backTime;
        IAppHelper appHelper;
        /// <summary>
        /// Runs the same registration as the Continue button, but only while ButtonEnabled is true.
        /// </summary>
        public async Task KeyPadDoneClicked()
        {
            if (ButtonEnabled)
                await GotoCommunityPage();
        }
        private void EnableRegisterButton()
        {
            // The button is only enabled once the temporary PIN has at least 6 characters and both
            // new PIN fields at least 4; while any field is empty it stays disabled.
            if (!string.IsNullOrEmpty(tempPinText) && !string.IsNullOrEmpty(newPinText) && !string.IsNullOrEmpty(confirmPinText))
            {
                if (tempPinText.Length >= 6 && newPinText.Length >= 4 && confirmPinText.Length >= 4)
                {
                    ButtonEnabled = true;
                    ButtonTextColor = "#FFFFFF";
                }
                else
                    ButtonEnabled = false;
            }
            else
                ButtonEnabled = false;
        }
        /// <summary>
        /// Set true when registration is tried or AccountLock shows its message, which makes a
        /// running TimeTracking callback stop at its next call. It is set false before a lock timer
        /// starts so that timer keeps running.
        /// </summary>
        bool RegisterClicked = false;
        public async Task GotoCommunityPage()
        {
            try
            {
                // Nothing happens unless the button is enabled, so by this point all three fields
                // have passed the length checks in EnableRegisterButton.
                if (ButtonEnabled)
                {
                    RegisterClicked = true;
                    // New and confirm PIN are compared after trimming. A mismatch only shows
                    // PinMisMatch and uses no attempt.
                    if (newPinText.Trim() == confirmPinText.Trim())
                    {
                        // A '.' in the PIN is rejected before any request is built, and no attempt
                        // is used.
                        if (confirmPinText.Contains("."))
                        {
                            InfoTextColor = "#CE0000";
                            InfoText = ConstantMessages.IncorrectFormat;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        else
                        {
                            // Device information is fetched once, cached in App.appData and
                            // persisted, so later registrations reuse it.
                            var deviceInfo = App.appData.DeviceInfo;
                            if (deviceInfo == null)
                            {
                                deviceInfo = DependencyService.Get<IDeviceInfo>().GetDeviceInfo();
                                App.appData.DeviceInfo = deviceInfo;
                                await StorageHelper.Write(App.appData);
                            }
                            var objRegister = new RegisterUserRequest
                            {
                                EmailId = App.appData.UserData?.Email,
                                MobileNumber = App.appData.UserData?.UserPhoneNo,
                                DeviceRegistrationID = App.appData.DeviceRegistrationId,
                                DeviceModel = deviceInfo.Model,
                                DeviceManufacturer = deviceInfo.Manufacturer,
                                DeviceBuildId = deviceInfo.DeviceOSVersion,
                                DeviceOs = deviceInfo.DeviceOSVersion,
                                AppVersion = deviceInfo.AppVersion,
                                TemporaryPin = tempPinText,
                                NewPin = newPinText,
                                IsAppStoreBuild = deviceInfo.IsPrductionBuild,
                                UserType = App.appData.UserData?.UserType.ToString()
                            };

                            // Without a connection only an alert is shown and no attempt is
                            // counted.
                            if (CrossConnectivity.Current.IsConnected)
                            {
                                UserDialogs.Instance.ShowLoading("", MaskType.None);
                                var result = await _RegisterManager.Register(objRegister);
                                // Success needs both Item1 and a response. When Item1 is true but
                                // the response is null, neither branch runs and only the loading
                                // indicator is hidden afterwards.
                                if (result.Item1 && result.registerUserResponse != null)
                                {
                                    #region  App Property 
                                    // Builds the stored property manager details and a
                                    // single-apartment list from the response. Convert.ToInt32
                                    // turns a null CardId into 0.
                                    App.appData.PropertyManagerDetails = new PropertyManagerDetailsEx
                                    {
                                        EnterpriseId = result.registerUserResponse.CardholderDetails.EnterpriseId,
                                        ExternalNumber = result.registerUserResponse.CardDetails?.ExternalNumber,
                                        CommunityNumber = result.registerUserResponse.CardholderDetails.CommunityNumber,
                                        CardId = Convert.ToInt32(result.registerUserResponse.CardDetails?.CardId),
                                        InstId = result.registerUserResponse.CardholderDetails.InstId,
                                        IsRegistered = true,
                                        VirtualCard = result.registerUserResponse.VirtualCard,
                                        SecurityToken = App.appData.SecurityToken
                                    };

                                    App.appData.RegisterApartments = new List<RegisterApartments>()
                                        {
                                            new RegisterApartments
                                            {
                                                ApartmentId = result.registerUserResponse.CardholderDetails.InstId,
                                                CardDetails = result.registerUserResponse.CardDetails,
                                                CardholderDetails = result.registerUserResponse.CardholderDetails,
                                                Pin = result.registerUserResponse.Pin,
                                                SecurityToken = result.registerUserResponse.SecurityToken,
                                                VirtualCard = result.registerUserResponse.VirtualCard
                                            }
                                        };
                                    App.appData.DeviceOSVersion = deviceInfo.DeviceOSVersion;
                                    App.appData.IsRegistered = true;
                                    App.appData.UserData.UserPIN = ConfirmPinText;
                                    App.appData.RegisterationTime = DateTime.Now;
                                    App.appData.UserData.ResidentType =
                                    result.registerUserResponse.CardholderDetails.ResidentType;
                                    // State is persisted before the device registration id is
                                    // registered and before navigation to CoachMarksPage.
                                    await StorageHelper.Write(App.appData);
                                    var device = DependencyService.Get<IDeviceInfo>();
                                    device?.RegisterDeviceRegistrationId();
                                    #endregion

                                    await Application.Current.MainPage.Navigation.PushAsync(new CoachMarksPage());

                                }
                                else if (!result.Item1)
                                {
                                    InfoTextColor = "#CE0000";
                                    InfoText = result.Message;
                                    // Attempts are counted only when the message is exactly this
                                    // text. Any other failure message is shown without changing
                                    // AttemptsRemaing.
                                    if (result.Message == "Please enter correct PIN.")
                                    {
                                        // At zero the local count is decremented instead, e.g.
                                        // count 3 gives AttemptsRemaing 2. Otherwise the stored
                                        // value drops by one, e.g. 2 becomes 1, and AccountLock
                                        // starts the lock once it reaches 0.
                                        if (App.appData.AttemptsRemaing == 0)
                                        {
                                            count--;
                                            App.appData.AttemptsRemaing = count;
                                        }
                                        else
                                            App.appData.AttemptsRemaing--;
                                        AccountLock();
                                    }
                                }
                            }
                            else
                                await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                            deviceInfo = null;
                        }
                    }
                    else
                    {
                        InfoTextColor = "#CE0000";
                        InfoText = ConstantMessages.PinMisMatch;
                    }
                    // Reached on every path of this branch except the early return for '.', which
                    // hides the indicator itself.
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                // Any exception shows ExceptionMsg, hides the indicator and is logged without
                // being rethrown.
                InfoText = ConstantMessages.ExceptionMsg;
                InfoTextColor = "#CE0000";
                UserDialogs.Instance.HideLoading();
                LogWriter.WriteLog(LogType.Error, "Go to CommunityPage", "Error while loading go to community.", ex);
                return;
            }
        }

        /// <summary>
        /// Shows the remaining attempts and, at zero, starts the lock. AccountLock is set 16
        /// minutes ahead, so after truncation the first timer message shows 15 minutes.
        /// </summary>
        private void AccountLock()
        {
            // Setting RegisterClicked first stops any TimeTracking loop that is already running,
            // at its next call.
            RegisterClicked = true;
            InfoTextColor = "#CE0000";
            // The second argument adds a plural suffix unless exactly one attempt is left: 2 gives
            // (2, "s") and 1 gives (1, empty).
            InfoText = string.Format(ConstantMessages.PinAttemptsMsg, App.appData.AttemptsRemaing, App.appData.AttemptsRemaing == 1 ? string.Empty : "s");
            if (App.appData.AttemptsRemaing == 0)
            {
                // RegisterClicked has to be false before TimeTracking starts, or the new callback
                // would stop on its first call.
                RegisterClicked = false;
                EntryEnabled = false;
                App.appData.AccountLock = DateTime.Now.AddMinutes(16);
                TimeTracking(ConstantMessages.AccountLockMsg);
            }
            // The write is started without being awaited.
            StorageHelper.Write(App.appData);
        }
        /// <summary>
        /// Starts a Device timer whose callback runs again each time it returns true. It keeps
        /// running while IsAccountLock holds and RegisterClicked is false, and resets the form once
        /// the lock ends.
        /// </summary>
        private void TimeTracking(string Message)
        {
            try
            {
                // appData is the App.appData object current when the timer starts. The reset
                // writes ResendClickCount through it and the other values through App.appData.
                var appData = App.appData;
                Device.StartTimer(TimeSpan.FromMinutes(0), () =>
                {
                    if (RegisterClicked)
                    {
                        return false;
                    }
                    else if (IsAccountLock)
                    {
                        // Minutes left of the 15 minute window from TemporaryPinTime, or of the
                        // AccountLock time while the attempts are used up.
                        var minutes = 15 - (int)(DateTime.Now).Subtract(App.appData.TemporaryPinTime).TotalMinutes;
                        // Example: a TemporaryPinTime 6 min 20 s ago gives 15 - 6 = 9. Under the
                        // attempts lock, an AccountLock 10.5 minutes ahead gives 10.
                        if (IsAttemptsLockActive)
                            minutes = (int)App.appData.AccountLock.Subtract(DateTime.Now).TotalMinutes;
                        // Only the account-lock message disables the entry and button; the
                        // valid-PIN countdown leaves them as they are.
                        if (Message.Contains(ConstantMessages.AccountLockMsg))
                        {
                            EntryEnabled = false;
                            ButtonEnabled = false;
                        }
                        InfoTextColor = "#e06262";
                        // Formatted with the minutes and a plural suffix, e.g. (9, "s") or (1,
                        // empty).
                        InfoText = string.Format(Message, minutes, minutes == 1 ? string.Empty : "s");
                        // Returning true keeps the timer running so the countdown keeps updating.
                        return true;
                    }
                    else
                    {
                        #region reset fields

                        // The lock is over: the form is cleared, and attempts, count and
                        // ResendClickCount return to their starting values before the timer stops.
                        EntryEnabled = true;
                        ButtonEnabled = false;
                        if (!RegisterClicked)
                        {
                            InfoText = ConstantMessages.TempPINMesg;
                            InfoTextColor = "#FFFFFF";
                        }
                        else
                            InfoText = ConstantMessages.ValidPINMsg;

                        TempPinText = "";
                        NewPinText = "";
                        ConfirmPinText = "";
                        count = 3;
                        appData.ResendClickCount = 0;
                        App.appData.AttemptsRemaing = count;
                        Task.Run(async () => { await StorageHelper.Write(App.appData); });
                        #endregion
                    }

                    return false;
                });
            }
            catch (Exception)
            {

            }
        }
        private async Task ResendPINAsync()
        {
            try
            {
                // The resend count is stored first, so the constructor's resend branch applies on
                // the next visit even if the request fails.
                App.appData.ResendClickCount++;
                await StorageHelper.Write(App.appData);
                // The request goes to the server only outside the lock window, or after a
                // registration attempt has set RegisterClicked.
                if (!IsAccountLock || RegisterClicked)
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {

                        UserDialogs.Instance.ShowLoading("", MaskType.None);
                        var result = await LoginManager.IsLogin(new ValidateUserRequest { EmailId = App.appData.UserData.Email, MobileNumber = App.appData.UserData.UserPhoneNo });
                        UserDialogs.Instance.HideLoading();
                        if (result.IsSuccess)
                        {
                            // A new TemporaryPinTime starts a fresh 15 minute window for
                            // IsAccountLock.
                            App.appData.TemporaryPinTime = DateTime.Now;
                            await StorageHelper.Write(App.appData);
                            // The fields are cleared before InfoText is set, because each field
                            // setter overwrites InfoText. This order is what keeps the ResendPin
                            // message on screen.
                            TempPinText = "";
                            NewPinText = "";
                            ConfirmPinText = "";
                            count = 3;
                            InfoText = ConstantMessages.ResendPin;
                            InfoTextColor = "#FFFFFF";
                        }
                        else
                        {
                            InfoText = ConstantMessages.ValidPINMsg;
                            InfoTextColor = "#e06262";
                            RegisterClicked = false;
                            // AccountLock counts in IsAttemptsLockActive only while
                            // AttemptsRemaing is 0; otherwise the countdown follows
                            // TemporaryPinTime.
                            App.appData.AccountLock = DateTime.Now.AddMinutes(15);
                            TimeTracking(ConstantMessages.ValidPINMsg);
                        }
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                }
                else
                {
                    // Inside the lock window, the countdown is restarted with the lock message or
                    // the valid-PIN message, depending on whether the attempts are used up.
                    InfoTextColor = "#e06262";
                    RegisterClicked = false;
                    if (App.appData.AttemptsRemaing == 0)
                    {
                        TimeTracking(ConstantMessages.AccountLockMsg);
                        InfoText = ConstantMessages.AccountLockMsg;
                    }
                    else
                    {
                        TimeTracking(ConstantMessages.ValidPINMsg);
                        InfoText = ConstantMessages.ValidPINMsg;
                    }
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                InfoText = ConstantMessages.ExceptionMsg;
                InfoTextColor = "#CE0000";
                LogWriter.WriteLog(LogType.Error, "ResendPINAsync", "Error while resending PIN.", ex);
            }
            return;
        }

        private async Task StartOverAsync()
        {
            // Clears user, registration and validation state and persists it before going back to
            // LoginPage. AttemptsRemaing takes count, which is 3 unless a wrong-PIN reply at zero
            // lowered it.
            App.appData.UserData = null;
            App.appData.PropertyManagerDetails = null;
            App.appData.DeviceOSVersion = string.Empty;
            App.appData.IsRegistered = false;
            App.appData.AttemptsRemaing = count;
            App.appData.IsValidated = false;
            await StorageHelper.Write(App.appData);
            await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
        }
    }
}
