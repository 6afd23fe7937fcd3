/*
 * Drives a progress screen for one BLE operation on a lock. The screen's state changes only
 * through reader-change callbacks from a device scanner. When the page appears, it registers
 * BleScanner_OnReaderChange with the scanner, hands the module to the app-wide scanner and
 * connects with the lock data on the first appearance. Each callback updates the progress value,
 * text, colors and button caption, then picks one of four visual layouts through
 * SetControlsForTourAudit. The isDone and isError flags, set by those callbacks, decide whether
 * the Cancel/Back button just navigates back or first asks for confirmation and disconnects. The
 * handler delegate is stored on the scanner so that the cancel and page-disappearing paths can
 * unsubscribe that same instance.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Views;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    public class AuditTourInProgressViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from App.DeviceScanner, or from DependencyService when that is null. It serves to
        /// subscribe, connect and retry audit pushes.
        /// </summary>
        IBleDeviceScanner bleScanner;
        public ICommand CancelCommand { get; }
        /// <summary>
        /// Passed to the scanner's Connect on the first appearance only.
        /// </summary>
        LockData lockData;
        /// <summary>
        /// Set only by a CharacteristicsWritten or DoorOpened event. Together with isError, it
        /// turns cancel into a plain back navigation with no prompt or disconnect.
        /// </summary>
        bool isDone;
        /// <summary>
        /// Set only by DoorError. A Bluetooth-off event or AuditPushToAPIFailed shows the error
        /// layout without setting this flag, so cancel still prompts in those states.
        /// </summary>
        bool isError;
        /// <summary>
        /// Ensures Connect is called once per view model; later appearances only refresh the button
        /// text.
        /// </summary>
        bool isConnected;
        /// <summary>
        /// Used for the title and copied to App.DeviceScanner.BleModule on each appearance.
        /// </summary>
        BleModule bleModule;

        /// <summary>
        /// Only asks the scanner to retry failed audit logs; any resulting change on screen arrives
        /// through later reader events.
        /// </summary>
        public ICommand RetryAuditPush { get; }

        /// <summary>
        /// Sets the initial visuals only; no connection starts until the page appears. The title is
        /// the module's string form followed by " In Progress". A null ntourDoorData leaves
        /// DoorDescription null.
        /// </summary>
        public AuditTourInProgressViewModel(BaseContentPage page, BleModule bleModule, NoTourDoor ntourDoorData, LockData data) : base(page)
        {
            this.bleModule = bleModule;
            ButtonText = "Cancel";

            lockData = data;
            isError = false;

            LockImage = "DRATETIX.Portable.Images.ic_lock.svg";
            DoneorFailedImageSource = "DRATETIX.Portable.Images.ic_done.svg";
            MessageColor = Color.Black;
            TxtProgress = "0%";
            Message = string.Empty;
            Title = $"{bleModule.ToString()} In Progress";
            DoorDescription = ntourDoorData?.Description;
            LockVisible = false;
            PGBarVisible = true;
            bleScanner = App.DeviceScanner ?? DependencyService.Get<IBleDeviceScanner>();
            // The async lambda makes the command fire-and-forget; the model parameter is ignored.
            CancelCommand = new Command(async (model) => await OnCancelTourAudit());
            RetryAuditPush = new Command((model) => bleScanner.RetryFailedAuditLogs());
            isDone = false;
            // Starts in the "Progress..." layout with the green ring.
            SetControlsForTourAudit(1);
        }
        async Task OnCancelTourAudit()
        {
            // When the operation has finished or failed, leaving needs no confirmation and the
            // scanner is not disconnected here.
            if (isDone || isError)
            {
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            else
            {
                // An audit-push failure shows the audit button; the prompt wording differs, but
                // confirming does the same unsubscribe, disconnect and pop in both branches.
                // Declining the alert leaves the connection and subscription untouched.
                if (this.IsAuditButtonVisible)
                {
                    if (await Application.Current.MainPage.DisplayAlert("Auditing", $"Audits will be pushed to backend service whenever the app is brought to foreground next time for reader. {this.DoorDescription} ?", "Confirm", "Cancel"))
                    {
                        // Removes the stored handler so that callbacks arriving after the page is
                        // popped no longer update this view model.
                        if (bleScanner.ReaderChangedDelegate != null)
                        {
                            bleScanner.OnReaderChange -= bleScanner.ReaderChangedDelegate;
                        }
                        // Disconnects through App.DeviceScanner, not bleScanner; when the app-wide
                        // scanner is null, the call is skipped.
                        App.DeviceScanner?.Disconnect();
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                }
                else
                {
                    if (await Application.Current.MainPage.DisplayAlert("Configure", $"Are you sure you want to cancel configuring for {DoorDescription} ?", "Confirm", "Cancel"))
                    {
                        if (bleScanner.ReaderChangedDelegate != null)
                        {
                            bleScanner.OnReaderChange -= bleScanner.ReaderChangedDelegate;
                        }
                        App.DeviceScanner?.Disconnect();
                        // Only the configure branch waits 50 ms between disconnecting and popping.
                        await Task.Delay(50);
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                }
            }
        }
        string doorDescription;
        public string DoorDescription
        {
            get
            {
                return doorDescription;
            }
            set
            {
                this.SetProperty(ref doorDescription, value);
            }
        }
        string message;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                this.SetProperty(ref message, value);
            }
        }
        string buttonText;
        public string ButtonText
        {
            get
            {
                return buttonText;
            }
            set
            {
                this.SetProperty(ref buttonText, value);
            }
        }
        Color messageColor;
        public Color MessageColor
        {
            get
            {
                return messageColor;
            }
            set
            {
                this.SetProperty(ref messageColor, value);
            }
        }
        bool lockVisible;
        public bool LockVisible
        {
            get
            {
                return lockVisible;
            }
            set
            {
                this.SetProperty(ref lockVisible, value);
            }
        }
        /// <summary>
        /// Set true by AuditPushToAPIFailed and false on success. OnCancelTourAudit reads it to
        /// choose the confirmation text.
        /// </summary>
        bool isAuditButtonVisible;
        public bool IsAuditButtonVisible
        {
            get
            {
                return isAuditButtonVisible;
            }
            set
            {
                this.SetProperty(ref isAuditButtonVisible, value);
            }
        }
        bool pgBarVisible;
        public bool PGBarVisible
        {
            get
            {
                return pgBarVisible;
            }
            set
            {
                this.SetProperty(ref pgBarVisible, value);
            }
        }
        string lockImage;
        public string LockImage
        {
            get
            {
                return lockImage;
            }
            set
            {
                this.SetProperty(ref lockImage, value);
            }
        }
        #region Tour Audit Properties

        string doneorFailedImageSource;
        public string DoneorFailedImageSource
        {
            get { return doneorFailedImageSource; }
            set
            {
                this.SetProperty(ref doneorFailedImageSource, value);
            }
        }

        /// <summary>
        /// Layouts 2 and 3 set this true and IsInProgress false; layouts 1 and 4 do the reverse.
        /// </summary>
        bool isProgCompOrFailed;
        public bool IsProgCompOrFailed
        {
            get { return isProgCompOrFailed; }
            set
            {
                this.SetProperty(ref isProgCompOrFailed, value);
            }
        }

        bool isInProgress;
        public bool IsInProgress
        {
            get { return isInProgress; }
            set
            {
                this.SetProperty(ref isInProgress, value);
            }
        }

        string txtProgress;
        public string TxtProgress
        {
            get { return txtProgress; }
            set
            {
                this.SetProperty(ref txtProgress, value);
            }
        }

        double txtSize;
        public double TxtSize
        {
            get { return txtSize; }
            set
            {
                this.SetProperty(ref txtSize, value);
            }
        }

        Color txtColor;
        public Color TxtColor
        {
            get { return txtColor; }
            set
            {
                this.SetProperty(ref txtColor, value);
            }
        }

        Color ringColor;
        public Color RingColor
        {
            get { return ringColor; }
            set
            {
                this.SetProperty(ref ringColor, value);
            }
        }

        /// <summary>
        /// The "Successful" default is overwritten to "Progress..." by the constructor's layout 1
        /// call.
        /// </summary>
        string txtTitle = "Successful";
        public string TxtTitle
        {
            get { return txtTitle; }
            set
            {
                this.SetProperty(ref txtTitle, value);
            }
        }

        FontAttributes txtStyle;
        public FontAttributes TxtStyle
        {
            get { return txtStyle; }
            set
            {
                this.SetProperty(ref txtStyle, value);
            }
        }

        #endregion


        /// <summary>
        /// A fraction reported by the scanner, where 1 means full. It is forced to 1 on success,
        /// DoorError and layout 3.
        /// </summary>
        double progressValue;
        public double ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                this.SetProperty(ref progressValue, value);
            }
        }

        /// <summary>
        /// layout: 1. writing; 2. success; 3. failure; 4. connecting
        /// </summary>
        /// <param name="layout"></param>
        public void SetControlsForTourAudit(int layout)
        {
            // An unknown layout number changes nothing. Layout 4 does not set TxtColor, so the
            // color from the previous layout stays. Only layouts 2 and 3 change ButtonText, and
            // only layout 3 sets ProgressValue.
            switch (layout)
            {
                case 1: // writing.. 
                    {
                        DoneorFailedImageSource = string.Empty;
                        IsProgCompOrFailed = false;
                        IsInProgress = true;
                        TxtSize = 16;
                        TxtColor = Color.FromHex("#878787");
                        TxtTitle = "Progress...";
                        RingColor = Color.FromHex("#28b335");
                        TxtStyle = FontAttributes.None;
                    }
                    break;
                case 2:// done
                    {
                        DoneorFailedImageSource = "DRATETIX.Portable.Images.ic_done.svg";
                        IsProgCompOrFailed = true;
                        IsInProgress = false;
                        TxtSize = 24;
                        TxtColor = Color.FromHex("#28b335");
                        RingColor = Color.FromHex("#28b335");
                        TxtTitle = "Successful";
                        ButtonText = "Back";
                        TxtStyle = FontAttributes.Bold;
                    }
                    break;
                case 3:// error/failed
                    {
                        DoneorFailedImageSource = "DRATETIX.Portable.Images.ic_failed.svg";
                        IsProgCompOrFailed = true;
                        IsInProgress = false;
                        TxtSize = 24;
                        TxtColor = Color.FromHex("#ce0000");
                        RingColor = Color.FromHex("#ce0000");
                        ProgressValue = 1;
                        TxtTitle = "Error";
                        ButtonText = "Back";
                        TxtStyle = FontAttributes.Bold;
                    }
                    break;
                case 4: // "Connecting.."; 
                    {
                        DoneorFailedImageSource = string.Empty;
                        IsProgCompOrFailed = false;
                        IsInProgress = true;
                        TxtSize = 16;
                        TxtTitle = "Connecting..";
                        RingColor = Color.FromHex("#28b335");
                        TxtStyle = FontAttributes.None;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Invoked by the scanner for each reader change. Because it is async void, every exception
        /// is caught and logged here instead of reaching the caller.
        /// </summary>
        private async void BleScanner_OnReaderChange(DoorDetails doorDetails)
        {
            try
            {
                if (bleScanner != null)
                {
                    // With Bluetooth off, the error layout is shown with the Bluetooth icon and
                    // the status is ignored. isError stays false, so cancel keeps prompting.
                    if (!doorDetails.IsBluetoothOn)
                    {
                        Message = ConstantMessages.TurnOnBluetooth;
                        LockImage = "DRATETIX.Portable.Images.ic_bluetooth.svg";
                        LockVisible = true;
                        PGBarVisible = true;
                        SetControlsForTourAudit(3);
                        Message = ConstantMessages.TurnOnBluetooth;
                        MessageColor = Color.Red;
                        return;
                    }
                    else
                    {
                        // Clears the message and hides the lock icon before the status is
                        // examined. None, Presence, FastScan and unknown statuses stop here with
                        // no layout change.
                        Message = string.Empty;

                        LockVisible = false;
                        PGBarVisible = true;
                        switch (doorDetails.Status)
                        {
                            case ActionType.DoorProcessing:
                                {
                                    LockVisible = false;
                                    PGBarVisible = true;
                                    ProgressValue = doorDetails.ProgressValue;
                                    MessageColor = Color.FromHex("#28b335");
                                    // The fraction is scaled to a percentage with default double
                                    // formatting, e.g. 0.5 becomes "50%".
                                    TxtProgress = $"{(doorDetails.ProgressValue * 100).ToString()}%";
                                    Message = string.Empty;
                                    ButtonText = "Cancel";
                                    SetControlsForTourAudit(1);
                                }
                                break;
                            case ActionType.CharacteristicsWritten:
                            case ActionType.DoorOpened:
                                Message = string.Empty;
                                MessageColor = Color.FromHex("#28b335");
                                ProgressValue = 1;
                                // Marks completion so that the Back button pops without a prompt.
                                isDone = true;
                                SetControlsForTourAudit(2);
                                ButtonText = "Back";
                                // Hides the audit button in case an earlier push failure had shown
                                // it.
                                IsAuditButtonVisible = false;
                                break;
                            case ActionType.DoorError:
                                isError = true;
                                // Uses the scanner's message when it has visible text; a null,
                                // empty or whitespace-only message gets the generic retry text
                                // instead.
                                Message = string.IsNullOrWhiteSpace(doorDetails.Message) ? $"Error while touring operation. Please try again.." : doorDetails.Message;
                                MessageColor = Color.Red;
                                SetControlsForTourAudit(3);
                                ProgressValue = 1;
                                ButtonText = "Back";
                                break;
                            case ActionType.Retry:
                                {
                                    LockVisible = false;
                                    PGBarVisible = true;
                                    ProgressValue = doorDetails.ProgressValue;
                                    MessageColor = Color.FromHex("#28b335");
                                    TxtProgress = "0%";
                                    // Shows the scanner's retry count, e.g. "(2)", and switches to
                                    // the "Connecting.." layout with the percentage reset to "0%".
                                    Message = $"Failed to connect. Trying again... ({doorDetails.RetryCounter})";
                                    ButtonText = "Cancel";
                                    SetControlsForTourAudit(4);
                                }
                                break;
                            case ActionType.AuditPushToAPIFailed:
                                {
                                    LockVisible = false;
                                    PGBarVisible = true;
                                    ProgressValue = doorDetails.ProgressValue;
                                    MessageColor = Color.Red;
                                    TxtProgress = "0%";
                                    Message = $"Unable to push Audits to API.";
                                    ButtonText = "Cancel";
                                    // The button text stays "Cancel" and isError stays false, so
                                    // leaving goes through the "Auditing" confirmation while the
                                    // retry option is shown.
                                    IsAuditButtonVisible = true;

                                    SetControlsForTourAudit(3);
                                }
                                break;
                            case ActionType.None:
                            case ActionType.Presence:
                            case ActionType.FastScan:
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(BleScanner_OnReaderChange), "Error on reader change", ex);
            }
        }
        /// <summary>
        /// Runs the base handling first, then detaches the stored handler. Any exception is written
        /// to the console, not to LogWriter.
        /// </summary>
        protected override void CurrentPageOnDisappearing(object sender, EventArgs eventArgs)
        {
            try
            {
                base.CurrentPageOnDisappearing(sender, eventArgs);
                if (bleScanner.ReaderChangedDelegate != null)
                {
                    bleScanner.OnReaderChange -= bleScanner?.ReaderChangedDelegate;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"{nameof(AuditTourInProgressViewModel)}-{nameof(CurrentPageOnDisappearing)}: {ex.Message}");
            }
        }

        /// <summary>
        /// Each appearance builds a new delegate and stores it on the scanner, replacing the
        /// previous one, before subscribing. Later removals therefore always target the latest
        /// instance.
        /// </summary>
        protected override void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            try
            {
                if (bleScanner != null)
                {
                    bleScanner.ReaderChangedDelegate = new SetReaderToDisplay(BleScanner_OnReaderChange);
                    bleScanner.OnReaderChange += bleScanner.ReaderChangedDelegate;
                    if (App.DeviceScanner != null)
                    {
                        // The module is set on the app-wide scanner, which may be a different
                        // object from bleScanner when bleScanner came from DependencyService.
                        App.DeviceScanner.BleModule = bleModule;
                    }
                }
                // isConnected is set before Connect is called, so a failing Connect is not retried
                // on the next appearance.
                if (bleScanner != null && !isConnected)
                {
                    isConnected = true;
                    bleScanner.Connect(lockData);
                }
                else
                {
                    // When the screen is shown again after connecting, this restores the button
                    // caption from the finished or failed state.
                    ButtonText = isDone || isError ? "Back" : "Cancel";
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(CurrentPageOnAppearing), "Error while loading HomePage", ex);
            }
        }
    }
}
