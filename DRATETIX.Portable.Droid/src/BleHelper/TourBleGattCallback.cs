/*
 * Runs one Android BLE GATT session that pushes a tour configuration to a lock reader: it connects
 * with retries, subscribes to four characteristics, answers the lock's challenge, then sends
 * configuration, schedule and chunked tour records while counting acknowledgments. Control enters
 * through the Android callbacks: OnConnectionStateChange starts service discovery,
 * OnServicesDiscovered begins a chain of descriptor writes that OnDescriptorWrite continues one
 * characteristic at a time, and OnCharacteristicChanged both reassembles incoming packets and
 * advances the send steps. Two one-shot timers bound the session: ReconnectTimer retries the
 * connection until a link is made, and DisconnectTimer drops the link if the exchange does not
 * finish within its window. Acknowledgment writes are paced through the IsWroteCharacteristic
 * flag, which OnCharacteristicWrite sets back. Progress and status are pushed to
 * BleScanUtil.DeviceScanner as the steps complete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;
using Android.Bluetooth;
using Android.OS;
using Android.Util;
using Java.Util;

using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using Xamarin.Forms;
using DRATETIX.Portable.Services;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public class TourBleGattCallback : BluetoothGattCallback
    {
        #region Public properties

        /// <summary>
        /// Starts as the reader from the touring data, but every connection state change replaces
        /// it with the App.BLEReaderDetails entry whose MAC matches the connected device, ignoring
        /// case, so it becomes null if no entry matches.
        /// </summary>
        private BLEReaderDetails currentReader = null;
        public bool IsConnected { get; set; }

        /// <summary>
        /// One-shot timer first armed for checkConnectionTime after construction; each tick either
        /// tries another connection and rearms itself or, once the attempts run out, reports
        /// failure and disposes itself. It is disposed as soon as a connection succeeds.
        /// </summary>
        private System.Threading.Timer ReconnectTimer { get; set; }

        /// <summary>
        /// Created disarmed when the link comes up and armed for connectionWaitTimeinMs once
        /// services are discovered; if it fires before the last acknowledgment, the link is dropped
        /// and a failure is shown.
        /// </summary>
        private System.Threading.Timer DisconnectTimer { get; set; }

        public OfflineLockDetail syderoLockDetails { get; set; }
        public bool IsTileClicked { get; set; }

        #endregion

        #region varibles
        /// <summary>
        /// Last handle passed to OnConnectionStateChange; DisconnectTimerTick uses it to tear the
        /// link down.
        /// </summary>
        private BluetoothGatt Gatt = null;
        /// <summary>
        /// Set in OnServicesDiscovered; the acknowledgment writes in OnCharacteristicChanged read
        /// their characteristic from it, so they need discovery to have found the data service.
        /// </summary>
        private BluetoothGattService dataService = null;
        /// <summary>
        /// Hex text, without dashes, of the most recent data packet only, not of the whole
        /// reassembled message.
        /// </summary>
        private string challengeData;
        /// <summary>
        /// Guards that send the authentication command and the configuration write at most once per
        /// session.
        /// </summary>
        private bool isAuthenticated;
        private bool isServerCmdWritten;
        /// <summary>
        /// Receive framing taken from the length characteristic: message length, encryption byte
        /// and destination; RxBuffer is sized to Rxlength and bytesread counts how much of it has
        /// been filled.
        /// </summary>
        private short Rxlength;
        private byte Rxencrypt;
        private Destination RxDest;
        private byte[] RxBuffer;
        private int bytesread;
        /// <summary>
        /// Makes the first header of the session count as an authentication challenge whatever its
        /// destination byte says.
        /// </summary>
        private bool firstconnection = true;
        /// <summary>
        /// Time in ms allowed for the whole exchange after service discovery before DisconnectTimer
        /// drops the link.
        /// </summary>
        private int connectionWaitTimeinMs = 25000;
        /// <summary>
        /// Gap in ms between connection attempts; the first attempt runs this long after
        /// construction.
        /// </summary>
        private int checkConnectionTime = 8000;
        private TouringData touringData;
        /// <summary>
        /// Which write the next acknowledgment notification triggers: SCHEDULE after the
        /// configuration write, then TOUR_RECORDS until every record is sent, then NONE, after
        /// which acknowledgments are only counted.
        /// </summary>
        private Next nextCommand;
        private int tourRecordsInChunk = 5; // whatever chuck of touring records we want to send in a single packet
        /// <summary>
        /// Counts "01" acknowledgments; the session is finished when it equals totalAckCount.
        /// </summary>
        private int acknowledgmentCount;
        private int totalAckCount;
        /// <summary>
        /// Attempt number shown to the user; starts at 1 and allows attempts 1 to 5.
        /// </summary>
        private int reConnectCounter = 1;
        /// <summary>
        /// Set by the first Connected event; any later Connected event on this instance is
        /// disconnected at once.
        /// </summary>
        private bool haveConnected;
        /// <summary>
        /// Share of the progress bar added per tour-record chunk.
        /// </summary>
        private double progressPerChunk;
        /// <summary>
        /// Makes OnServicesDiscovered act on its first call only.
        /// </summary>
        private bool isServiceDiscoverd;
        /// <summary>
        /// True while no acknowledgment write is pending; cleared just before each such write and
        /// set back by OnCharacteristicWrite.
        /// </summary>
        public bool IsWroteCharacteristic { get; set; } = true;

        /// <summary>
        /// Polls the flag every 10 ms with a 300 ms budget, so at most 30 polls, then returns true
        /// whether or not the flag came back; the result does not tell whether the write completed,
        /// it only bounds the wait.
        /// </summary>
        public async Task<bool> IsCharcteristicWritten()
        {
            for (int waitTime = 300; !IsWroteCharacteristic && waitTime > 0; waitTime -= 10)
            {
                await Task.Delay(10);
            }
            return true;
        }

        #endregion
        #region Constructor & Events
        /// <summary>
        /// tData must not be null, since TouringCommand is read without a null check even though
        /// ReaderDetails is read with one.
        /// </summary>
        public TourBleGattCallback(TouringData tData)
        {
            currentReader = tData?.ReaderDetails;
            touringData = tData;
            // Rounds the record count up to whole chunks: 12 records give (12 + 4) / 5 = 3 chunks,
            // so totalAckCount is 6 and each chunk adds 0.30 / 3 = 0.10 progress.
            int chunks = (tData.TouringCommand.Count + (tourRecordsInChunk - 1)) / tourRecordsInChunk;
            totalAckCount = chunks + 3;// + 3 Tour delete, server and tour pin time set
            progressPerChunk = 0.30 / chunks;
            // One-shot: due after checkConnectionTime, period -1 so it fires once until rearmed
            // with Change.
            ReconnectTimer = new System.Threading.Timer(ReconnectTimerTick, null, checkConnectionTime, -1);
        }

        /// <summary>
        /// Runs on a pool task so the sleep and scan lookup don't block the timer thread; the timer
        /// is stopped first so a slow attempt is not overlapped by another tick.
        /// </summary>
        private void ReconnectTimerTick(object state)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    ReconnectTimer.Change(-1, -1);
                    // With the counter starting at 1 and incremented on each attempt, ticks with
                    // counter values 1 to 5 try to connect and the sixth tick reports failure; the
                    // counter is incremented even when the device is not found.
                    if (!haveConnected && reConnectCounter <= 5)
                    {
                        // The message uses the counter before this attempt's increment, so the
                        // first retry shows (1).
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (BleScanUtil.DeviceScanner != null && BleScanUtil.DeviceScanner.ReaderToDisplay != null && currentReader != null)
                            {
                                BleScanUtil.DeviceScanner.ReaderToDisplay = new Models.DoorDetails()
                                {
                                    Description = currentReader.Description,
                                    Id = currentReader.ReaderId,
                                    IsBluetoothOn = true,
                                    Status = ActionType.Loading,
                                    RetryCounter = reConnectCounter,
                                    Message = $"Failed to connect. Trying again... ({reConnectCounter})"
                                };
                            }
                        });
                        // The scan callback matching the API level holds the scan results used to
                        // resolve the MAC address to a device.
                        IDeviceScanCallback scanCallback = null;
                        if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                        {
                            scanCallback = DeviceScanCallbackL.Current;
                        }
                        else
                        {
                            scanCallback = DeviceScanCallback.Current;
                        }
                        Thread.Sleep(300);
                        reConnectCounter++;
                        var device = scanCallback.GetDeviceByMacAddress(touringData.ReaderDetails?.ReaderMacAddress);
                        // If the device is not in the scan results, this tick rearms the timer
                        // and returns, so the next tick retries or shows the failure.
                        if (device == null)
                        {
                            ReconnectTimer.Change(checkConnectionTime, -1);
                            return;
                        }
                        // ConnectGatt is posted to the main looper with autoConnect false and this
                        // instance as callback, so the new link reports into the same flags and
                        // counters.
                        var uiHandler1 = new Handler(Looper.MainLooper);
                        uiHandler1.Post(new Java.Lang.Runnable(() =>
                        {
                            if (BleScanUtil.DeviceScanner != null)
                            {
                                try
                                {
                                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                                    {
                                        DroidBleManager.Current.BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, this, BluetoothTransports.Le);
                                    }
                                    else
                                    {
                                        DroidBleManager.Current.BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, this);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Helper.Print("ConnectToDevice", null, LogType.ERROR, ex);
                                }
                            }
                        }));
                        // Rearmed so that, if no Connected event arrives before the next tick,
                        // another attempt or the final failure follows.
                        ReconnectTimer.Change(checkConnectionTime, -1);
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (BleScanUtil.DeviceScanner != null && BleScanUtil.DeviceScanner.ReaderToDisplay != null && currentReader != null)
                            {
                                BleScanUtil.DeviceScanner.ReaderToDisplay = new Models.DoorDetails()
                                {
                                    Description = currentReader.Description,
                                    Id = currentReader.ReaderId,
                                    IsBluetoothOn = true,
                                    RSSI = currentReader.EPRSSI,
                                    Status = ActionType.AuthenticationFailed,
                                    Message = "Not able to connect with device. Please try again.."
                                };
                            }
                        });
                        // No further attempts: the timer is disposed and nulled, so the
                        // null-conditional calls elsewhere become no-ops.
                        ReconnectTimer.Dispose();
                        ReconnectTimer = null;
                    }
                }
                catch (Exception exp)
                {
                    Log.Debug("DRATETIX", exp.Message);
                }
            });
        }


        /// <summary>
        /// Fires only if DisconnectTimer was armed in OnServicesDiscovered and not disposed by the
        /// final acknowledgment, meaning the exchange ran past its window.
        /// </summary>
        private void DisconnectTimerTick(object state)
        {
            DisconnectTimer?.Change(-1, -1);
            System.Threading.Tasks.Task.Run(() =>
            {
                if (Gatt != null || IsConnected)
                {
                    // Called without isError, so Disconnect and Close run only if IsConnected is
                    // still true; the call also disposes ReconnectTimer.
                    DisconnectGatt(Gatt);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (BleScanUtil.DeviceScanner != null && BleScanUtil.DeviceScanner.ReaderToDisplay != null && currentReader != null)
                        {
                            BleScanUtil.DeviceScanner.ReaderToDisplay = new Models.DoorDetails()
                            {
                                Description = currentReader.Description,
                                Id = currentReader.ReaderId,
                                IsBluetoothOn = true,
                                RSSI = currentReader.EPRSSI,
                                Status = ActionType.AuthenticationFailed,
                                Message = "Operation has been failed. Please try again"
                            };
                        }
                    });
                    Helper.Print("DisconnectTimerTick", "User did not click on tile so we terminated connection.");
                }
            });
        }

        /// <summary>
        /// Runs on the Android binder thread for every link change; an error status is handled
        /// first and processing then still falls through to the state switch.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            Log.Debug("TourBleGattCallback-OnConnectionStateChange", "OnConnectionStateChange is called");
            try
            {
                Gatt = gatt;

                currentReader = App.BLEReaderDetails.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.ReaderMacAddress) && x.ReaderMacAddress.Equals(gatt.Device.Address, StringComparison.OrdinalIgnoreCase));
                
                // Transition from state to state
                if (status != GattStatus.Success)
                {
                    // On a failed status the link is closed with isError set, which makes Close
                    // run even when this instance never saw a connection and leaves ReconnectTimer
                    // alive; the timer is then brought forward to 400 ms so the next attempt
                    // follows quickly, still within the five-attempt limit.
                    DroidBleManager.IsConnected = false;
                    Helper.Print($"TourBleGattCallback-OnConnectionStateChange", $"Got GATT error with GattStatus as : {status}");
                    Helper.Print($"TourBleGattCallback-OnConnectionStateChange", $"Gatt Error with GattStatus as {status}");
                    if (status == (GattStatus)133)
                    {
                        Helper.Print("TourBleGattCallback-OnConnectionStateChange", "Trying to unregister device from runtime");
                        gatt?.UnregisterFromRuntime();
                    }
                    DisconnectGatt(gatt, true);
                    ReconnectTimer?.Change(400, -1);
                }

                switch (newState)
                {

                    case ProfileState.Connected:
                        DroidBleManager.Current.BluetoothGatt = gatt;
                       
                        Helper.Print($"TourBleGattCallback-OnConnectionStateChange", "gatt connected successfully");

                        // A later retry may complete after the session already has a link; that
                        // second link is dropped and the existing one is kept.
                        if (haveConnected)
                        {
                            DisconnectGatt(gatt);
                            break;
                        }
                        IsConnected = haveConnected = true;
                   
                        if (gatt != null)
                        {

                            var uiHandler = new Handler(Looper.MainLooper);
                            DroidBleManager.IsConnected = IsConnected = true;
                            // We need to Stop Foreground Scan once we get connected.
                            BleScanUtil.Stop();
                            // Discovery is posted to the main looper; its result arrives in
                            // OnServicesDiscovered.
                            uiHandler.Post(new Java.Lang.Runnable(() =>
                            {
                                gatt.DiscoverServices();
                            }));
                            if (BleScanUtil.DeviceScanner != null)
                            {
                                BleScanUtil.DeviceScanner.IsEnabled = false;
                                // Progress moves to 0.20 once the link is up and scanning is off.
                                BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, 0.20);
                            }
                            if (BleScanUtil.DeviceScanner != null && currentReader != null)
                            {
                                BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                                {
                                    Description = currentReader.Description,
                                    Id = currentReader.ReaderId,
                                    IsBluetoothOn = true,
                                    RSSI = currentReader.EPRSSI,
                                    Status = ActionType.ConnectedWithReader,
                                };
                            }
                            
                            //It will stop connection timer. we will not wait if unable to connect.
                            DisconnectTimer = new System.Threading.Timer(DisconnectTimerTick, null, -1, -1);
                            // A link exists, so no more retries: ReconnectTimer is stopped,
                            // disposed and nulled.
                            ReconnectTimer?.Change(-1, -1);
                            ReconnectTimer?.Dispose();
                            ReconnectTimer = null;
                        }
                        else
                        {
                            Helper.Print($"TourBleGattCallback-OnConnectionStateChange", "GATT is null ******************Starting Scan in*****************");
                        }

                        break;
                    // Only the manager-wide flag is cleared here; this instance's IsConnected is
                    // cleared by DisconnectGatt.
                    case ProfileState.Disconnected:
                        Helper.Print($"OnConnectionStateChange", "Gatt disconnected");

                        DroidBleManager.IsConnected = false;

                        break;
                    case ProfileState.Connecting:
                        break;
                    case ProfileState.Disconnecting:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("OnConnectionStateChange", "error in OnConnectionStateChange: " + ex.Message);
                LogWriter.WriteLog(LogType.ERROR, "OnConnectionStateChange", "error in OnConnectionStateChange", ex);
            }
        }

        /// <summary>
        /// Relies on the Connected branch having created DisconnectTimer; if the data service is
        /// missing the method returns with that timer armed, so the session ends when it fires.
        /// </summary>
        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            try
            {
                if (isServiceDiscoverd)
                    return;
                isServiceDiscoverd = true;
                if (status != GattStatus.Success)
                {
                    DisconnectGatt(gatt);
                    return;
                }
                DisconnectTimer.Change(connectionWaitTimeinMs, -1);

                dataService = gatt.GetService(UUID.FromString(TourUtility.DataService));

                if (dataService == null) return;

                if (BleScanUtil.DeviceScanner != null)
                {
                    BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, 0.35);
                }

                var txLenChar = dataService.GetCharacteristic(UUID.FromString(TourUtility.txLenChar.ToLower()));

                // Starts the subscription chain with the length characteristic; OnDescriptorWrite
                // carries it on to the others.
                CharactersticRegistration(txLenChar, gatt);
                Helper.Print("OnDescriptorWrite", "txLenChar set characteristic notification started");
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.ERROR, "OnServicesDiscovered", string.Empty, ex);
            }
        }

        /// <summary>
        /// Each completed descriptor write starts the next registration, in the order length, data,
        /// CRC, acknowledgment, because Android GATT runs one operation at a time and a second
        /// write issued before the first completes is refused.
        /// </summary>
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            // The UUID is upper-cased before matching, so the TourUtility constants must be stored
            // in upper case for any case to match.
            switch (descriptor.Characteristic.Uuid.ToString().ToUpper())
            {
                case TourUtility.txLenChar:
                    Helper.Print("OnDescriptorWrite", "txLenChar set characteristic notification done..");

                    var txDataChar = descriptor.Characteristic.Service.GetCharacteristic(UUID.FromString(TourUtility.txDataChar.ToLower()));

                    CharactersticRegistration(txDataChar, gatt);
                    Helper.Print("OnDescriptorWrite", "txDataChar set characteristic notification started");
                    break;
                case TourUtility.txDataChar:
                    Helper.Print("OnDescriptorWrite", "txDataChar txLenChar set characteristic notification done..");

                    var txCrcChar = descriptor.Characteristic.Service.GetCharacteristic(UUID.FromString(TourUtility.txCrcChar.ToLower()));

                    CharactersticRegistration(txCrcChar, gatt);
                    Helper.Print("OnDescriptorWrite", "txCrcChar set characteristic notification started");
                    break;
                case TourUtility.txCrcChar:
                    Helper.Print("OnDescriptorWrite", "txCrcChar txLenChar set characteristic notification done..");
                    var rxAckChar = descriptor.Characteristic.Service.GetCharacteristic(UUID.FromString(TourUtility.rxAckChar.ToLower()));
                    CharactersticRegistration(rxAckChar, gatt);
                    Helper.Print("OnDescriptorWrite", "rxAckChar set characteristic notification started");
                    // Progress moves to 0.45 once the last registration has been started.
                    if (BleScanUtil.DeviceScanner != null)
                    {
                        BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, 0.45);
                    }
                    break;
                case TourUtility.rxAckChar:
                    Helper.Print("OnDescriptorWrite", "rxAckChar txLenChar set characteristic notification done..");
                    break;
            }
        }

        /// <summary>
        /// Enables notifications only on the local side, with no descriptor writes; First throws
        /// InvalidOperationException if any of the four characteristics is missing from the
        /// service.
        /// </summary>
        public void SetNotify(BluetoothGatt gatt, BluetoothGattService service)
        {
            Helper.Print($"In DiscoveredCharacteristic:DataService");
            var txLenChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == TourUtility.txLenChar);
            gatt.SetCharacteristicNotification(txLenChar, true);

            var txDataChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == TourUtility.txDataChar);
            gatt.SetCharacteristicNotification(txDataChar, true);

            var txCrcChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == TourUtility.txCrcChar);
            gatt.SetCharacteristicNotification(txCrcChar, true);

            var rxAckChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == TourUtility.rxAckChar);
            gatt.SetCharacteristicNotification(rxAckChar, true);

            LogWriter.WriteLog(LogType.INFO, "DiscoveredCharacteristic", "Characteristics discovered");
        }

        /// <summary>
        /// async void: exceptions from the awaited writes are caught by the catch below, not by the
        /// Android caller, and a new notification can be handled while an earlier one is still
        /// awaiting.
        /// </summary>
        public override async void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);

            try
            {
                switch (characteristic.Uuid.ToString().ToUpper())
                {
                    case TourUtility.txLenChar:
                        {
                            // Header layout: bytes 0-1 are the message length, byte 2 the
                            // encryption byte, byte 3 the destination.
                            var lclRxLengthCRCBytes = characteristic.GetValue().ToArray();

                            // Only a header longer than 4 bytes is parsed; a shorter one keeps the
                            // previous length and destination, yet the buffer is still reset
                            // below.
                            if (characteristic.GetValue().Length > 4)
                            {
                                // BitConverter uses the platform byte order, which is
                                // little-endian on Android devices.
                                Rxlength = BitConverter.ToInt16(lclRxLengthCRCBytes, 0);
                                Rxencrypt = lclRxLengthCRCBytes[2];
                                RxDest = (Destination)lclRxLengthCRCBytes[3];
                            }

                            if (firstconnection && RxDest != Destination.AUTH_CHALLENGE)
                            {
                                Helper.Print($"OnCharacteristicChanged", "Lock really meant to say that it is a challenge... changing ");
                                RxDest = Destination.AUTH_CHALLENGE;
                            }
                            firstconnection = false;
                            // Each header starts a new message: the old buffer is dropped and the
                            // fill count restarts at zero.
                            RxBuffer = new byte[Rxlength];
                            bytesread = 0;
                        }
                        break;

                    case TourUtility.txDataChar:
                        {
                            var lclRxInputBytes = characteristic.GetValue();

                            challengeData = BitConverter.ToString(lclRxInputBytes).Replace("-", "");
                            Helper.Print($"OnCharacteristicChanged", $"Lock Sent - Data - {challengeData}");
                            // A packet matching one of the status strings in OnChallengeReceived
                            // is consumed there and not copied into the buffer.
                            if (OnChallengeReceived(challengeData, gatt))
                                break;
                            // Copies at most 20 bytes per packet: for Rxlength 45, packets add 20,
                            // 20 and then 45 - 40 = 5 bytes.
                            var lclbytesToCopy = (Rxlength > bytesread + 20 ? 20 : Rxlength - bytesread);

                            // Clamps the copy to the bytes actually received, so a short packet
                            // does not read past its array.
                            if (lclbytesToCopy > characteristic.GetValue().ToArray().Length)
                            {
                                lclbytesToCopy = characteristic.GetValue().ToArray().Length;
                            }
                            Buffer.BlockCopy(characteristic.GetValue().ToArray(), 0, RxBuffer, bytesread, lclbytesToCopy);

                            bytesread += lclbytesToCopy;

                            if (RxDest == Destination.AUTH_CHALLENGE)
                            {
                                Helper.Print("Challange data......");
                                LogWriter.WriteLog(LogType.INFO, "OnCharacteristicChanged",
                                    $"AuthChallenge found, write security token for:{currentReader.Description}");
                                // The authentication command goes out once, using this packet's
                                // hex as the challenge, and progress is set to 0.40.
                                if (!isAuthenticated)
                                {
                                    TourUtility.Percent = 0.40;
                                    isAuthenticated = true;
                                    await TourUtility.WriteAuthenticationCommand(this, dataService, gatt, challengeData, touringData);
                                }
                            }
                            else if (RxDest == Destination.LOCK_MONITORING || RxDest == Destination.REQUEST_STATUS)
                            {
                                Helper.Print("Authenticated......");
                                // The configuration is written once, only when this packet's hex
                                // contains the reader's serial number, ignoring case; after it the
                                // next acknowledgment triggers the schedule write.
                                if (!isServerCmdWritten && challengeData.ToLower().Contains(currentReader.SerialNumber.ToLower()))
                                {
                                    isServerCmdWritten = true;

                                    LogWriter.WriteLog(LogType.INFO, "OnCharacteristicChanged",
                                        $"Authenticated, writing server command to open door:{currentReader.Description}");

                                    await TourUtility.WriteConfig(this, dataService, gatt, touringData);

                                    nextCommand = Next.SCHEDULE;
                                }
                            }
                        }
                        break;

                    case TourUtility.txCrcChar:
                        {
                            Helper.Print($"OnCharacteristicChanged", $"Lock Sent - Data - {challengeData}");
                            // A CRC packet arriving before any data packet is ignored.
                            if (challengeData == null)
                                break;
                            // Acknowledgment codes by fill state: more bytes than announced gets
                            // "04", fewer gets "03", an exact length with a CRC mismatch gets
                            // "02", and a matching CRC gets no acknowledgment write.
                            if (bytesread > Rxlength)
                            {
                                var txAckChar = dataService.GetCharacteristic(UUID.FromString(TourUtility.rxAckCode));
                                txAckChar.WriteType = GattWriteType.Default;
                                txAckChar.SetValue(Helper.StringToByteArray("04"));
                                // Waits for the previous write to complete, then marks this one
                                // pending; OnCharacteristicWrite sets the flag back when it
                                // finishes.
                                bool writeStatus = await IsCharcteristicWritten();
                                IsWroteCharacteristic = false;
                                gatt.WriteCharacteristic(txAckChar);
                            }
                            else if (bytesread < Rxlength)
                            {
                                var txAckChar = dataService.GetCharacteristic(UUID.FromString(TourUtility.rxAckCode));
                                txAckChar.WriteType = GattWriteType.Default;
                                txAckChar.SetValue(Helper.StringToByteArray("03"));
                                bool writeStatus = await IsCharcteristicWritten();
                                IsWroteCharacteristic = false;
                                gatt.WriteCharacteristic(txAckChar);
                            }
                            else
                            {
                                // The CRC is computed over the filled bytes and compared with the
                                // first two bytes of the CRC packet read as an unsigned 16-bit
                                // value.
                                var crc16 = Helper.GenCrc16(RxBuffer, bytesread);

                                var validCrc = new byte[characteristic.GetValue().Length];

                                Array.Copy(characteristic.GetValue(), 0, validCrc, 0, characteristic.GetValue().Length);

                                if (crc16 == (ushort)BitConverter.ToInt16(validCrc, 0))
                                {
                                    break;
                                }

                                var txAckChar = dataService.GetCharacteristic(UUID.FromString(TourUtility.rxAckCode));
                                txAckChar.WriteType = GattWriteType.Default;
                                txAckChar.SetValue(Helper.StringToByteArray("02"));
                                bool writeStatus = await IsCharcteristicWritten();
                                IsWroteCharacteristic = false;
                                gatt.WriteCharacteristic(txAckChar);
                            }
                            break;
                        }

                    // Notifications from this characteristic are only logged.
                    case "52052C11-E701-4782-99F7-8CE88DBB1502":
                        Helper.Print(characteristic.Uuid.ToString().ToUpper() + "     " + characteristic.GetValue().ToString());
                        break;

                    case TourUtility.rxAckChar:
                        {
                            var lclAckBytes = characteristic.GetValue();
                            var ackData = BitConverter.ToString(lclAckBytes).Replace("-", "");
                            Helper.Print($"OnCharacteristicChanged", $"Lock Sent - ACK of {ackData}");
                            // Only "01" advances the count; any other acknowledgment value still
                            // reaches the command switch below.
                            if (ackData.Equals("01"))
                            {
                                acknowledgmentCount++;
                                // The last expected acknowledgment: the lock is marked configured,
                                // DisconnectTimer is removed so it cannot report a failure,
                                // success is shown and the link is closed.
                                if (acknowledgmentCount == totalAckCount)
                                {
                                    Helper.Print("Updating API on Touring");
                                    BleScanUtil.DeviceScanner.UpdateLockConfigured(currentReader);
                                    DisconnectTimer.Change(-1, -1);
                                    DisconnectTimer.Dispose();
                                    DisconnectTimer = null;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        BleScanUtil.DeviceScanner.ReaderToDisplay = new Models.DoorDetails()
                                        {
                                            Description = currentReader.Description,
                                            Id = currentReader.ReaderId,
                                            IsBluetoothOn = true,
                                            RSSI = currentReader.EPRSSI,
                                            ProgressValue = 1,
                                            Status = ActionType.Success
                                        };
                                    });
                                    DisconnectGatt(gatt);
                                    // This break leaves the outer switch, so the command switch
                                    // below does not run after the final acknowledgment.
                                    break;
                                }
                            }

                            // Each non-final acknowledgment triggers the next write: SCHEDULE
                            // sends the schedule and moves to TOUR_RECORDS, which sends one chunk
                            // per acknowledgment until LastTourIndex reaches the record count.
                            switch (nextCommand)
                            {
                                case Next.TOUR_RECORDS:
                                    await TourUtility.WriteTouringData(this, dataService, gatt, touringData);
                                    await Task.Run(() => BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, TourUtility.Percent + progressPerChunk));
                                    // Waits 200 ms after each chunk and its progress update before
                                    // checking whether records remain.
                                    await Task.Delay(200);
                                    if (touringData.LastTourIndex < touringData.TouringCommand.Count)
                                    {
                                        nextCommand = Next.TOUR_RECORDS;
                                    }
                                    else
                                    {
                                        nextCommand = Next.NONE;
                                    }
                                    break;
                                case Next.SCHEDULE:
                                    await TourUtility.WriteSchedule(this, dataService, gatt, touringData);
                                    nextCommand = Next.TOUR_RECORDS;
                                    break;
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Helper.Print($"OnCharacteristicRead", "Error in writting characteristics -" + e.Message);
                LogWriter.WriteLog(LogType.ERROR, "OnCharacteristicRead", "Error in Reading Characteristic", e);
               
            }
        }

        /// <summary>
        /// Completion of a write to one of the four write characteristics releases the wait in
        /// IsCharcteristicWritten; these match the *Code constants, which are separate from the
        /// *Char constants used for notifications.
        /// </summary>
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            switch (characteristic.Uuid.ToString().ToUpper())
            {
                case TourUtility.txLenCode:
                    {
                        IsWroteCharacteristic = true;
                        Helper.Print1("We Wrote Length Char to Lock");
                        break;
                    }

                case TourUtility.txDataCode:
                    {
                        IsWroteCharacteristic = true;
                        Helper.Print1("We Wrote Data to Lock");
                        break;
                    }

                case TourUtility.txCrcCode:
                    {
                        IsWroteCharacteristic = true;
                        Helper.Print1("We Wrote CRC to Lock");
                        break;
                    }

                case TourUtility.rxAckCode:
                    {
                        IsWroteCharacteristic = true;
                        Helper.Print1("We ACKed Lock");
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns true when this packet's upper-cased hex equals one of the status strings, which
        /// tells the caller to skip buffering it.
        /// </summary>
        private bool OnChallengeReceived(string challengeData, BluetoothGatt gatt)
        {
            Helper.Print($"OnChallengeReceived", $"challengeData :" + challengeData);
            bool flag = false;
            switch (challengeData?.ToUpper())
            {
                // Shows a failure with a generic description and Id 0 instead of the current
                // reader's details, then closes the link.
                case "FAIL":
                    {
                        flag = true;
                        BleScanUtil.DeviceScanner.ReaderToDisplay = new Models.DoorDetails()
                        {
                            Description = "Authentication Failed.",
                            Id = 0,
                            Status = ActionType.AuthenticationFailed,
                            IsBluetoothOn = true
                        };
                        DisconnectGatt(gatt);
                        break;
                    }
                // Clears the selected reader, marks the manager disconnected and closes the link.
                case "ACED":
                    {
                        flag = true;
                        Helper.Print($"OnChallengeReceived", $"Hurray ******* Door open at:{DateTime.Now}");
                        App.appData.SelectedReaderId = 0;
                        DroidBleManager.IsConnected = false;
                        DisconnectGatt(gatt);
                        break;
                    }
                // Only logged; the packet is still consumed and not buffered.
                case "ACEF":
                    {
                        flag = true;
                        Helper.Print($"OnChallengeReceived", "Writing unlock seq0 command..");
                        break;
                    }
            }
            return flag;
        }

        #endregion

        #region Characterstic Registration

        /// <summary>
        /// Enables notifications locally and then writes the client characteristic configuration
        /// descriptor (0x2902) so the lock starts sending; the data characteristic gets
        /// notifications and the others indications. The write's completion arrives in
        /// OnDescriptorWrite, and if the descriptor is missing the resulting exception is logged
        /// here and the chain stops.
        /// </summary>
        private void CharactersticRegistration(BluetoothGattCharacteristic characteristic, BluetoothGatt gatt)
        {
            try
            {
                var setStatus = gatt.SetCharacteristicNotification(characteristic, true);

                var descriptor = characteristic.GetDescriptor(UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
                
                characteristic.AddDescriptor(descriptor);
                if (characteristic.Uuid.ToString().ToLower() == TourUtility.txDataChar.ToLower())
                {
                    descriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
                }
                else
                {
                    descriptor.SetValue(BluetoothGattDescriptor.EnableIndicationValue.ToArray());
                }

                gatt.WriteDescriptor(descriptor);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.ERROR, "CharactersticRegistration", "Error  in disconnecting GATT. :",
                   ex);
            }
        }

        /// <summary>
        /// The close is posted to the main looper with a 20 ms delay. Disconnect and Close run only
        /// while IsConnected is true or on an error path. In every case the connected flags are cleared afterwards.
        /// </summary>
        private void DisconnectGatt(BluetoothGatt gatt, bool isError = false)
        {
            try
            {
                var uiHandler = new Handler(Looper.MainLooper);

                uiHandler.PostDelayed(new Java.Lang.Runnable(() =>
                {
                    try
                    {
                        if (gatt != null && (IsConnected || isError))
                        {
                            Helper.Print("TourBleGattCallback-DisconnectGatt", "Calling Gatt Disconnect");
                            gatt?.Disconnect();
                            // Waits 200 ms on the main looper between Disconnect and Close.
                            Thread.Sleep(200);
                            Helper.Print("TourBleGattCallback-DisconnectGatt", "Calling Gatt Close");
                            gatt?.Close();
                            gatt = null;
                            IsConnected = false;
                        }

                      
                        // On the error path ReconnectTimer is kept, so the 400 ms rearm in
                        // OnConnectionStateChange can still trigger another attempt.
                        if (ReconnectTimer != null && !isError)
                        {
                            ReconnectTimer?.Change(-1, -1);
                            ReconnectTimer?.Dispose();
                            ReconnectTimer = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("DisconnectGatt", ex.Message);
                        LogWriter.WriteLog(LogType.ERROR, "TourBleGattCallback-DisconnectGatt", "Error  in disconnecting GATT. :",
                            ex);
                    }
                    finally
                    {
                        DroidBleManager.IsConnected = IsConnected = false;
                    }
                }), 20);
            }
            catch (Exception ex)
            {
                Log.Debug("DisconnectGatt", ex.Message);
                LogWriter.WriteLog(LogType.ERROR, "DisconnectGatt", "Error  in disconnecting GATT. :",
                   ex);
            }
        }

        /// <summary>
        /// Stops and disposes both timers for an owner ending the session; exceptions are
        /// swallowed, and a repeat call does nothing because both fields are then null.
        /// </summary>
        public void DisposeTimers()
        {
            try
            {
                if (ReconnectTimer != null)
                {
                    ReconnectTimer?.Change(-1, -1);
                    ReconnectTimer?.Dispose();
                    ReconnectTimer = null;
                }

                if (DisconnectTimer != null)
                {
                    DisconnectTimer.Change(-1, -1);
                    DisconnectTimer.Dispose();
                    DisconnectTimer = null;
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
