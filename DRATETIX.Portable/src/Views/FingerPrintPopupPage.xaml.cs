/*
 * Shows a confirmation popup that lets the user unlock one door by fingerprint and reacts to the
 * scanner's results. The constructor subscribes FingerPrintInfo_OnFingerPrintStatus to the
 * fingerprint source, and on Android OnAppearing starts the scan. A verified result sends an
 * unlatch request for the door and the current user from a background thread. On success it marks
 * the door unlocked, closes the popup and returns the door to its locked display after four
 * seconds. Failed results update the view model's icon and error text, and the user can cancel or
 * switch to PIN entry instead.
 */
using FFImageLoading.Svg.Forms;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.ViewModels;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FingerPrintPopupPage : PopupPage
    {
        // Variables
        private ResidentUnlockDoors door;
        /// <summary>
        /// Bound as the page's BindingContext; the status handler and ProcessDoor write its icon,
        /// error text and error visibility.
        /// </summary>
        private FingerPrintConfirmationViewModel viewModel;
        /// <summary>
        /// Source of OnFingerPrintStatus callbacks and of VerifyFingerPrint scans; the handler is
        /// detached from it in several places, which stops results reaching this page.
        /// </summary>
        private IFingerPrintInfo fingerPrintInfo;
        /// <summary>
        /// Resolved from the application container in the constructor and used only by ProcessDoor
        /// to send the unlatch request.
        /// </summary>
        readonly IUnlatchDoors unlatchDoors;
        public ImageSource FingerPrintImageSource = SvgImageSource.FromFile("ic_fingerscanner.svg");

        /// <summary>
        /// Initializes a new instance of the <see cref="FingerPrintPopupPage"/> class.
        /// </summary>
        /// <param name="_door">The door.</param>
        /// <param name="_fingerPrintInfo">The finger print information.</param>
        public FingerPrintPopupPage(ResidentUnlockDoors _door, IFingerPrintInfo _fingerPrintInfo)
        {
            // An exception here is logged and not rethrown, so the popup is still created,
            // possibly with later fields left unset.
            try
            {
                door = _door;
                InitializeComponent();
                fingerPrintInfo = _fingerPrintInfo;
                unlatchDoors = Autofac.ResolutionExtensions.Resolve<IUnlatchDoors>(App.ApplicationContainer);
                // Removing before adding keeps the handler attached once, since removing a
                // delegate that is not subscribed does nothing.
                fingerPrintInfo.OnFingerPrintStatus -= FingerPrintInfo_OnFingerPrintStatus;
                fingerPrintInfo.OnFingerPrintStatus += FingerPrintInfo_OnFingerPrintStatus;

                // View Model - Bind
                BindingContext = viewModel = new FingerPrintConfirmationViewModel();

                /// Bind Message
                viewModel.ConfirmMessage = string.Format("Are you sure you want to unlock '{0}'? Use TouchID to authorize unlock.", _door.DoorName);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "FingerPrintpopupPage", ex.Message, ex);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // On Android scanning starts when the popup appears; no shown code starts a scan
                // on other platforms.
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Start Verify Finger Print
                    fingerPrintInfo.VerifyFingerPrint();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnAppearing", ex.Message, ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // On Android leaving the popup detaches the handler, so a closed page gets no
                // further results; on iOS detaching is handled in ProcessDoor's finally block.
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Stop Finger Print
                    fingerPrintInfo.OnFingerPrintStatus -= FingerPrintInfo_OnFingerPrintStatus;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnDisappearing", ex.Message, ex);
            }
        }

        /// <summary>
        /// Fingers the print information_ on finger print status.
        /// </summary>
        /// <param name="isVerified">if set to <c>true</c> [is verified].</param>
        /// <param name="errorMessage">The error message.</param>
        public void FingerPrintInfo_OnFingerPrintStatus(bool isVerified, string errorMessage)
        {
            try
            {
                // A failure that carries a message shows that message and keeps the handler
                // attached, so later attempts are still reported here.
                if (!isVerified && !string.IsNullOrEmpty(errorMessage))
                {
                    viewModel.IsShowErrorMessage = true;
                    viewModel.FingerPrintIcon = "fingerprint_red.png";
                    viewModel.ErrorMessage = errorMessage;
                }
                else if (!isVerified && string.IsNullOrEmpty(errorMessage))
                {
                    // A failure with no message is treated as a mismatch: it shows fixed text and
                    // detaches the handler.
                    viewModel.IsShowErrorMessage = true;
                    viewModel.FingerPrintIcon = "fingerprint_red.png";
                    viewModel.ErrorMessage = "Finger print doesn't match.";
                    // Stop Finger Print 
                    fingerPrintInfo.OnFingerPrintStatus -= FingerPrintInfo_OnFingerPrintStatus;
                    // After this return the page receives no further scan results until a new
                    // instance subscribes.
                    return;
                }
                else // Process Door 
                {
                    // Success clears any earlier error and switches to the success icon before the
                    // door request starts.
                    viewModel.IsShowErrorMessage = false;
                    viewModel.ErrorMessage = "";
                    viewModel.FingerPrintIcon = "fingerprint_green.png";
                    // ProcessDoor blocks on the network call, so it runs on a thread-pool thread;
                    // the task is not awaited, and ProcessDoor catches and logs its own
                    // exceptions.
                    Task task = Task.Run(() =>
                    {
                        ProcessDoor();
                    });
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "FingerPrintInfo_OnFingerPrintStatus", ex.Message, ex);
            }
        }

        /// <summary>
        /// Processes the door.
        /// </summary>
        private void ProcessDoor()
        {
            // Startd with given door in popup window 
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Saving", Acr.UserDialogs.MaskType.Black);
            // Records whether a new scan was started, so the finally block keeps the handler
            // attached on iOS for that scan.
            bool verifyAgain = false;
            try
            {
                // When offline, the loading dialog is hidden and an alert is shown on the main
                // thread, and no request is sent; the finally block still runs.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    Device.BeginInvokeOnMainThread(() => {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                    });
                    return;
                }

                // Clears any error left over from an earlier failed attempt before the request is
                // made.
                viewModel.ErrorMessage = "";
                viewModel.IsShowErrorMessage = false;

                // Declare Unlatch Door with Pin 
                var unlatchDoor = new UnlatchDoorRequest()
                {
                    FirstName = App.appData.UserData.FirstName,
                    LastName = App.appData.UserData.LastName,
                    CardId = App.appData.UserData.CardId,
                    ExternalNumber = App.appData.UserData.ExternalNumber,
                    ReaderDesignator = door.ReaderDesignator,
                    ReaderId = door.ReaderId
                };

                // Fetch Unlatch Open Door 
                var result = Task.Run(async () =>
                {
                    // Task.Run(...).Result blocks this background thread until UnlatchDoor
                    // completes; a failure surfaces as an exception that the catch below logs.
                    return await unlatchDoors.UnlatchDoor(unlatchDoor);
                }).Result;

                // Check Result
                if (result == null)
                {
                    // A null response counts as a failure: the user is alerted, the icon is set to
                    // red and a new scan starts without closing the popup.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Something went wrong. Contact Administrator");
                    viewModel.FingerPrintIcon = "fingerprint_red.png";
                    // Initiate Finger Print Request 
                    verifyAgain = true;
                    fingerPrintInfo.VerifyFingerPrint();
                    return;
                }

                // Only a successful result closes the popup; any other response leaves it open for
                // another attempt.
                if (result.IsSuccess)
                {
                    // These properties are set on the caller's door object, so the unlocked
                    // display outlives this popup.
                    door.DoorLockBackgroundColor = "#449c3b";
                    door.DoorLockUnlockMessage = "Unlocked";
                    door.DoorImage = "DRATETIX.Portable.Images.ic_unlock.svg";
                    // Stop Pop 
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    Task task = Task.Run(async () =>
                    {
                        // Pops the top popup from the background thread without waiting for it to
                        // finish.
                        await PopupNavigation.PopAsync();
                    });
                    // About 4000 ms after a successful unlock, the door returns to its locked
                    // display and IsDoorUnlocked becomes false, whether or not the popup is still
                    // open.
                    Task.Delay(4000).ContinueWith(_ =>
                    {
                        door.DoorImage = "DRATETIX.Portable.Images.ic_lock.svg";
                        door.DoorLockUnlockMessage = "Locked";
                        door.IsDoorUnlocked = false;
                        door.DoorLockBackgroundColor = "#00aaef";
                    });
                }
                else
                {
                    // A response that is not successful resets the icon to the scanner image,
                    // alerts the user and starts a new scan.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    // Show Fingerprint icon again 
                    viewModel.FingerPrintIcon = "ic_fingerscanner.png";
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error while opening the door.");
                    // Start Finger Print
                    verifyAgain = true;
                    fingerPrintInfo.VerifyFingerPrint();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ProcessDoor", "Error occurred in FingerPrint", ex);
            }
            finally
            {
                // On iOS the handler is detached after every attempt unless verification was
                // started again. On Android detaching happens in OnDisappearing or on a final mismatch.
                if (Device.RuntimePlatform == Device.iOS && !verifyAgain)
                {
                    // Remove Plugin event on iOS based on ViewDidLoad / ViewDidAppear 
                    fingerPrintInfo.OnFingerPrintStatus -= FingerPrintInfo_OnFingerPrintStatus;
                }
            }
            // Hides the loading dialog again here because the exception path reaches this line
            // without having hidden it.
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Handles the Clicked event of the Cancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Close Pop Up page
            await PopupNavigation.PopAsync();
        }

        /// <summary>
        /// Users the password clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void UserPassword_Clicked(object sender, EventArgs e)
        {
            // Pop and push are awaited in order, so the PIN page replaces this popup instead of
            // stacking on top of it.
            try
            {
                // Hide Pop Up page
                await PopupNavigation.PopAsync();
                // The same door object is passed on, so the PIN page works on the door this popup
                // was opened for.
                await PopupNavigation.PushAsync(new PinConfirmationPage(door));
            }
            catch (Exception ex)
            {
                // Failures while switching pages are logged and the user is not notified.
                LogWriter.WriteLog(LogType.Error, "UserPassword_Clicked", ex.Message, ex);
            }
        }
    }
}
