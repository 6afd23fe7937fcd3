/*
 * Drives a PIN screen that works in two modes chosen at construction: changing a known PIN, or
 * replacing a temporary PIN after a forgotten one. Each edit of the three PIN fields re-checks
 * whether Save can be enabled and clears any error on display. An error is shown by setting its
 * message together with height -1, and the next edit resets it. Save checks the inputs in a fixed
 * order and reports the first failure only. In change mode, checks that pass end in a call to
 * IChangePIN. In forgot mode, they end in a request through IResendPin.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    using Acr.UserDialogs;
    using Autofac;
    using DRATETIX.Portable.Common;
    using DRATETIX.Portable.Helpers;
    using DRATETIX.Portable.Services.Contracts;
    using DRATETIX.Portable.Views;
    using Plugin.Connectivity;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    public class ChangePINViewModel : BaseViewModel
    {
        private readonly IChangePIN ChangePINManager;
        private readonly IResendPin resendPin;
        /// <summary>
        /// Set only in the constructor; picks the title, the label text and which branch
        /// ChangePINClicked runs.
        /// </summary>
        private bool IsFromForgetPin;

        private bool buttonEnabled = false;
        private string oldPin;
        private string newPinText;
        private string confirmPinText;
        private string oldPINLabelText;
        private string oldPINError;
        private string confirmPINError;

        /// <summary>
        /// A value of -1 marks an error as shown and 0 as cleared; EnableChangePinButton looks for
        /// -1 to know what to clear.
        /// </summary>
        private int oldPINErrorHeight;
        private int confirmPINErrorHeight;

        public ChangePINViewModel(BaseContentPage page, bool _IsFromForgetPin = false) : base(page)
        {
            IsFromForgetPin = _IsFromForgetPin;
            ChangePINManager = App.ApplicationContainer.Resolve<IChangePIN>();
            resendPin = App.ApplicationContainer.Resolve<IResendPin>();
            NavigateToAccount = new Command(async () => await NavigateAccount());
            ChangePIN = new Command(async () => await ChangePINClicked());
            OldPINErrorHeight = 0;
            ConfirmPINErrorHeight = 0;

            if (IsFromForgetPin)
            {
                this.Title = "Forgot PIN";
                OldPINLabelText = "Temporary Pin";
            }
            else
            {
                this.Title = "Change PIN";
                OldPINLabelText = "Old PIN";
            }

            // These properties raise no change notification, so their values are set only here: 35
            // by default and 40 on iOS.
            SaveButtonHeight = 35;
            CancelButtonHeight = 35;

            if (Device.RuntimePlatform == ("iOS"))
            {
                SaveButtonHeight = 40;
                CancelButtonHeight = 40;
            }
        }

        #region Properties

        public double SaveButtonHeight { get; set; }

        public double CancelButtonHeight { get; set; }

        public bool ButtonEnabled
        {
            get
            {
                return buttonEnabled;
            }
            set
            {
                SetProperty(ref buttonEnabled, value);
            }
        }

        /// <summary>
        /// Each of the three PIN setters stores the value, then calls EnableChangePinButton, so the
        /// check reruns on every edit.
        /// </summary>
        public string OldPin
        {
            get { return oldPin; }
            set
            {
                SetProperty(ref oldPin, value);
                EnableChangePinButton();
            }
        }

        public string NewPinText
        {
            get { return newPinText; }
            set
            {
                SetProperty(ref newPinText, value);
                EnableChangePinButton();
            }
        }

        public string ConfirmPinText
        {
            get { return confirmPinText; }
            set
            {
                SetProperty(ref confirmPinText, value);
                EnableChangePinButton();
            }
        }

        public string OldPINLabelText
        {
            get { return oldPINLabelText; }
            set { SetProperty(ref oldPINLabelText, value); }
        }

        public string OldPINError
        {
            get { return oldPINError; }
            set { SetProperty(ref oldPINError, value); }
        }

        public int OldPINErrorHeight
        {
            get { return oldPINErrorHeight; }
            set { SetProperty(ref oldPINErrorHeight, value); }
        }

        public string ConfirmPINError
        {
            get { return confirmPINError; }
            set { SetProperty(ref confirmPINError, value); }
        }

        public int ConfirmPINErrorHeight
        {
            get { return confirmPINErrorHeight; }
            set { SetProperty(ref confirmPINErrorHeight, value); }
        }
        #endregion
        #region ICommands
        public ICommand NavigateToAccount { get; protected set; }

        public ICommand ChangePIN { get; protected set; }
        #endregion

        private async Task NavigateAccount()
        {
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Enables Save only when all three fields are non-empty and at least 4 characters long.
        /// For example, old "1234", new "567" and confirm "5678" leave it disabled because the new
        /// PIN has 3 characters. Any error marked with -1 is cleared on the same call.
        /// </summary>
        private void EnableChangePinButton()
        {
            if (!string.IsNullOrEmpty(oldPin) && !string.IsNullOrEmpty(newPinText) && !string.IsNullOrEmpty(confirmPinText))
            {
                if (oldPin.Length >= 4 && newPinText.Length >= 4 && confirmPinText.Length >= 4)
                {
                    ButtonEnabled = true;
                }
                else
                {
                    ButtonEnabled = false;
                }
            }
            else
            {
                ButtonEnabled = false;
            }

            if (OldPINErrorHeight == -1)
            {
                OldPINError = "";
                OldPINErrorHeight = 0;
            }
            if (ConfirmPINErrorHeight == -1)
            {
                ConfirmPINError = "";
                ConfirmPINErrorHeight = 0;
            }
        }

        /// <summary>
        /// The loading overlay is shown first. The checks below stop at the first failure, so an
        /// old-PIN mismatch is reported even if the new and confirm fields also differ.
        /// </summary>
        private async Task ChangePINClicked()
        {
            UserDialogs.Instance.ShowLoading("Saving", MaskType.Black);

            try
            {
                if (IsFromForgetPin)
                {
                    // The '.' check runs only on ConfirmPinText, because by then it equals
                    // NewPinText.
                    if (NewPinText != ConfirmPinText)
                    {
                        ConfirmPINError = ConstantMessages.PinMisMatch;
                        ConfirmPINErrorHeight = -1;
                    }
                    else if (ConfirmPinText.Contains("."))
                    {
                        ConfirmPINError = ConstantMessages.IncorrectFormat;
                        ConfirmPINErrorHeight = -1;
                    }
                    else
                    {
                        await ForgotPin();
                    }
                }
                else
                {
                    // The stored PIN is compared as text with what the user typed, using ordinal
                    // string comparison.
                    if (string.IsNullOrEmpty(App.appData.UserData.UserPIN.ToString()) || App.appData.UserData.UserPIN.ToString() != OldPin)
                    {
                        OldPINError = ConstantMessages.OldPINMisMatch;
                        OldPINErrorHeight = -1;
                    }
                    else if (NewPinText != ConfirmPinText)
                    {
                        ConfirmPINError = ConstantMessages.PinMisMatch;
                        ConfirmPINErrorHeight = -1;
                    }
                    else if (ConfirmPinText.Contains("."))
                    {
                        ConfirmPINError = ConstantMessages.IncorrectFormat;
                        ConfirmPINErrorHeight = -1;
                    }
                    else if (CrossConnectivity.Current.IsConnected)
                    {
                        // Passes the view model itself to the manager. A false status leaves the
                        // user on the page with no message from this method.
                        var status = await ChangePINManager.PINChanged(this);
                        UserDialogs.Instance.HideLoading();
                        if (status)
                        {
                            // The page is popped before the alert, so the alert appears over the
                            // previous screen.
                            await NavigateAccount();
                            await UserDialogs.Instance.AlertAsync("PIN successfully changed", null, null);
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                    }
                }

                // The loading overlay is hidden again here, in the catch and after the try, so it
                // is dismissed whichever branch ran, including those that only set an error.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                ConfirmPINError = ConstantMessages.ExceptionMsg;
                // The exception is logged and a generic message is put in ConfirmPINError; its
                // height is not changed here.
                LogWriter.WriteLog(LogType.Error, "ChangePINClicked", "Error while changing pin", ex);
            }

            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Validates the temp pin.
        /// </summary>
        private async Task ForgotPin()
        {
            try
            {
                // With no connection it returns without setting any error here.
                if (!await Utilities.IsConnected())
                {
                    return;
                }

                // In forgot mode the old-PIN field holds the temporary PIN.
                DRATETIX.Entities.Request.ValidateTempPinRequest request = new DRATETIX.Entities.Request.ValidateTempPinRequest { TempPin = OldPin, NewPin = NewPinText };
                var result = await resendPin.ForgetRequest(request);
                // A null result ends the method with no message.
                if (result == null)
                {
                    return;
                }

                if (result.IsSuccess)
                {
                    // On success the new PIN is written into the app data, TemporaryPinTime is set
                    // to the local time and the whole app data is saved under Constants.AppData
                    // before the alert and pop.
                    App.appData.UserData.UserPIN = NewPinText;
                    App.appData.TemporaryPinTime = DateTime.Now;
                    await StorageHelper.Write(App.appData, Constants.AppData);

                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(null, "PIN successfully changed", ConstantMessages.Ok);
                    await System.Threading.Tasks.Task.Delay(50);
                    await Application.Current.MainPage.Navigation.PopAsync();

                }
                else
                {
                    // The service's own message is shown, marked with -1 so the next edit clears
                    // it.
                    ConfirmPINError = result.Message;
                    ConfirmPINErrorHeight = -1;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller still hides the loading overlay afterwards.
                LogWriter.WriteLog(LogType.Error, "ForgotPin", "Error while sending new pin", ex);
            }
        }
    }
}
