/*
 * Bridges the shared app code to Android Bluetooth LE. It starts and stops scanning through
 * BleScanUtil, registers a receiver for adapter state changes, and turns scan results into a
 * single door tile published through ReaderToDisplay. Scan hits collect in a static bag, and once
 * the two-second window since the last shown tile has passed, the strongest one is shown and may
 * trigger an automatic connect. To unlock, it looks the reader up in App.BLEReaderDetails; for
 * offline readers it first fetches unlock data through OfflineLockManager and then hands it to
 * DroidBleManager, reusing an open GATT connection when there is one. The reader last connected is
 * kept in currentReader and reused by the audit upload and retry methods.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Droid.BroadcastReceivers;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Concrete;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Plugin.Connectivity;
using Xamarin.Forms;
using Android.Util;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.BleHelper.BleDeviceScanner))]
namespace DRATETIX.Portable.Droid.BleHelper
{
    public class BleDeviceScanner : IBleDeviceScanner
    {
        /// <summary>
        /// Reader chosen by the last Connect call; the audit push and retry methods read it, so
        /// they rely on a connect having happened first.
        /// </summary>
        BLEReaderDetails currentReader;
        DoorDetails readerToDisplay;
        /// <summary>
        /// Publishes the door tile. Handlers run under tileLocker, so tile updates from scan
        /// results, unlock progress and the Bluetooth receiver never run handlers at the same time;
        /// nothing is raised when no handler is attached.
        /// </summary>
        public DoorDetails ReaderToDisplay
        {
            get
            {
                return readerToDisplay;
            }
            set
            {
                readerToDisplay = value;
                if (OnReaderChange != null)
                {
                    lock (tileLocker)
                    {

                        // Only tiles shown with Bluetooth on restart the throttle window that
                        // AddReaderToTile checks, and only when a handler is attached.
                        if (value != null && value.IsBluetoothOn)
                        {
                            updateTileTime = DateTime.Now;
                        }
                        OnReaderChange(value);
                    }
                }
            }
        }

        public BleModule BleModule { get; set; }

        public event SetReaderToDisplay OnReaderChange;
        public SetReaderToDisplay ReaderChangedDelegate { get; set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Time the last Bluetooth-on tile was raised; it starts at MinValue, so the first scan hit
        /// is shown at once.
        /// </summary>
        public DateTime updateTileTime = DateTime.MinValue;
        private static object tileLocker = new object();

        private static BluetoothStatusReceiver bluetoothReceiver;
        /// <summary>
        /// Throttle window for AddReaderToTile: with updateTileTime at 10:00:00.000, a hit at
        /// 10:00:01.500 is only stored, while one at 10:00:02.100 picks the strongest stored reader
        /// and shows it.
        /// </summary>
        static int refreshReaderTileInMilliSeconds = 2000;//refresh Reader Time
        private readonly IOfflineLockManager offlineLockManager;
        /// <summary>
        /// Static, so scan hits from every instance share one collection; it is replaced with an
        /// empty bag each time a tile is shown.
        /// </summary>
        private static ConcurrentBag<DoorDetails> DoorDetails = new ConcurrentBag<DoorDetails>();

        public BleDeviceScanner()
        {
            // The newest instance becomes the one BleScanUtil and the Bluetooth receiver talk to.
            BleScanUtil.DeviceScanner = this;
            offlineLockManager = new OfflineLockManager();
        }
        static BleDeviceScanner()
        {
            if (bluetoothReceiver == null)
            {
                bluetoothReceiver = new BluetoothStatusReceiver();
            }
        }
        /// <summary>
        /// Used to Start BLE Scanner...
        /// </summary>
        public void StartScan()
        {
            // Any open GATT connection is dropped before scanning starts again.
            DroidBleManager.Current.DisconnectGatt();
            BleScanUtil.Start();
            if (bluetoothReceiver != null)
            {
                // Registered at runtime so adapter on/off changes restart or stop scanning.
                // StopScan unregisters it, and Android's UnregisterReceiver throws for a receiver
                // that is not registered, so StopScan should follow a StartScan.
                Android.App.Application.Context.RegisterReceiver(bluetoothReceiver, new IntentFilter("android.bluetooth.adapter.action.STATE_CHANGED"));
            }
        }

        /// <summary>
        /// Used to Stop BLE Scanner...
        /// </summary>
        public void StopScan()
        {
            IsEnabled = false;
            BleScanUtil.Stop();
            DroidBleManager.IsConnected = false;
            if (bluetoothReceiver != null)
            {
                Android.App.Application.Context.UnregisterReceiver(bluetoothReceiver);
            }
        }

        /// <summary>
        /// Used to Connect and Unlocked to given reader...
        /// </summary>
        /// <param name="readerId"></param>
        /// <returns></returns>
        public bool Connect(int readerId)
        {
            return ConnectAndUnLock(readerId);
        }

        /// <summary>
        /// Connect to reader and unlock
        /// </summary>
        /// <param name="readerId"></param>
        /// <returns></returns>
        private bool ConnectAndUnLock(int readerId)
        {
            bool isSuccess = false;
            try
            {
                // Readers are matched by ReaderId in App.BLEReaderDetails; with no match the
                // method returns false before any Bluetooth work.
                currentReader = App.BLEReaderDetails.Find(x => x.ReaderId == readerId);

                Helper.Print("Connect", $"This reader is not in white list . reader id:{readerId}");

                if (currentReader == null)
                {
                    return false;
                }
                if (currentReader.IsOfflineReader)
                {
                    // An offline reader needs either a live GATT link or network access to fetch
                    // unlock data; with neither, the user is alerted and nothing is attempted.
                    if (!DroidBleManager.IsConnected && !CrossConnectivity.Current.IsConnected)
                    {
                        Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                        return false;
                    }
                    // Clearing the widget click time means the 15-second guard in AddReaderToTile
                    // does not hold back automatic connects after this call.
                    BleScanUtil.WidgetClickTime = DateTime.MinValue;
                    // The server call and the connect run on a background task, so for offline
                    // readers this method returns false at once and the outcome shows only through
                    // tile updates and alerts.
                    Task.Factory.StartNew(() =>
                    {

                        try
                        {
                            Helper.Print("Connect", $"Trying to get offline lock reader data .{currentReader.ReaderId} -{currentReader.Description}");
                            OfflineLockRequest offlineLockRequest = new OfflineLockRequest
                            {
                                ReaderDetails = currentReader
                            };

                            // Blocks this background thread on the request;
                            // GetOfflineLockReaderData logs and returns null when the request
                            // throws.
                            var response = GetOfflineLockReaderData(offlineLockRequest).Result;
                            
                            if (response == null)
                            {
                                LogWriter.WriteLog(LogType.Error, nameof(ConnectAndUnLock), "Api not provide correct data to open lock.");
                                return;
                            }
                            if (!response.IsSuccess)
                            {
                                // The alert is a UI call, so it runs on the main thread together
                                // with the disconnect.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, response.Message, ConstantMessages.Ok);
                                    DroidBleManager.Current.DisconnectGattConnection();
                                });

                                return;
                            }
                            // All three values are needed to unlock; if any is blank, the attempt
                            // stops after logging and the tile is left as it was.
                            if (String.IsNullOrWhiteSpace(response.Data.SyderoSecurityToken) || String.IsNullOrWhiteSpace(response.Data.TempKey) || String.IsNullOrWhiteSpace(response.Data.UnlockServerCommand))
                            {
                                LogWriter.WriteLog(LogType.Error, nameof(ConnectAndUnLock), "Invalid Data");
                                return;
                            }
                            // Shows the checking tile at 10% progress before any Bluetooth work;
                            // the reuse branch below raises it to 25%.
                            SetDoorUnlockState(currentReader, .1);
                            // With a GATT link and a callback already present, the unlock data is
                            // handed to the callback and services are rediscovered on the existing
                            // connection instead of opening a new one; 6000 is passed to
                            // BleScanUtil.Stop on its own task.
                            if (DroidBleManager.Current.BluetoothGatt != null && DroidBleManager.Current.NoTourCallback != null)
                            {
                                DroidBleManager.Current.NoTourCallback.IsTileClicked = true;
                                DroidBleManager.Current.NoTourCallback.syderoLockDetails = response.Data;
                                DroidBleManager.Current.BluetoothGatt.DiscoverServices();
                                Task.Run(() =>
                                {
                                    BleScanUtil.Stop(6000);
                                });
                                if (BleScanUtil.DeviceScanner != null)
                                {
                                    BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, .25);
                                }
                            }
                            else
                            {
                                // Otherwise a new connection is opened by MAC address, tagged as
                                // coming from the widget, with the reader's EPRSSI value passed
                                // along.
                                DroidBleManager.Current.ConnectToDevice(currentReader.ReaderMacAddress, response.Data, UnlockCommandState.None, null, currentReader.EPRSSI, IntentFrom.Wedgit);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLog(LogType.Error, "Connect", "Error to get offline lock reader data", ex);
                        }
                    });
                }
                else
                {
                    // Online readers connect directly, and the result of ConnectToDevice is what
                    // this method returns.
                    isSuccess = DroidBleManager.Current.ConnectToDevice(currentReader.ReaderMacAddress, null, 0);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Connect", ex.Message);
                LogWriter.WriteLog(LogType.Error, "Connect", string.Empty, ex);
                isSuccess = false;
            }
            return isSuccess;
        }

        public void Reconnect(BLEReaderDetails readerDetail, OfflineLockDetail response, UnlockCommandState commandState)
        {

        }
        /// <summary>
        /// Tour flow: the reader and lock data arrive ready-made in LockData, so no lookup or
        /// server call happens here; the reader is still stored in currentReader for the audit
        /// methods.
        /// </summary>
        public bool Connect(LockData data)
        {
            bool isSuccess = false;
            try
            {
                currentReader = data.ReaderDetails;
                if (currentReader == null)
                {
                    return false;
                }
                DroidBleManager.Current.ConnectToDevice(data);
                Helper.Print("ConnectTour", $"This reader is not in white list . reader id:{currentReader.ReaderId}");

                if (currentReader == null) return false;

            }
            catch (Exception ex)
            {
                Log.Debug("ConnectAndTour", ex.Message);
                LogWriter.WriteLog(LogType.Error, "ConnectAndTour", string.Empty, ex);
                isSuccess = false;
            }
            return isSuccess;
        }
        #region Helper

        public void Disconnect()
        {
            DroidBleManager.Current.DisconnectGattConnection();
        }

        public bool BluetoothStatus()

        {
            return DroidBleManager.Current.IsBlueToothEnabled;
        }

        /// <summary>
        /// Wraps the manager call so failures are logged and become a null result, which
        /// ConnectAndUnLock treats as missing data.
        /// </summary>
        public async Task<ServiceResponse<OfflineLockDetail>> GetOfflineLockReaderData(OfflineLockRequest offlineLockRequest)
        {
            try
            {
                return await offlineLockManager.GetOfflineLockReaderData(offlineLockRequest);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(GetOfflineLockReaderData), string.Empty, ex);
                return null;
            }
        }

        /// <summary>
        /// Like GetOfflineLockReaderData, it logs failures and returns null rather than throwing.
        /// </summary>
        public async Task<ResponseBase> ReportOfflineAccess(OfflineLockRequest offlineRequest)
        {
            try
            {
                return await offlineLockManager.ReportOfflineAccess(offlineRequest);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(ReportOfflineAccess), string.Empty, ex);
                Log.Debug(nameof(ReportOfflineAccess), ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Collects one scan hit and, once the throttle window has passed, shows the strongest
        /// reader collected so far and may auto-connect to it. Hits with a non-positive id or a
        /// blank description are dropped.
        /// </summary>
        public void AddReaderToTile(string description, int id, ActionType type, BluetoothDevice device, int rssi)
        {
            if (id <= 0 || String.IsNullOrWhiteSpace(description))
            {
                return;
            }

            var reader = new DoorDetails { Description = description, Id = id, Status = type, RSSI = rssi };

            DoorDetails.Add(reader);
            if (DateTime.Now > updateTileTime.AddMilliseconds(refreshReaderTileInMilliSeconds))
            {
                // The highest RSSI wins; for example, a reader at -55 is shown over one at -80.
                var readerToBeDisplay = DoorDetails.OrderByDescending(x => x.RSSI).First();
                // App.BLEReaderDetails may be null here, in which case isOfflineReader has no
                // value and the reader is treated as not offline.
                BLEReaderDetails currentScanningReader = App.BLEReaderDetails?.Find(x => x.ReaderId == readerToBeDisplay.Id);
                var isOfflineReader = currentScanningReader?.IsOfflineReader;
                Task.Factory.StartNew(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // An offline reader reporting ActionType.Report is shown as
                            // OfflineUnlockDoor; other statuses pass through unchanged. The bag is
                            // emptied after the tile is set, which starts the next collection
                            // window.
                            ReaderToDisplay = new DoorDetails { Description = readerToBeDisplay.Description, Id = readerToBeDisplay.Id,
                                Status = (isOfflineReader.HasValue && isOfflineReader.Value && readerToBeDisplay.Status == ActionType.Report) ? ActionType.OfflineUnlockDoor : readerToBeDisplay.Status, IsBluetoothOn = DroidBleManager.Current.IsBlueToothEnabled, RSSI = readerToBeDisplay.RSSI, SerialNumber = readerToBeDisplay.SerialNumber };
                            DoorDetails = new ConcurrentBag<DoorDetails>();
                        }
                        catch { }
                    });

                });
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Within 15 seconds of a widget click, no automatic connect is started
                        // here.
                        if (BleScanUtil.WidgetClickTime.AddSeconds(15) > DateTime.Now)
                        {
                            return;
                        }
                        // Only the resident module auto-connects, and only to an offline reader in
                        // Report state, passing the scanned BluetoothDevice instead of a MAC
                        // address.
                        if (readerToBeDisplay.Status == ActionType.Report && isOfflineReader.HasValue && isOfflineReader.Value && BleModule == BleModule.Resident)
                        {
                            DroidBleManager.Current.ConnectToDevice(null, null, UnlockCommandState.None, device, readerToBeDisplay.RSSI, IntentFrom.DoorTile);

                        }
                    }
                    catch { }
                });

            }
        }

        /// <summary>
        /// Shows the named reader in the CheckingCode state with the given progress fraction, and
        /// sets Id to 0 for these progress tiles. The update is posted to the main thread, so it
        /// lands after the caller returns.
        /// </summary>
        public void SetDoorUnlockState(BLEReaderDetails reader, double progressValue)
        {
            if (reader == null) return;
            Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        ReaderToDisplay = new DoorDetails { Description = reader.Description, Id = 0, Status = ActionType.CheckingCode, IsBluetoothOn = DroidBleManager.Current.IsBlueToothEnabled, ProgressValue = progressValue };
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("SetDoorUnlockState", ex.Message);
                    }
                });
            });
        }

        #endregion
        #region Tour Screen

        public async Task<ServiceResponse<TouringData>> GetSyderoLockTourData(TourDataRequest request)
        {
            return await offlineLockManager.GetSyderoLockTourData(request);
        }

        /// <summary>
        /// Acknowledges on a background task that the lock was configured during a tour; it is
        /// skipped without network, and exceptions are only logged.
        /// </summary>
        public void UpdateLockConfigured(BLEReaderDetails readerDetail)
        {
            Task.Run(() =>
            {
                try
                {
                    if (!CrossConnectivity.Current.IsConnected) return;
                    SyderoLockTourAcknowledgmentRequest acknowledgmentRequest = new SyderoLockTourAcknowledgmentRequest()
                    {
                        InstId = readerDetail.CompanyID,
                        LockSerialNumber = readerDetail.SerialNumber
                    };
                    offlineLockManager.SyderoLockTourAcknowledgment(acknowledgmentRequest);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog(LogType.Error, "UpdateLockConfigured", "Error to SyderoLockTourAcknowledgment ",ex);

                }
            });
        }

        /// <summary>
        /// Returns true without contacting the server when the list is null or holds no audit whose
        /// Event equals the code checked below; in that case it first shows a finished
        /// AuditUploaded tile and a "No records found" alert. Otherwise it blocks on the manager's
        /// upload for currentReader and returns that result.
        /// </summary>
        public bool PushAuditLockData(List<Audits> auditsList)
        {
            if (auditsList == null || !auditsList.Any(x => x.Event == "05020000"))
            {
                Device.BeginInvokeOnMainThread(() =>
                 {
                     try
                     {
                         BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails { Description = currentReader.Description, Id = currentReader.ReaderId, IsBluetoothOn = true, Status = ActionType.AuditUploaded, ProgressValue = 1, RetryCounter = 0 };
                         Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, "No records found", ConstantMessages.Ok);
                     }
                     catch { }
                 });
                return true;
            }
            return offlineLockManager.PushAuditLockData(auditsList, currentReader).Result;
        }

        /// <summary>
        /// Shows 70% progress, then retries the stored audit files on a background task; it does
        /// nothing when no reader has been connected.
        /// </summary>
        public void RetryFailedAuditLogs()
        {
            if (currentReader == null) return;
            SetDoorUnlockState(currentReader, .7);
            Task.Run(() =>
            {
                RetryAudits();
            });
        }

        /// <summary>
        /// Reads currentReader without checking it, so it relies on callers such as
        /// RetryFailedAuditLogs having done that check.
        /// </summary>
        public void RetryAudits()
        {
            // Re-sends every stored audit file from the app's personal folder; the tile reflects
            // the overall result. ReaderToDisplay fires UI events, so the update is sent to the
            // main thread.
            var isSuccess = new AuditHelper(Environment.GetFolderPath(Environment.SpecialFolder.Personal)).PushAllAuditFilesToServer();

            if (isSuccess)
            {
                Device.BeginInvokeOnMainThread(() => ReaderToDisplay = new DoorDetails { Description = currentReader.Description, Id = currentReader.ReaderId, Status = ActionType.AuditUploaded, IsBluetoothOn = true });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => ReaderToDisplay = new DoorDetails { Description = currentReader.Description, Id = currentReader.ReaderId, Status = ActionType.AuditUploadFail, IsBluetoothOn = true });
            }
        }
        #endregion
    }
}
