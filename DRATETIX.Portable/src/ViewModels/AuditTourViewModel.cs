/*
 * Drives a page that lists nearby locks reported by a Bluetooth scanner and lets the user start a
 * touring or auditing session on one of them. When the page appears, it registers
 * BleScanner_OnReaderChange on the shared scanner and starts scanning. Each reader event then
 * updates or adds a NoTourDoor and re-sorts the list by signal strength. The tour and audit
 * commands check the network, ask for confirmation, fetch session data from IOfflineLockManager on
 * a background task, and push an AuditTourProgress page with the scanner and that data. The
 * touringIsInProgress flag stops a second session from starting and also feeds into StopScan's
 * decision.
 */
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    public class AuditTourViewModel : BaseViewModel
    {
        #region variables & properties
        /// <summary>
        /// Holds the same instance as App.DeviceScanner, assigned on every page appearance, and is
        /// passed on to AuditTourProgress when a session starts.
        /// </summary>
        private IBleDeviceScanner bleScanner;
        private List<NoTourDoor> noTourDoors;
        /// <summary>
        /// Set true once a session request begins. It is cleared on the failure paths shown and
        /// whenever the page appears again, which re-enables both commands after returning from the
        /// progress page.
        /// </summary>
        private bool touringIsInProgress;
        private bool bluetoothOff;
        private bool isListVisible;
        private string message;

        public ICommand HeaderTapped { get; }
        public ICommand TourCommand { get; }
        public ICommand AuditCommand { get; }

        public List<NoTourDoor> NoTourDoors { get => noTourDoors; set { SetProperty(ref noTourDoors, value); } }

        public bool BluetoothOff { get => bluetoothOff; set { SetProperty(ref bluetoothOff, value); } }

        public bool IsListVisible { get => isListVisible; set { SetProperty(ref isListVisible, value); } }

        public string Message { get => message; set { SetProperty(ref message, value); } }
        /// <summary>
        /// A plain property that raises no change notification, so its platform value must be fixed
        /// in the constructor before binding.
        /// </summary>
        public double BtnHeight { get; set; }

        /// <summary>
        /// Static, so it is shared by every instance of this view model; it guards the list update
        /// inside BleScanner_OnReaderChange.
        /// </summary>
        private static object uiLocker = new object();
        #endregion

        public AuditTourViewModel(BaseContentPage page) : base(page)
        {
            Title = "Configure Lock";
            noTourDoors = new List<NoTourDoor>();
            BtnHeight = 40;
            // On iOS the button height is 45 instead of 40.
            if (Device.RuntimePlatform == Device.iOS)
            {
                BtnHeight = 45;
            }

            // All three commands take the NoTourDoor bound to the tapped row as their parameter.
            HeaderTapped = new Xamarin.Forms.Command<NoTourDoor>(model =>
            {
                CellHeaderTapped(model);
            });

            TourCommand = new Xamarin.Forms.Command<NoTourDoor>(async model =>
            {
                await OnTouring(model);
            });

            AuditCommand = new Xamarin.Forms.Command<NoTourDoor>(async model =>
            {
                await OnAuditing(model);
            });

            // The list starts visible; BleScanner_OnReaderChange hides it and shows a message once
            // the scanner reports Bluetooth as off.
            BluetoothOff = false;
            IsListVisible = !BluetoothOff;
        }

        #region Methods

        /// <summary>
        /// Works like an accordion: the tapped door's header toggles while every other door is
        /// collapsed, and the arrow image follows the new state. Doors are matched by SerialNumber,
        /// so the model passed in need not be the same instance as the one in the list.
        /// </summary>
        public void CellHeaderTapped(NoTourDoor model)
        {
            List<NoTourDoor> doors = NoTourDoors;

            // An empty list returns before any lookup is attempted.
            if (doors.Count == 0)
                return;

            NoTourDoor doorToCheck = doors.FirstOrDefault(a => a.SerialNumber.Equals(model.SerialNumber));

            foreach (NoTourDoor door in doors)
            {
                if (door != doorToCheck)
                    door.IsHeaderArrowVisible = false;
            }

            doorToCheck.IsHeaderArrowVisible = !doorToCheck.IsHeaderArrowVisible;
            NoTourDoors = doors;
            doorToCheck.ArrowDirectionImageSource = doorToCheck.IsHeaderArrowVisible ? "DRATETIX.Portable.Images.ic_arrow_up.svg" : "DRATETIX.Portable.Images.ic_arrow_down.svg";
        }

        /// <summary>
        /// Checks run in this order: a door with a description and no session running, a reader in
        /// App.BLEReaderDetails whose description matches ignoring case, network access, then user
        /// confirmation. Each failed check returns quietly, except the network check, which shows
        /// an alert.
        /// </summary>
        public async Task OnTouring(NoTourDoor noTourDoor)
        {
            try
            {
                if (noTourDoor == null || string.IsNullOrWhiteSpace(noTourDoor.Description) || touringIsInProgress)
                    return;

                BLEReaderDetails readerData = App.BLEReaderDetails?.Find(x => !string.IsNullOrWhiteSpace(x.Description) && x.Description.Equals(noTourDoor.Description, StringComparison.OrdinalIgnoreCase));
                if (readerData == null)
                    return;

                if (!CrossConnectivity.Current.IsConnected)
                {
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                    return;
                }

                if (!await Application.Current?.MainPage?.DisplayAlert("Configure", $"Are you sure you want to configure for  {noTourDoor.Description} ?", "Confirm", "Cancel"))
                    return;

                // The flag is set before the background work starts, so a second tap during the
                // request is rejected by the first guard.
                touringIsInProgress = true;
                // The request runs on a pool thread; every UI action inside it is sent back with
                // BeginInvokeOnMainThread.
                await Task.Run(async () =>
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.ShowLoading("Loading", MaskType.Black);
                        });
                        TourDataRequest request = GetTourDataRequest(noTourDoor, readerData);
                        LockData tourData = await GetSyderoLockTourData(request);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                        });
                        // When the server returns no data, the loading dialog has already been
                        // hidden. The user sees only the alert raised inside
                        // GetSyderoLockTourData, and only when the response was unsuccessful.
                        if (tourData != null)
                        {
                            // Attaches the matched reader so the progress page receives both the
                            // server data and the reader it belongs to.
                            tourData.ReaderDetails = readerData;

                            // touringIsInProgress is already true at this point, so StopScan only
                            // halts and disconnects the scanner on iOS.
                            StopScan();
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new AuditTourProgress(BleModule.Touring, noTourDoor, bleScanner, tourData));
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the error, then clears the flag and hides the loader on the main
                        // thread so the user can try again.
                        LogWriter.WriteLog(LogType.Error, "OnEdit", "Error in on touring offline lockes", ex, false);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            touringIsInProgress = false;
                            UserDialogs.Instance.HideLoading();
                            Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.ErrorWhileFetchingTouringData, ConstantMessages.Ok);
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches failures outside the background task, such as in the reader lookup or
                // the alerts.
                LogWriter.WriteLog(LogType.Error, "OnEdit", "Error in on touring offline lockes", ex, false);
            }
        }

        /// <summary>
        /// Builds the request used by both touring and auditing. It takes the reader's MAC address,
        /// company, reader number and model, plus the door's serial number.
        /// </summary>
        private static TourDataRequest GetTourDataRequest(NoTourDoor noTourDoor, BLEReaderDetails readerData)
        {
            return new TourDataRequest
            {
                Identifier = readerData.ReaderMacAddress,
                InstId = readerData.CompanyID,
                ReaderNumber = readerData.ReaderNumber,
                SerialNumber = noTourDoor.SerialNumber,
                AppVersion = new Guid("{00000000-0000-0000-0000-000000000000}"),
                ModelType = readerData.Model
            };
        }

        /// <summary>
        /// Follows the same flow as OnTouring, with two differences. The reader lookup happens
        /// inside the background task. The response is checked here instead of in a helper: a null,
        /// unsuccessful or incomplete response clears touringIsInProgress and stops before
        /// navigation.
        /// </summary>
        public async Task OnAuditing(NoTourDoor noTourDoor)
        {
            try
            {
                if (noTourDoor != null)
                {
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                        return;
                    }

                    if (noTourDoor == null || string.IsNullOrWhiteSpace(noTourDoor.Description) || touringIsInProgress)
                        return;

                    if (!await Application.Current?.MainPage?.DisplayAlert("Configure", $"Are you sure you want to audit for  {noTourDoor.Description} ?", "Confirm", "Cancel"))
                        return;

                    await Task.Run(async () =>
                    {
                        try
                        {
                            // Unlike OnTouring, the flag is set inside the task, after the user
                            // has confirmed.
                            touringIsInProgress = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.ShowLoading("Loading", MaskType.Black);
                            });
                            BLEReaderDetails readerData = App.BLEReaderDetails?.Find(x => !string.IsNullOrWhiteSpace(x.Description) && x.Description.Equals(noTourDoor.Description, StringComparison.OrdinalIgnoreCase));
                            if (readerData != null)
                            {
                                OfflineLockRequest request = new OfflineLockRequest();
                                request.ReaderDetails = readerData;
                                TourDataRequest tourDataRequest = GetTourDataRequest(noTourDoor, readerData);
                                ServiceResponse<AuditingData> response = await App.ApplicationContainer.Resolve<IOfflineLockManager>().GetAuditingData(tourDataRequest);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    UserDialogs.Instance.HideLoading();
                                });

                                // A null response is only logged; the user sees no alert and the
                                // loader is already hidden.
                                if (response == null)
                                {
                                    touringIsInProgress = false;
                                    LogWriter.WriteLog(LogType.Error, "ConnectAndUnLock", "Api not provide correct data to open lock.");
                                    return;
                                }
                                else if (!response.IsSuccess)
                                {
                                    // Shows the server's message and disconnects the scanner, both
                                    // on the main thread.
                                    touringIsInProgress = false;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, response.Message, ConstantMessages.Ok);
                                        bleScanner.Disconnect();
                                    });
                                    return;
                                }
                                else if (response.Data == null || string.IsNullOrWhiteSpace(response.Data.SyderoSecurityToken) || string.IsNullOrWhiteSpace(response.Data.TempKey) || string.IsNullOrWhiteSpace(response.Data.SyderoSecurityToken))
                                {
                                    // Navigation needs both a security token and a temporary key
                                    // in the data.
                                    touringIsInProgress = false;
                                    LogWriter.WriteLog(LogType.Error, "ConnectAndUnLock", "Invalid Data");
                                    return;
                                }

                                // Attaches the reader so the progress page has it alongside the
                                // auditing data.
                                response.Data.ReaderDetails = readerData;

                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new AuditTourProgress(BleModule.Auditing, noTourDoor, bleScanner, response.Data));
                                });
                            }
                            else
                            {
                                // No reader matches the door's description, so the flag is cleared
                                // and the loader hidden without telling the user.
                                touringIsInProgress = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    UserDialogs.Instance.HideLoading();
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLog(LogType.Error, "OnEdit", "Error in on touring offline lockes", ex, false);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                touringIsInProgress = false;
                                UserDialogs.Instance.HideLoading();
                                Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.ErrorWhileFetchingTouringData, ConstantMessages.Ok);
                            });
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(OnAuditing), "Error in On Auditing of offline lockes", ex, false);
            }
        }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'BleDeviceScanner.OnReaderChange' is unsupported on: 'android'
        /// <summary>
        /// Called by the scanner for each reader event, possibly off the main thread. A
        /// Bluetooth-off event hides the list and shows a prompt; the next event with Bluetooth on
        /// shows the list again and clears the message. Readers are matched to App.BLEReaderDetails
        /// by ReaderId and skipped if they have no serial number. Known doors get a fresh signal
        /// reading, new ones are appended, and the list is re-sorted strongest first.
        /// </summary>
        private void BleScanner_OnReaderChange(DoorDetails doorDetails)
        {
            try
            {
                if (doorDetails != null)
                {
                    if (!doorDetails.IsBluetoothOn)
                    {
                        BluetoothOff = true;
                        IsListVisible = !BluetoothOff;
                        Message = ConstantMessages.TurnOnBluetooth;
                        return;
                    }
                    else if (!IsListVisible)
                    {
                        IsListVisible = true;
                        Message = string.Empty;
                    }

                    BLEReaderDetails reader = App.BLEReaderDetails?.Find(x => x.ReaderId == doorDetails.Id);

                    if (reader == null || string.IsNullOrWhiteSpace(reader.SerialNumber))
                        return;

                    // Restores a list if the property was set to null, so the main-thread block
                    // below can add to it.
                    if (NoTourDoors == null)
                        NoTourDoors = new System.Collections.Generic.List<NoTourDoor>();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The lookup, update and sort all run on the main thread inside uiLocker.
                        lock (uiLocker)
                        {
                            NoTourDoor tourDoor = NoTourDoors?.FirstOrDefault(x => x.Id == doorDetails.Id);
                            SetStrengthIndicator(reader.EPRSSI, out string colorCode, out int colspan);
                            if (tourDoor != null)
                            {
                                tourDoor.Rssi = reader.EPRSSI;
                                tourDoor.StrengthIndicator = colorCode;
                                tourDoor.ColSp = colspan;
                            }
                            else
                            {
                                NoTourDoors.Add(new NoTourDoor { Id = doorDetails.Id, Description = reader.Description, Rssi = reader.EPRSSI, SerialNumber = reader.SerialNumber, IsHeaderArrowVisible = false, ArrowDirectionImageSource = "DRATETIX.Portable.Images.ic_arrow_down.svg", StrengthIndicator = colorCode, ColSp = colspan });
                            }

                            // Assigns a new list instance, so the binding receives a different
                            // reference after sorting. For example, Rssi values -80, -50, -65
                            // become -50, -65, -80.
                            NoTourDoors = new List<NoTourDoor>(NoTourDoors?.OrderByDescending(x => x.Rssi).ToList());
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{nameof(BleScanner_OnReaderChange)} {ex.Message}");
            }
        }

        /// <summary>
        /// Maps an RSSI reading to a colour and a column span for the signal bar. Values from -60
        /// to -1 give span 3, -75 to -61 give span 2, and anything below -75 gives span 1. Zero or
        /// positive values get span 1 with their own colour. For example, -70 fails rssi &gt;= -60,
        /// matches the next branch, and yields span 2.
        /// </summary>
        public void SetStrengthIndicator(int rssi, out string colorCode, out int colspan)
        {
            if (rssi >= 0)
            {
                colorCode = "#acacac";
                colspan = 1;
            }
            else if (rssi >= -60)
            {
                colorCode = "#28b335";
                colspan = 3;
            }
            else if (rssi < -60 && rssi >= -75)
            {
                colorCode = "#ed9b77";
                colspan = 2;
            }
            else
            {
                colorCode = "#d21919";
                colspan = 1;
            }
        }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'BleDeviceScanner.OnReaderChange' is unsupported on: 'android'

        /// <summary>
        /// Empties the list so the page starts fresh when it next appears, and stops scanning
        /// before the base handler runs.
        /// </summary>
        protected override void CurrentPageOnDisappearing(object sender, EventArgs eventArgs)
        {
            try
            {
                NoTourDoors?.Clear();
                StopScan();
                base.CurrentPageOnDisappearing(sender, eventArgs);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{nameof(AuditTourViewModel)}-{nameof(CurrentPageOnDisappearing)}: {ex.Message}");
            }
        }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'BleDeviceScanner.OnReaderChange' is unsupported on: 'android'
        /// <summary>
        /// Runs each time the page appears. It resets the session flag, reuses App.DeviceScanner or
        /// gets one from DependencyService and stores it back, then re-wires the reader callback.
        /// </summary>
        protected override void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            try
            {
                touringIsInProgress = false;

                IBleDeviceScanner scanner = App.DeviceScanner ?? DependencyService.Get<IBleDeviceScanner>();
                App.DeviceScanner = scanner;
                bleScanner = scanner;
                if (bleScanner != null)
                {
                    // The previously stored delegate is removed first, so repeated appearances
                    // keep only one subscription of the handler.
                    if (bleScanner.ReaderChangedDelegate != null)
                        bleScanner.OnReaderChange -= bleScanner.ReaderChangedDelegate;

                    // The new delegate is kept on the scanner itself so the next appearance can
                    // unsubscribe exactly this instance.
                    bleScanner.ReaderChangedDelegate = new SetReaderToDisplay(BleScanner_OnReaderChange);
                    bleScanner.OnReaderChange += bleScanner.ReaderChangedDelegate;
                }

                // The shared scanner is enabled in touring mode before the scan begins.
                App.DeviceScanner.BleModule = BleModule.Touring;
                App.DeviceScanner.IsEnabled = true;
                // Scanning starts on a pool thread after a 500 ms pause, so the appearing handler
                // returns at once.
                Task.Run(() =>
                {
                    Thread.Sleep(500);
                    App.DeviceScanner.StartScan();
                });
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(CurrentPageOnAppearing), "Error while loading HomePage", ex, false);
            }
        }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'BleDeviceScanner.OnReaderChange' is unsupported on: 'android'

        /// <summary>
        /// Does nothing when there is no scanner or it is already disabled. Because &amp;&amp;
        /// binds tighter than ||, it disables and stops the shared scanner on iOS always. On other
        /// platforms it does so only when no session is running and the device manufacturer matches
        /// the given name. iOS also disconnects.
        /// </summary>
        private void StopScan()
        {
            if (bleScanner == null || !bleScanner.IsEnabled)
                return;

            DeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>()?.GetDeviceInfo();

            if (this.touringIsInProgress == false && deviceInfo.Manufacturer.Equals("samsung", StringComparison.OrdinalIgnoreCase) || Device.RuntimePlatform == Device.iOS)
            {
                App.DeviceScanner.IsEnabled = false;
                App.DeviceScanner.StopScan();
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                bleScanner.Disconnect();
            }
        }

        /// <summary>
        /// Returns null when no manager resolves or there is no network. A null response also
        /// clears the flag and returns null.
        /// </summary>
        private async Task<TouringData> GetSyderoLockTourData(TourDataRequest request)
        {
            IOfflineLockManager offlineLockManager = App.ApplicationContainer.Resolve<IOfflineLockManager>();

            if (offlineLockManager == null)
                return null;

            if (!await Utilities.IsConnected())
                return null;

            ServiceResponse<TouringData> response = await offlineLockManager.GetSyderoLockTourData(request);

            if (response == null)
            {
                touringIsInProgress = false;
                return null;
            }
            else
            {
                // An unsuccessful response shows the server's message and clears the flag on the
                // main thread. It still returns response.Data, which OnTouring navigates with if
                // it is not null.
                if (!response.IsSuccess)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        touringIsInProgress = false;
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, response.Message, ConstantMessages.Ok);
                    });
                }

                return response.Data;
            }
        }
        #endregion
    }
}
