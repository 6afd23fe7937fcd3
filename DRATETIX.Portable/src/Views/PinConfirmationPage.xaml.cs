/*
 * Shows a popup that asks the resident for their personal PIN before unlocking the chosen door.
 * The PIN is typed into up to six one-character boxes, and the number of boxes shown follows the
 * length of the stored PIN's string form. Each box's TextChanged handler moves focus forward, or
 * on deletion blanks itself and the previous box and steps back. When the box that matches the
 * stored PIN's length gets a character, ProcessDoor compares the entry with the stored PIN; on a
 * match it sends an unlatch request and shows the door as unlocked for four seconds. A forgot-PIN
 * action requests a reset and opens the change-PIN page.
 */
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Entities.Request;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.ViewModels;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinConfirmationPage : PopupPage
    {
        PinConfirmationViewModel viewModel;

        private readonly IUnlatchDoors unlatchDoors;
        private IResendPin resendPin;

        public ICommand ForgetPinClicked { get; protected set; }

        ResidentUnlockDoors door;

        public PinConfirmationPage(ResidentUnlockDoors _door)
        {
            try
            {
                // The caller's door object is kept and later changed in place by ProcessDoor, so
                // the caller sees the unlocked and locked states.
                door = _door;
                // The readonly field can only be set here. If anything in this block throws, the
                // catch logs it and the rest of the page setup is skipped.
                unlatchDoors = App.ApplicationContainer.Resolve<IUnlatchDoors>();
                InitializeComponent();
                // Focus is requested here and again in the Appearing handler below.
                FirstDigit.Focus();

                ForgetPinClicked = new Command(async () =>
                {
                    await ForgetPin();
                });

                BindingContext = viewModel = new PinConfirmationViewModel(this);
                // Extra boxes follow the stored PIN's length: "12345" has 5 characters, so the
                // fifth box is shown and the sixth stays hidden.
                if (App.appData != null && App.appData.UserData != null && App.appData.UserData.UserPIN.ToString().Length > 4)
                {
                    viewModel.IsFifthTextVisible = true;
                }
                if (App.appData != null && App.appData.UserData != null && App.appData.UserData.UserPIN.ToString().Length > 5)
                {
                    viewModel.IsSixthTextVisible = true;
                }
                Appearing += (sender, e) =>
                {
                    FirstDigit.Focus();
                };

                viewModel.ConfirmMessage = string.Format("Are you sure you want to unlock '{0}'? Enter your personal PIN to authorize unlock.", _door.DoorName);
                modifySizefTextBoxes();

            } catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "PinConfirmationPage", "Error while loading pin confirm page.", ex);
            }
           
        }
        #region Privates

        /// <summary>
        /// Only on iOS with a 6-character PIN are all six boxes set to 40 by 40, presumably so they
        /// fit in one row.
        /// </summary>
        void modifySizefTextBoxes()
        {
            if(Device.RuntimePlatform=="iOS" && App.appData.UserData.UserPIN.ToString().Length==6)
            {
                FirstDigit.HeightRequest = 40;
                FirstDigit.WidthRequest = 40;
                SecondDigit.HeightRequest = 40;
                SecondDigit.WidthRequest = 40;
                ThirdDigit.HeightRequest = 40;
                ThirdDigit.WidthRequest = 40;
                FourthDigit.HeightRequest = 40;
                FourthDigit.WidthRequest = 40;
                FifthDigit.HeightRequest = 40;
                FifthDigit.WidthRequest = 40;
                SixthDigit.HeightRequest = 40;
                SixthDigit.WidthRequest = 40;
            }
            
        }

        /// <summary>
        /// Shared by the ForgetPinClicked command and the tap handler. It requests a PIN reset and
        /// moves to the change-PIN page on success.
        /// </summary>
        async Task ForgetPin()
        {
            try
            {
                // With no connection it returns without a request and without showing the loading
                // mask.
                if (!await Utilities.IsConnected())
                    return;

                resendPin = App.ApplicationContainer.Resolve<IResendPin>();
                UserDialogs.Instance.ShowLoading(String.Empty, MaskType.Black);
                var resendPinResult = await resendPin.SendForgetPinRequest();
                UserDialogs.Instance.HideLoading();

                // An invalid token closes every popup, and the checks below still run on the same
                // result.
                if (!Utilities.GenericUtilities<string>.IsValidToken(resendPinResult))
                    await PopupNavigation.PopAllAsync();

                if (resendPinResult == null)
                    return;

                // On success this popup is closed first, then ChangePinPage is pushed on the main
                // page's navigation stack. On failure the server message is shown.
                if (resendPinResult != null && resendPinResult.IsSuccess)
                {
                    await PopupNavigation.PopAsync();
                    await Application.Current.MainPage.Navigation.PushAsync(new ChangePinPage(true));
                }
                else
                    await UserDialogs.Instance.AlertAsync(resendPinResult.Message);
            }
            catch (Exception ex)
            {
                // Hides the loading mask in case the exception came between ShowLoading and
                // HideLoading.
                UserDialogs.Instance.HideLoading();
                LogWriter.WriteLog(LogType.Error, "ForgetPin", "Error while processing forget pin.", ex);
            }
        }

        /// <summary>
        /// Closes every open popup, not only this one.
        /// </summary>
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.PopAllAsync();
            }
            catch (Exception dex)
            {
                LogWriter.WriteLog(LogType.Error, "Cancel_Clicked", dex.Message, dex);
            }
        }

        /// <summary>
        /// A blank box holds a single space, not an empty string. A backspace on it then gives ""
        /// and can be detected. Writing the space back raises TextChanged again, and that call
        /// stops at the space check.
        /// </summary>
        void FirstDigit_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (FirstDigit.Text == " ")
                return;

            if (FirstDigit.Text == string.Empty)
            {
                FirstDigit.Text = " ";
                return;
            }

            SecondDigit.Focus();
        }

        void SecondDigit_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SecondDigit.Text == " ")
                return;

            if (SecondDigit.Text == string.Empty)
            {
                // Deleting here blanks this box and the previous one and moves focus back one box.
                // Both assignments stop at the space check in their own handlers.
                SecondDigit.Text=FirstDigit.Text = " ";
                FirstDigit.Focus();
                return;
            }
            ThirdDigit.Focus();
        }

        void ThirdDigit_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ThirdDigit.Text == " ")
                return;

            if (ThirdDigit.Text == string.Empty)
            {
                ThirdDigit.Text=SecondDigit.Text = " ";
                SecondDigit.Focus();
                return;
            }
            FourthDigit.Focus();
        }

        void FourthDigit_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (FourthDigit.Text == " ")
                return;

            if (FourthDigit.Text == string.Empty)
            {
                FourthDigit.Text=ThirdDigit.Text = " ";
                ThirdDigit.Focus();
                return;
            }

            // A 4-character PIN is complete at the fourth box. If the app or user data is null,
            // the comparison is false and focus moves on to the fifth box.
            if (App.appData?.UserData?.UserPIN.ToString().Length == 4)
            {
                ProcessDoor();
                return;
            }
            FifthDigit.Focus();
        }

        void FifthDigit_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (FifthDigit.Text == " ")
                return;

            if (FifthDigit.Text == string.Empty)
            {
                FifthDigit.Text=FourthDigit.Text = " ";
                FourthDigit.Focus();
                return;
            }

            // A 5-character PIN is complete at the fifth box. Otherwise focus moves to the sixth.
            if (App.appData?.UserData?.UserPIN.ToString().Length == 5)
            {
                ProcessDoor();
                return;
            }
            SixthDigit.Focus();
        }

        void SixthDigit_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SixthDigit.Text == " ")
                return;

            if (SixthDigit.Text == string.Empty)
            {
                SixthDigit.Text=FifthDigit.Text = " ";
                FifthDigit.Focus();
                return;
            }

            // The sixth box is the last one, so any character here starts the check.
            ProcessDoor();
        }

        /// <summary>
        /// Joins the raw text of all six boxes, placeholder spaces included, and compares its
        /// length with the stored PIN's string length. A missing or blank stored PIN gives false.
        /// </summary>
        bool isValidPinLength()
        {
            var enteredPin = string.Format("{0}{1}{2}{3}{4}{5}", FirstDigit.Text, SecondDigit.Text, ThirdDigit.Text, FourthDigit.Text, FifthDigit.Text, SixthDigit.Text);
            var pin = App.appData?.UserData?.UserPIN.ToString();

            if (string.IsNullOrWhiteSpace(pin) || pin.Length != enteredPin.Length)
                return false;
            else
                return true;
        }


        /// <summary>
        /// Tap handler for the forgot-PIN element, same path as ForgetPinClicked.
        /// </summary>
        async void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            await ForgetPin();
        }

        private async void ProcessDoor()
        {
            // When offline, an alert is shown on the main thread and the entered digits stay in
            // the boxes.
            if (!CrossConnectivity.Current.IsConnected)
            {
                Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok));
                return;
            }
            try
            {
                // Trimming drops the placeholder spaces of blank or hidden boxes. For example,
                // "1","2","3","4"," "," " gives "1234", which matches a stored PIN of 1234.
                var enteredPin = string.Format("{0}{1}{2}{3}{4}{5}", FirstDigit.Text.Trim(), SecondDigit.Text.Trim(), ThirdDigit.Text.Trim(), FourthDigit.Text.Trim(), FifthDigit.Text.Trim(), SixthDigit.Text.Trim());

                if (App.appData != null && App.appData.UserData != null && enteredPin.Trim() == App.appData.UserData.UserPIN.ToString().Trim())
                {
                    viewModel.ErrorMessage = "";
                    viewModel.IsShowErrorMessage = false;
                    // The request carries the user's name, card and external number plus the
                    // reader identifiers of the selected door.
                    UnlatchDoorRequest unlatchDoorRequest = new UnlatchDoorRequest()
                    {
                        FirstName = App.appData.UserData != null ? App.appData.UserData.FirstName : string.Empty,
                        LastName = App.appData.UserData != null ? App.appData.UserData.LastName : string.Empty,
                        CardId = App.appData.UserData != null ? App.appData.UserData.CardId : 0,
                        ExternalNumber = App.appData.UserData != null ? App.appData.UserData.ExternalNumber : string.Empty,
                        ReaderDesignator = door.ReaderDesignator,
                        ReaderId = door.ReaderId
                    };
                    Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.ShowLoading(String.Empty, MaskType.Black));
                    // Awaited off the UI path, so the loading mask and the result handling are
                    // both sent to the main thread.
                    var result = await unlatchDoors.UnlatchDoor(unlatchDoorRequest);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        UserDialogs.Instance.HideLoading();
                        if (result == null)
                            await UserDialogs.Instance.AlertAsync("Something went wrong. Please try again or contact your property manager.");
                        else if (result.IsSuccess)
                        {
                            // Sets the door's unlocked colour, message, flag and icon, then closes
                            // this popup.
                            door.DoorLockBackgroundColor = "#449c3b";
                            door.DoorLockUnlockMessage = "Unlocked";
                            door.IsDoorUnlocked = true;
                            door.DoorImage = "DRATETIX.Portable.Images.ic_unlock.svg";
                            await PopupNavigation.PopAsync();
                            // After 4000 ms the door is shown as locked again. The continuation
                            // runs on the synchronization context captured inside this main-thread
                            // callback. This only resets the display and sends no request.
                            await Task.Delay(4000).ContinueWith((_) =>
                            {
                                door.DoorImage = "DRATETIX.Portable.Images.ic_lock.svg";
                                door.DoorLockUnlockMessage = "Locked";
                                door.IsDoorUnlocked = false;
                                door.DoorLockBackgroundColor = "#00aaef";
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        else
                        {
                            // Waits 50 ms, shows the error, and closes the popup only after the
                            // alert is dismissed.
                            await Task.Delay(50);
                            await UserDialogs.Instance.AlertAsync("Error while opening the door.");
                            await PopupNavigation.PopAsync();
                        }
                    });
                }
                else
                {
                    // On a mismatch the error text is shown in the popup, which stays open with
                    // the entered digits left in place.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            viewModel.IsShowErrorMessage = true;
                            viewModel.ErrorMessage = "Please enter a valid PIN.";
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Hides the loading mask in case it was shown before the exception.
                Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.HideLoading());
                LogWriter.WriteLog(LogType.Error, "ProcessDoor", "Error while opening the door through pin", ex);
            }
        }
        #endregion
    }
}
