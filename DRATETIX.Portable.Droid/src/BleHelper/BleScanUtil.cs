/*
 * Runs a repeating Bluetooth LE scan cycle on Android and turns each batch of discovered
 * advertisements into reader tile updates and, after a recent widget click, an unlock connection.
 * ScanTimer restarts the platform scan and nudges DoorProcessTimer. DoorProcessTimer reads
 * DiscoverDeviceList, keeps only readers listed in App.BLEReaderDetails, picks the strongest
 * signal and passes it to DoorFunction, which routes it to the online or the offline lock path.
 * After their first tick both timers re-arm themselves as one-shots, so each tick decides whether
 * the cycle goes on. Start arms the timers; Stop, a missing or disabled DeviceScanner, or
 * Bluetooth being off halts both.
 */
using Android.Bluetooth;
using Android.OS;
using DRATETIX.Entities.Request;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DRATETIX.Portable.Droid.BleHelper
{
    /// <summary>
    /// All state is static, so the process has one scan cycle. DeviceScanner must be set and
    /// enabled before Start, or the cycle stops on its first check.
    /// </summary>
    public class BleScanUtil
    {
        /// <summary>
        /// Fires ScanTimerTick. It starts as a periodic timer, but each tick turns it into a
        /// one-shot that fires again after ScanTime.
        /// </summary>
        public static Timer ScanTimer { get; set; }
        /// <summary>
        /// Fires DoorTimerTick, which disables this timer on entry and re-arms it as a one-shot in
        /// its finally block.
        /// </summary>
        public static Timer DoorProcessTimer { get; set; }
        public static List<String> ServiceUUIDs { get; set; }
        public static DateTime LastReadTime { get; set; }
        /// <summary>
        /// DateTime.MinValue means no pending widget click. A value less than 15 seconds old lets
        /// the next in-range reader trigger a connection, and the processing methods reset it to
        /// MinValue to consume the click.
        /// </summary>
        public static DateTime WidgetClickTime { get; set; } = DateTime.MinValue;
        public static BleDeviceScanner DeviceScanner { get; set; }
        public static String UserVirtualCard { get; set; }
        public static Boolean IsLogEnabled { get; set; } = true;

        static DateTime updateTileTime = DateTime.MinValue;

        /// <summary>
        /// This default is always overwritten by the static constructor: 7000 ms on Android N and
        /// later, otherwise 1000 ms.
        /// </summary>
        public static int ScanTime { get; set; } = 1000;
        /// <summary>
        /// Appears only in the diagnostic print. The threshold shift in ResetRssiAsPerSettings uses
        /// App.appData.DeviceCalibration instead.
        /// </summary>
        public static short DeviceCalibration { get; set; } = -6;
        /// <summary>
        /// Milliseconds between door-processing passes, used both as the initial period and as the
        /// one-shot delay in DoorTimerTick.
        /// </summary>
        public static int DoorProcessInterval { get; set; } = 300;
        /// <summary>
        /// Milliseconds the scan tick blocks between stopping and restarting the platform scan.
        /// </summary>
        public static int SleepTime { get; set; } = 100;
        public static BuildVersionCodes BuildNumber { get; private set; } = 0;

        static BleScanUtil()
        {
            BuildNumber = Android.OS.Build.VERSION.SdkInt;
            // Android N and later get a 7000 ms scan window; older versions get 1000 ms.
            ScanTime = BuildNumber >= BuildVersionCodes.N ? 7000 : 1000;

            bluetoothManager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.BluetoothService);
        }

        static DateTime LastFastScanTime = DateTime.MinValue;
        static BluetoothManager bluetoothManager = null;
        /// <summary>
        /// Serializes Start, Stop and ChangeTimer against each other. The timer callbacks do not
        /// take this lock.
        /// </summary>
        static object scanlocker = new object();

        /// <summary>
        /// Arms both timers. The scan tick fires after 100 ms, and the door tick follows at 150 ms
        /// so that it runs after a scan has started.
        /// </summary>
        public static void Start()
        {
            lock (scanlocker)
            {
                // Clears the connected flag so that DoorTimerTick will process devices again.
                DroidBleManager.IsConnected = false;
                if (DeviceScanner == null || (DeviceScanner.IsEnabled == false))
                {
                    // Stop takes scanlocker again while it is already held. Monitor locks are
                    // re-entrant, so this does not deadlock.
                    Stop();
                    return;
                }

                if (ScanTimer == null)
                {
                    ScanTimer = new Timer(ScanTimerTick, null, 100, ScanTime);
                }
                else
                {
                    ScanTimer.Change(100, ScanTime);
                }

                if (DoorProcessTimer == null)
                {
                    DoorProcessTimer = new Timer(DoorTimerTick, null, 150, DoorProcessInterval);
                }
                else
                {
                    DoorProcessTimer.Change(150, DoorProcessInterval);
                }
            }
        }

        /// <summary>
        /// Halts scanning and disables both timers, passing -1, which equals Timeout.Infinite, for
        /// due time and period. Start re-arms them.
        /// </summary>
        public static void Stop()
        {
            LastFastScanTime = DateTime.MinValue;
            lock (scanlocker)
            {
                DroidBleManager.Current.StopScanningForDevices();
                if (ScanTimer != null)
                {
                    ScanTimer.Change(-1, -1);
                }
                if (DoorProcessTimer != null)
                {
                    DoorProcessTimer.Change(-1, -1);
                }
            }
        }

        /// <summary>
        /// Stops the current scan but schedules a restart: the scan timer fires after the given
        /// delay and the door timer 100 ms later. For example, time 2000 gives the scan at 2000 ms
        /// and door processing at 2100 ms.
        /// </summary>
        public static void Stop(int time)
        {
            LastFastScanTime = DateTime.MinValue;
            lock (scanlocker)
            {
                DroidBleManager.Current.StopScanningForDevices();
                if (ScanTimer != null)
                {
                    ScanTimer.Change(time, ScanTime);
                }
                if (DoorProcessTimer != null)
                {
                    DoorProcessTimer.Change((time + 100), DoorProcessInterval);
                }
            }
        }

        /// <summary>
        /// Same rescheduling as Stop(int), but the running scan is left alone and LastFastScanTime
        /// is kept.
        /// </summary>
        public static void ChangeTimer(int time)
        {
            lock (scanlocker)
            {
                if (ScanTimer != null)
                {
                    ScanTimer.Change(time, ScanTime);
                }
                if (DoorProcessTimer != null)
                {
                    DoorProcessTimer.Change((time + 100), DoorProcessInterval);
                }
            }
        }

        /// <summary>
        /// Runs one scan cycle step: checks Bluetooth and the scanner, then stops the current scan,
        /// pauses, restarts scanning and pulls door processing forward.
        /// </summary>
        static void ScanTimerTick(Object state)
        {
            try
            {
                // With Bluetooth off, the tile is reset to NoAction with IsBluetoothOn false, and
                // both timers stop until Start is called again.
                if (DroidBleManager.Current.IsBlueToothEnabled == false)
                {
                    if (DeviceScanner != null)
                    {
                        DeviceScanner.ReaderToDisplay = new DoorDetails()
                        {
                            IsBluetoothOn = DroidBleManager.Current.IsBlueToothEnabled,
                            Status = ActionType.NoAction
                        };
                    }

                    Stop();
                    return;
                }

                // If the scanner's tile is more than 6 seconds old and no connection is in
                // progress, the tile falls back to NoAction so a stale reader is not shown.
                if (DeviceScanner != null && DeviceScanner.updateTileTime.AddSeconds(6) < DateTime.Now && DroidBleManager.IsConnected == false)
                {
                    DeviceScanner.ReaderToDisplay = new DoorDetails()
                    {
                        IsBluetoothOn = DroidBleManager.Current.IsBlueToothEnabled,
                        Status = ActionType.NoAction
                    };
                }

                if (DeviceScanner == null || (DeviceScanner.IsEnabled == false))
                {
                    Stop();
                    return;
                }
                // Each new scan window clears the connected flag, which lets DoorTimerTick process
                // results again.
                DroidBleManager.IsConnected = false;
                DroidBleManager.Current.StopScanningForDevices();
                Thread.Sleep(SleepTime);
                // Processes devices found in the window that just ended, 10 ms from now.
                DoorProcessTimer.Change(10, DoorProcessInterval);

                // The next scan tick fires once, ScanTime from now. Because the period is
                // Timeout.Infinite, each tick schedules the following one.
                ScanTimer.Change(ScanTime, Timeout.Infinite);
                Helper.Print(nameof(ScanTimerTick), "Thread sleep time is : " + SleepTime);
                DroidBleManager.Current.BeginScanningForDevices();
                Helper.Print(nameof(ScanTimerTick), "##############    STARTING SCAN FOR   ############# " + ScanTime);
                return;
            }
            catch (Exception ex)
            {
                Helper.Print(nameof(ScanTimerTick), string.Empty, LogType.Error, ex);
                return;
            }
        }

        /// <summary>
        /// Picks the strongest whitelisted reader from the discovered devices and passes it to
        /// DoorFunction. The timer is disabled while this runs, so passes never overlap.
        /// </summary>
        static void DoorTimerTick(Object state)
        {
            try
            {
                DoorProcessTimer.Change(-1, -1);
                if (DeviceScanner == null || (DeviceScanner.IsEnabled == false))
                {
                    Stop();
                    return;
                }

                // Returns here, and in the connected case, without stopping. The finally block
                // re-arms the timer only when no connection is active, so a connected session
                // pauses door processing until the scan tick restarts it.
                if (DroidBleManager.Current.IsBlueToothEnabled == false)
                {
                    return;
                }

                if (DroidBleManager.IsConnected == true)
                {
                    return;
                }

                List<DeviceDiscoveredEventArgs> devices = DiscoverDeviceList.All();

                int deviceCount = devices == null ? 0 : devices.Count();
                Helper.Print("DoorTimerTick", $"Device found: {deviceCount}");
                // Without the reader list nothing can be matched. The finally block still re-arms
                // the timer, so the check runs again next pass.
                if (App.BLEReaderDetails == null)
                {
                    Helper.Print("DoorTimerTick", "BLEReaderDetails is null");
                    return;
                }
                if (deviceCount == 0)
                {
                    return;
                }

                // My List of Device Found to process
                List<DeviceDiscoveredEventArgs> devicesFoundToProcess = new List<DeviceDiscoveredEventArgs>();

                // find the car reader if any.
                var CarReader = devices.FindAll(x => x.ScanRecordDetails.ServiceUUID.Equals("52052C11-E701-4782-99F5-8CE88DBB1500", StringComparison.OrdinalIgnoreCase));

                // In the Unlock module, offline locks are matched by the serial number in their
                // scan data and online readers by ReaderId. Any other module considers offline
                // locks only, matched by device name.
                if (DeviceScanner?.BleModule == BleModule.Unlock)
                {
                    var assignedOnlineReaderId = App.BLEReaderDetails.Where(x => x.IsOfflineReader == false).Select(y => y.ReaderId);
                    // Serial numbers are lowercased here, and scan serials are lowercased before
                    // the lookup, so the match ignores case.
                    var assignedOfflineSerialNumbers = App.BLEReaderDetails.Where(x => x.IsOfflineReader && !string.IsNullOrWhiteSpace(x.SerialNumber)).Select(y => y.SerialNumber.ToLower());


                    // Where never yields null, so this stops the pass only when the whitelist has
                    // neither online ids nor offline serials.
                    if (assignedOnlineReaderId?.Count() == 0 && assignedOfflineSerialNumbers?.Count() == 0)
                    {
                        Helper.Print("DoorTimerTick", "Assigned reader is: 0");
                        return;
                    }

                    if (CarReader != null)
                        CarReader = CarReader.FindAll(x => assignedOfflineSerialNumbers.Contains(Helper.GetSerialNumberFromScanData(x.ScanRecord)?.ToLower()));


                    if (CarReader != null && CarReader.Any())
                    {
                        devicesFoundToProcess.AddRange(CarReader);
                    }

                    var OnlineReader = devices.FindAll(x => x.ScanRecordDetails.ServiceUUID.Equals("52052C11-E701-4782-99F5-8CE88DBB1500", StringComparison.OrdinalIgnoreCase) == false);
                    if (OnlineReader != null && assignedOnlineReaderId != null)
                        OnlineReader = OnlineReader.FindAll(x => assignedOnlineReaderId.Contains(x.ScanRecordDetails.ReaderId));

                    if (OnlineReader != null && OnlineReader.Any())
                    {
                        devicesFoundToProcess.AddRange(OnlineReader);
                    }
                }
                else
                {
                    // Offline readers without a ReaderNumber can never match a device name, so
                    // they are dropped from the list.
                    var assignedOfflineReaderNumber = App.BLEReaderDetails.Where(x => x.IsOfflineReader && !string.IsNullOrWhiteSpace(x.ReaderNumber)).Select(y => y.ReaderNumber);
                    if (assignedOfflineReaderNumber?.Count() == 0)
                    {
                        Helper.Print("DoorTimerTick", "Assigned offline reader with reader number is: 0");
                        return;
                    }

                    if (CarReader != null)
                        CarReader = CarReader.FindAll(x => assignedOfflineReaderNumber.Contains(x.Device.Name));

                    if (CarReader != null && CarReader.Any())
                    {
                        devicesFoundToProcess.AddRange(CarReader);
                    }

                }

                // RSSI is negative dBm, so the descending order picks the value closest to zero.
                // For example, -58 is chosen over -81.
                var mydevice = devicesFoundToProcess != null ? devicesFoundToProcess.OrderByDescending(x => x.Rssi).FirstOrDefault() : null;

                if (mydevice != null)
                {
                    Helper.Print(nameof(DoorTimerTick), $"Process Device {mydevice.ScanRecordDetails.ServiceUUID} with Rssi {mydevice.Rssi.ToString()}");
                    DoorFunction(mydevice);
                }
                return;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug(nameof(DoorTimerTick), ex.Message);
                return;
            }
            finally
            {
                // The pass is re-armed as a one-shot after DoorProcessInterval only while
                // disconnected and the scanner is enabled. Otherwise processing stays paused until
                // a later scan tick or Start.
                if (DroidBleManager.IsConnected == false && DeviceScanner != null && DeviceScanner.IsEnabled == true)
                {
                    DoorProcessTimer.Change(DoorProcessInterval, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Validates one advertisement, records LastReadTime and sends it to the offline or the
        /// online path based on the service UUID. Exceptions are logged and swallowed.
        /// </summary>
        static void DoorFunction(DeviceDiscoveredEventArgs e)
        {
            try
            {
                ScanRecord scanRecordDetails = e.ScanRecordDetails;
                if (scanRecordDetails == null || string.IsNullOrWhiteSpace(scanRecordDetails.ServiceUUID))
                {
                    return;
                }

                if (App.BLEReaderDetails == null || scanRecordDetails == null)
                { return; }

                // Zero or positive RSSI is rejected, since real readings are negative dBm.
                if (e.Rssi >= 0)
                {
                    Helper.Print(nameof(DoorFunction), $"Rssi {e.Rssi} is not good");
                    return;
                }

                LastReadTime = DateTime.Now;

                if (scanRecordDetails.ServiceUUID.Equals("52052C11-E701-4782-99F5-8CE88DBB1500", StringComparison.OrdinalIgnoreCase))
                {
                    Helper.Print(nameof(DoorFunction), "it is an offline lock");
                    ProcessOfflineLock(e);
                }
                else  // not an offline reader.. on line reader..
                {
                    Helper.Print(nameof(DoorTimerTick), "it is an on line lock");
                    ProcessOnLineDoor(e);
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug(nameof(DoorFunction), ex.Message);
            }
        }

        /// <summary>
        /// Handles an online reader: whitelist and assignment checks, signal strength, a cool-down
        /// after an opening, threshold recalculation and then a tile update or a connection.
        /// </summary>
        private static void ProcessOnLineDoor(DeviceDiscoveredEventArgs e)
        {
            var scanRecord = e.ScanRecordDetails;
            var assignedRdr = App.BLEReaderDetails.FirstOrDefault(x => x.ReaderId == scanRecord.ReaderId);

            // ReaderId zero or negative is rejected even when a whitelist entry happens to carry
            // it.
            if (assignedRdr == null || scanRecord.ReaderId <= 0)
            {
                Helper.Print(nameof(ProcessOnLineDoor), $"Reader not in my whitelist {scanRecord.ReaderId}");
                return;
            }
            if (assignedRdr.IsAssigned == false)
            {
                Helper.Print(nameof(ProcessOnLineDoor), $"Reader not assigned {assignedRdr.ReaderId}-{assignedRdr.Description}");
                return;
            }

            Helper.Print(nameof(ProcessOnLineDoor), $"This reader is in my whitelist  {assignedRdr.ReaderId}-{assignedRdr.Description}");

            // EPRSSI is stored before any tile update because UpdateReaderTile passes it on to the
            // scanner.
            assignedRdr.EPRSSI = (short)e.Rssi;
            // Below -90 dBm the reader is only shown as ShowUnlock; no state evaluation or
            // connection happens.
            if (e.Rssi < -90)
            {
                Helper.Print(nameof(ProcessOnLineDoor), $"The rssi is less than -90, i can't process this  {assignedRdr.ReaderId}-{assignedRdr.Description}");
                UpdateReaderTile(assignedRdr, ActionType.ShowUnlock);
                return;
            }

            // Skips a door opened less than Constants.DoorWaitTime seconds ago, so one approach
            // does not trigger repeated openings.
            if (assignedRdr.DoorOpenTime.AddSeconds(Constants.DoorWaitTime) >= DateTime.Now)
            {
                Helper.Print(nameof(ProcessOnLineDoor), $"I opened this door in last 4 sec.  sec. No action taken  {assignedRdr.ReaderId}-{assignedRdr.Description}");
                return;
            }
            // Thresholds are shifted by the current TxPower before CurrentRSSIState reads them, so
            // this call must stay before the state evaluation.
            ResetRssiAsPerSettings(assignedRdr, scanRecord);
            assignedRdr.ReaderMacAddress = e.Device.Address;
            // Both flags get the same ReaderFlagLogic result.
            assignedRdr.NotifyDoorOpen = ReaderFlagLogic(assignedRdr, scanRecord);
            assignedRdr.NotificationFlag = ReaderFlagLogic(assignedRdr, scanRecord);

            var savedRdrState = CurrentRSSIState(assignedRdr, e.Rssi);
            Helper.Print(nameof(ProcessOnLineDoor), $"R {e.Rssi}, Tx {scanRecord.TxPower}, C{DeviceCalibration}, P{assignedRdr.DbmChangedPresenceRssi}, F{assignedRdr.DbmChangedFastScanRssi}, A{ assignedRdr.DbmChangedActionRssi}");

            switch (savedRdrState)
            {
                case RSSIState.RSSI_NONE:
                    UpdateReaderTile(assignedRdr, ActionType.ShowUnlock);
                    break;

                case RSSIState.RSSI_PRESENCE:
                case RSSIState.RSSI_ACTION:
                case RSSIState.RSSI_SURESHOTACTION:

                UpdateReaderTile(assignedRdr, ActionType.ManualUnlock);
                    // Any in-range state shows ManualUnlock, but a connection starts only if a
                    // widget click happened in the last 15 seconds. The click is cleared first, so
                    // one click opens at most one reader.
                    if (WidgetClickTime.AddSeconds(15) > DateTime.Now)
                    {
                        WidgetClickTime = DateTime.MinValue;

                        assignedRdr.ElevatorReaderFlag = true;
                        assignedRdr.ITappedToOpen = true;
                        DroidBleManager.Current.ConnectToDevice(null, e.Device, e.Rssi);
                        App.appData.SelectedReaderId = 0;

                    }

                    break;
                default:
                    UpdateReaderTile(assignedRdr, ActionType.ShowUnlock);
                    break;
            }
        }

        /// <summary>
        /// Handles an offline lock: matches it by serial number, fills model and security revision
        /// from the scan data and, after a recent widget click in the Unlock module, fetches unlock
        /// data in the background before connecting.
        /// </summary>
        private static void ProcessOfflineLock(DeviceDiscoveredEventArgs e)
        {
            var scanRecord = e.ScanRecordDetails;
            string serialNumber = Helper.GetSerialNumberFromScanData(e.ScanRecord);
            var currentReader = App.BLEReaderDetails.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.SerialNumber) && x.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase));
            if (currentReader == null)
            {
                Helper.Print(nameof(ProcessOfflineLock), $"Reader not in my whitelist {serialNumber}");
                return;
            }
            // 36 is the length of a hyphenated GUID string, so shorter UUIDs are rejected as
            // malformed.
            if (scanRecord.ServiceUUID == null || scanRecord.ServiceUUID.Length < 36)
            {
                Helper.Print(nameof(ProcessOfflineLock), $"Reader has not a correct service uuid{scanRecord.ServiceUUID} {currentReader.ReaderId}-{currentReader.Description} ");
                return;
            }

            if (currentReader.IsAssigned == false)
            {
                Helper.Print(nameof(ProcessOfflineLock), $"Reader not assigned {currentReader.ReaderId}-{currentReader.Description}");
                return;
            }

            // Setting this flag makes CurrentRSSIState use the fixed offline threshold for this
            // reader.
            currentReader.IsOfflineReader = true;

            currentReader.EPRSSI = (short)e.Rssi;

            currentReader.Model = Helper.GetModelTypeFromScanData(e.ScanRecord);
            currentReader.SecurityRevision = Helper.GetSecurityRevision(e.ScanRecord);

            Helper.Print(nameof(ProcessOfflineLock), $"This reader is in my whitelist  {currentReader.ReaderId}-{currentReader.Description}");
            if (e.Rssi < -90)
            {
                Helper.Print(nameof(ProcessOfflineLock), $"The rssi is less than -90, i can't process this  {currentReader.ReaderId}-{currentReader.Description}");
                UpdateReaderTile(currentReader, ActionType.ShowUnlock);
                return;
            }
            currentReader.ReaderMacAddress = e.Device.Address;
            // Unlike the online path, the state is computed before the cool-down check, and the
            // thresholds are not recalculated, because offline readers ignore them.
            var savedRdrState = CurrentRSSIState(currentReader, e.Rssi);
            if (currentReader.DoorOpenTime.AddSeconds(Constants.DoorWaitTime) >= DateTime.Now)
            {
                Helper.Print(nameof(ProcessOfflineLock), $"I opened this door in last 4 sec.  sec. No action taken  {currentReader.ReaderId}-{currentReader.Description}");
                return;
            }
            Helper.Print(nameof(ProcessOfflineLock), $"R {e.Rssi}, Tx {scanRecord.TxPower}, C{DeviceCalibration}, P{currentReader.DbmChangedPresenceRssi}, F{currentReader.DbmChangedFastScanRssi}, A{ currentReader.DbmChangedActionRssi}");
            switch (savedRdrState)
            {
                case RSSIState.RSSI_NONE:
                    UpdateReaderTile(currentReader, ActionType.ShowUnlock);
                    break;

                case RSSIState.RSSI_PRESENCE:
                case RSSIState.RSSI_ACTION:
                case RSSIState.RSSI_SURESHOTACTION:

                    UpdateReaderTile(currentReader, ActionType.ManualUnlock, e.Device);

                    // The DeviceScanner null check is repeated inside the block because this
                    // static property can change between the reads.
                    if ((WidgetClickTime.AddSeconds(15) > DateTime.Now) && DeviceScanner != null && DeviceScanner.BleModule == BleModule.Unlock)
                    {
                        WidgetClickTime = DateTime.MinValue;
                        if (DeviceScanner == null)
                            return;

                        // The server request runs off the timer thread. The scan thread continues
                        // at once, and the outcome is handled inside the task.
                        Task.Factory.StartNew(async () =>
                        {
                            try
                            {
                                OfflineLockRequest offlineLockRequest = new OfflineLockRequest() { ReaderDetails = currentReader };
                                var response = DeviceScanner.GetOfflineLockReaderData(offlineLockRequest).Result;
                                // A null response returns before SelectedReaderId is reset, unlike
                                // the failure and success paths.
                                if (response == null)
                                {
                                    Helper.Print(nameof(ProcessOfflineLock), $"correct offline reponse is not received . No action taken  {currentReader.ReaderId}-{currentReader.Description}");
                                    return;
                                }

                                if (response.IsSuccess == false)
                                {
                                    // The alert needs the UI thread; the GATT connection is
                                    // dropped in the same callback.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, response.Message, ConstantMessages.Ok);
                                        DroidBleManager.Current.DisconnectGattConnection();
                                    });
                                }
                                else
                                {
                                    // All three values must be non-blank before connecting; if any
                                    // is missing the attempt is logged as an error and abandoned.
                                    if (string.IsNullOrWhiteSpace(response.Data.SyderoSecurityToken)
                                            || (string.IsNullOrWhiteSpace(response.Data.TempKey))
                                            || string.IsNullOrWhiteSpace(response.Data.UnlockServerCommand))
                                    {
                                        LogWriter.WriteLog(LogType.Error, nameof(ProcessOfflineLock), "Invalid Data");
                                        return;
                                    }
                                    else
                                    {
                                        DroidBleManager.Current.ConnectToDevice(null, response.Data, UnlockCommandState.None, e.Device, e.Rssi, IntentFrom.Wedgit);
                                    }
                                }

                                App.appData.SelectedReaderId = 0;
                                Helper.Print(nameof(ProcessOfflineLock), $"Get off line lock reader data done..");
                            }
                            catch (Exception ex)
                            {
                                Helper.Print(nameof(ProcessOfflineLock), $"Get off line lock reader : {ex.Message}");
                            }
                        });
                    }
                    break;
                default:
                    UpdateReaderTile(currentReader, ActionType.ShowUnlock);
                    break;
            }

            return;
        }

        #region Helper 
        /// <summary>
        /// Maps an RSSI to a proximity state. Offline readers use a fixed cut-off: -76 gives NONE
        /// and -75 gives PRESENCE. Online readers use the shifted thresholds. For example, with
        /// DbmChangedActionRssi -70 and DbmChangedFastScanRssi -85, -78 gives PRESENCE, -90 gives
        /// NONE, and -68 gives ACTION or SURESHOTACTION depending on Constants.SureShotRSSIDiff.
        /// </summary>
        private static RSSIState CurrentRSSIState(BLEReaderDetails reader, int rssi)
        {
            if (reader.IsOfflineReader)
            {
                if (rssi < -75)
                    return RSSIState.RSSI_NONE;
                else
                    return RSSIState.RSSI_PRESENCE;
            }

            if (rssi >= (reader.DbmChangedActionRssi + Constants.SureShotRSSIDiff))
            {
                return RSSIState.RSSI_SURESHOTACTION;
            }
            else if (rssi >= reader.DbmChangedActionRssi)
            {
                return RSSIState.RSSI_ACTION;
            }
            else if (rssi >= reader.DbmChangedFastScanRssi)
            {
                // PRESENCE is decided by the fast-scan threshold, not by DbmChangedPresenceRssi.
                return RSSIState.RSSI_PRESENCE;
            }

            return RSSIState.RSSI_NONE;
        }

        /// <summary>
        /// Returns true once the presence wait time has passed since this reader's last presence
        /// write, and then clears the presence write time of every other reader.
        /// </summary>
        private static bool VerifyPresence(BLEReaderDetails readerDetails)
        {
            if (DateTime.Now > readerDetails.PresenceWriteTime.AddSeconds(Constants.DPSPresenceWaitTime))
            {
                var readers = App.BLEReaderDetails.Where(reader => reader.ReaderId != readerDetails.ReaderId);
                foreach (var r in readers)
                {
                    r.PresenceWriteTime = DateTime.MinValue;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when, among bits 5 to 8 of ReaderType, only bit 5 is set. For example, 0x2A masks
        /// to 0x20 and counts as elevator, while 0x60 masks to 0x60 and does not.
        /// </summary>
        private static Boolean ElevatorReader(BLEReaderDetails readerDetail)
        {
            return (readerDetail.ReaderType & 0x1E0) == 0x20;
        }

        /// <summary>
        /// Elevator readers always get notification only. Other readers get notification plus DPS
        /// when the advertisement's DPSFlag is set.
        /// </summary>
        private static DoorAction ReaderFlagLogic(BLEReaderDetails readerDetail, ScanRecord scanRecord)
        {
            DoorAction flag;

            if (ElevatorReader(readerDetail) == true)
            {
                flag = DoorAction.NotificationOnlyNoDPS;
            }
            else if (scanRecord.DPSFlag == true)
            {
                flag = DoorAction.BothNotificationAndDPS;
            }
            else
            {
                flag = DoorAction.NotificationOnlyNoDPS;
            }
            return flag;
        }

        /// <summary>
        /// Shifts the reader's configured thresholds by TxPower plus the app calibration. For
        /// example, TxPower -59 and calibration -6 give -65, so a FastScanRssi of -20 becomes -85.
        /// </summary>
        static void ResetRssiAsPerSettings(BLEReaderDetails bleReaderDetails, ScanRecord scanRecord)
        {
            try
            {
                var calibration = (scanRecord.TxPower + App.appData.DeviceCalibration);
                // Sensitivity is set to zero just before the test, so the shifted thresholds are
                // recomputed on every call.
                bleReaderDetails.Sensitivity = 0;
                if (bleReaderDetails.Sensitivity == 0)
                {
                    bleReaderDetails.DbmChangedFastScanRssi = (short)(bleReaderDetails.FastScanRssi + calibration);
                    bleReaderDetails.DbmChangedActionRssi = (short)(bleReaderDetails.ActionRssi + calibration);
                    bleReaderDetails.DbmChangedPresenceRssi = (short)(bleReaderDetails.PresenceRssi + calibration);
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug(nameof(ResetRssiAsPerSettings), ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 when bit 29 of readerType is set or rexFlag is false. Otherwise it turns the
        /// two area bits (mask 0x600) into a floor and returns four times that floor.
        /// </summary>
        private static short ReaderRRR(int readerType, bool rexFlag)
        {
            try
            {
                int floorValue = 0;//Floor in Android,Area is Floor here
                if ((readerType & 0x20000000) == 0x20000000)
                {
                    return 0;
                }
                if (rexFlag == false)
                {
                    return 0;
                }

                int area = readerType & 0x600;//For Area
                switch (area)
                {
                    case 0:
                        floorValue = 0;
                        break;

                    case 512:
                        floorValue = 1;
                        break;

                    default:
                        // For 1024 this gives 1 + 512/512 = 2 and a result of 8; for 1536 it gives
                        // 3 and a result of 12.
                        floorValue = 1 + (area - 512) / 512;
                        break;
                }
                return (short)(floorValue * 4);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Forwards the reader's description, id, action, device and last EPRSSI to the scanner's
        /// tile. Without a DeviceScanner it does nothing.
        /// </summary>
        private static void UpdateReaderTile(BLEReaderDetails readerDetails, ActionType actionType, BluetoothDevice device = null)
        {
            if (DeviceScanner != null)
                DeviceScanner.AddReaderToTile(readerDetails.Description, readerDetails.ReaderId, actionType, device, readerDetails.EPRSSI);
        }

        #endregion
    }
}
