/*
 * Runs one Bluetooth LE unlock session with a door reader as an Android GATT callback. When a
 * connection forms, it finds the matching reader by MAC address and may start a disconnect timer;
 * for widget launches it also starts service discovery. After discovery it enables four
 * characteristics one at a time, with each descriptor-write callback starting the next. Incoming
 * traffic arrives as a length header, data chunks gathered into RxBuffer, and a CRC checked
 * against that buffer. Data chunks also trigger authentication, server commands and the
 * ACED/ACEF/FAIL outcomes. Outgoing writes are serialized through IsWroteCharacteristic, which is
 * cleared before each write and set again in OnCharacteristicWrite.
 */
using System;
using System.Linq;
using Android.Bluetooth;
using System.Threading.Tasks;
using System.Threading;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Helpers;
using System.Diagnostics;
using Android.OS;
using Java.Util;

namespace DRATETIX.Portable.Droid.BleHelper
{
    /// <summary>
    /// Holds per-session state, so each connection attempt is expected to use a fresh instance;
    /// flags such as isServiceDiscoverd and isAuthenticated are only ever set to true here.
    /// </summary>
    public class NoTourBleGattCallback : BluetoothGattCallback
    {
        #region Properties 

        /// <summary>
        /// True until the first length header is handled; that first header always forces RxDest to
        /// Authentication, whatever destination byte it carried.
        /// </summary>
        bool firstconnection = true;

        /// <summary>
        /// Set on every connection-state change from App.BLEReaderDetails; FirstOrDefault leaves it
        /// null when no reader has the connected device's MAC address.
        /// </summary>
        BLEReaderDetails currentReader;

        /// <summary>
        /// Starts with the value given to the constructor. Initial allows the timers to be created
        /// and the unlock command to be written. The reconnect tick sets Seq0, ACED sets Completed
        /// and FAIL sets close.
        /// </summary>
        UnlockCommandState commandState;

        public bool IsConnected { get; set; }

        /// <summary>
        /// Due time of DisconnectTimer: if successful service discovery has not stopped it within
        /// 10000 ms after connecting, the tick drops the link unless IsTileClicked is set.
        /// </summary>
        int connectionWaitTimeinMs = 10000;

        /// <summary>
        /// The timer singalling reconnection
        /// </summary>
        private System.Threading.Timer ReconnectTimer { get; set; }

        /// <summary>
        /// The timer singalling disconnection
        /// </summary>
        private System.Threading.Timer DisconnectTimer { get; set; }

        /// <summary>
        /// Last BluetoothGatt seen in OnConnectionStateChange; the timer ticks use it because they
        /// receive no gatt argument.
        /// </summary>
        private BluetoothGatt Gatt;

        /// <summary>
        /// The bluetooth data service.
        /// </summary>
        private BluetoothGattService dataService;

        /// <summary>
        /// Challenge data.
        /// </summary>
        private string challengeData;

        /// <summary>
        /// Field indicates whether device authenticated.
        /// </summary>
        private bool isAuthenticated;

        /// <summary>
        /// Field indicates whether server command written.
        /// </summary>
        private bool isServerCmdWritten;

        /// <summary>
        /// Receiver buffer length.
        /// </summary>
        private short Rxlength;

        /// <summary>
        /// Indicates whether encrypted.
        /// </summary> 
        private byte Rxencrypt;

        /// <summary>
        /// Destination of received ble msg.
        /// </summary>
        private Destination RxDest;

        /// <summary>
        /// Buffer for received message.
        /// </summary>
        private byte[] RxBuffer;

        /// <summary>
        /// Field to count bytes read.
        /// </summary>
        private int bytesread;

        /// <summary>
        /// Field to specifiy whether write characteristic is success or not
        /// </summary>
        public bool IsWroteCharacteristic { get; set; } = true;

        /// <summary>
        /// Supplies the reset, unlock and seq0 server commands and the TempKey passed to
        /// NoTourUtility.
        /// </summary>
        public OfflineLockDetail syderoLockDetails { get; set; }

        /// <summary>
        /// Field indentfies osLockBleClickableTile
        /// </summary>
        public bool IsTileClicked { get; set; }

        /// <summary>
        /// Field to check where from intent originates
        /// </summary>
        private IntentFrom intentFrom;

        /// <summary>
        /// Field indicates whether the service has been discovered or not to avoid duplicate service discoveries.
        /// </summary>
        private bool isServiceDiscoverd;

        #endregion
        /// <summary>
        /// Only stores its arguments; timers and GATT state are set up later in
        /// OnConnectionStateChange.
        /// </summary>
        public NoTourBleGattCallback(OfflineLockDetail offlineLockDetail, UnlockCommandState state, IntentFrom intentFrom)
        {
            syderoLockDetails = offlineLockDetail;
            commandState = state;
            this.intentFrom = intentFrom;
        }

        /// <summary>
        /// Polls IsWroteCharacteristic every 10 ms for at most 300 ms, which is 30 checks. It
        /// returns true whether the flag came back or the wait ran out, so callers get a bounded
        /// wait rather than a confirmation.
        /// </summary>
        public async Task<bool> IsCharcteristicWritten()
        {
            int waitTime = 300;
            while (!IsWroteCharacteristic && waitTime > 0)
            {
                await Task.Delay(10);
                waitTime -= 10;
            }
            return true;
        }

        #region Timer Events

        private void ReconnectTimerTick(object state)
        {
            // Change(-1, -1) disarms the timer at once, so each arming yields one tick even if the
            // work below is slow.
            ReconnectTimer.Change(-1, -1);
            Task.Run(async () =>
            {
                // A finished or failed session must not be restarted with a reset command.
                if (commandState == UnlockCommandState.Completed || commandState == UnlockCommandState.close)
                {
                    return;
                }
                Helper.Print(nameof(ReconnectTimerTick), "ReconnectTimerTick called.");
                Task.Run(() =>
                {
                    BleScanUtil.Stop(6000);
                });
                // Seq0 is set before the reset command is written; if ACED arrives later,
                // OnChallengeReceived sees Seq0 and reports SequenceReset as true.
                commandState = UnlockCommandState.Seq0;

                if (Gatt != null)
                {
                    DroidBleManager.IsConnected = true;
                    Helper.Print(nameof(ReconnectTimerTick), "Writting ResetServerCommand");
                    // commandState is passed by value, so the callee sees the Seq0 state at call
                    // time and cannot change this field.
                    await NoTourUtility.WriteServerCommand(this, dataService, Gatt, syderoLockDetails.ResetServerCommand, syderoLockDetails.TempKey, currentReader, commandState, ReconnectTimer);
                }
            });
        }

        private void DisconnectTimerTick(object state)
        {
            // Disarms the one-shot disconnect timer before handing the work to a pool thread.
            DisconnectTimer.Change(-1, -1);
            Task.Run(() =>
            {
                // The IsTileClicked check runs when the timer fires, so a click during the 10 s
                // wait keeps the connection.
                if (!IsTileClicked && Gatt != null)
                {
                    DisconnectGatt(Gatt);
                    Helper.Print(nameof(DisconnectTimerTick), "User did not click on tile so we terminated connection.");
                }
            });
        }

        #endregion
        #region Overrides

        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            Android.Util.Log.Debug("NotourBleGattCallback-OnConnectionStateChange", "OnConnectionStateChange is called");
            try
            {
                // Stored on every callback, including error and disconnect ones, so the timer
                // ticks always use the most recent handle.
                Gatt = gatt;
                currentReader = App.BLEReaderDetails.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.ReaderMacAddress) && x.ReaderMacAddress.Equals(gatt.Device.Address, StringComparison.OrdinalIgnoreCase));

                if (status != GattStatus.Success)
                {
                    Helper.Print("NotourBleGattCallback-OnConnectionStateChange", "Got GATT error with GattStatus as : " + status.ToString());
                    Helper.Print("NotourBleGattCallback-OnConnectionStateChange", "Gatt Error with GattStatus as " + status.ToString());

                    // For status 133 the handle is unregistered and disconnected. The switch below
                    // still runs with newState afterward, so a Connected state can be processed
                    // after this teardown has been posted.
                    if ((int)status == 133)
                    {
                        Helper.Print("NotourBleGattCallback-OnConnectionStateChange", "Trying to unregister device from runtime");
                        gatt.UnregisterFromRuntime();
                        DroidBleManager.IsConnected = false;
                        DisconnectGatt(gatt);
                    }
                }
                switch (newState)
                {
                    case ProfileState.Connected:
                        DroidBleManager.Current.BluetoothGatt = gatt;
                        Helper.Print("NotourBleGattCallback-OnConnectionStateChange", "gatt connected successfully");
                        IsConnected = true;
                        // Scanning is stopped off this thread; this is the binder callback thread,
                        // not the UI thread.
                        Task.Run(() =>
                        {
                            BleScanUtil.Stop(6000);
                        });
                        if (gatt != null)
                        {
                            // Only the Wedgit path starts service discovery here. It is posted to
                            // the main looper, and the unlock progress is set to 0.2.
                            switch (intentFrom)
                            {
                                case IntentFrom.DoorTile:
                                    BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                                    {
                                        Description = currentReader.Description,
                                        Id = currentReader.ReaderId,
                                        IsBluetoothOn = true,
                                        RSSI = currentReader.EPRSSI,
                                        Status = ActionType.Connected
                                    };
                                    break;
                                case IntentFrom.Wedgit:
                                    var uiHandler = new Handler(Looper.MainLooper);
                                    DroidBleManager.IsConnected = true;
                                    BleScanUtil.Stop(9000);
                                    uiHandler.Post(() => { gatt.DiscoverServices(); });
                                    if (BleScanUtil.DeviceScanner != null)
                                    {
                                        BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, 0.2d);
                                    }

                                    break;
                            }
                            // Runs for every intent source, so the connected reader is shown even
                            // for sources the switch does not list.
                            BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                            {
                                Description = currentReader.Description,
                                Id = currentReader.ReaderId,
                                IsBluetoothOn = true,
                                RSSI = currentReader.EPRSSI,
                                Status = ActionType.Connected
                            };

                            // The timers exist only for a fresh session. ReconnectTimer starts
                            // disarmed, with an infinite due time, and is handed to
                            // NoTourUtility.WriteServerCommand. DisconnectTimer fires once after
                            // connectionWaitTimeinMs.
                            if (commandState == UnlockCommandState.Initial)
                            {
                                ReconnectTimer = new System.Threading.Timer(ReconnectTimerTick, null, Timeout.Infinite, Timeout.Infinite);
                                DisconnectTimer = new System.Threading.Timer(DisconnectTimerTick, null, connectionWaitTimeinMs, Timeout.Infinite);
                            }
                        }
                        else
                        {
                            Helper.Print("NotourBleGattCallback-OnConnectionStateChange", "GATT is null ******************Starting Scan in*****************");
                            BleScanUtil.Start();
                        }
                        break;
                    // After a disconnect, scanning restarts so the reader can be found again.
                    case ProfileState.Disconnected:
                        Helper.Print(nameof(OnConnectionStateChange), "Gatt disconnected");
                        DroidBleManager.IsConnected = false;
                        BleScanUtil.Start();
                        break;
                    case ProfileState.Disconnecting:
                        break;
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug(nameof(OnConnectionStateChange), "error in OnConnectionStateChange: " + ex.Message);
                LogWriter.WriteLog(LogType.Error, nameof(OnConnectionStateChange), "error in OnConnectionStateChange", ex);
            }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            try
            {
                // Android can deliver this callback more than once. The flag is set before the
                // status check, so even a failed discovery is never processed a second time by
                // this instance.
                if (isServiceDiscoverd)
                {
                    return;
                }

                isServiceDiscoverd = true;

            
                if (status != GattStatus.Success)
                {
                    DisconnectGatt(gatt);
                    return;
                }

                // Successful discovery cancels the pending timeout disconnect.
                DisconnectTimer.Change(-1, -1);

                dataService = gatt.GetService(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1500"));
                // Without the data service it returns quietly and leaves the link open; no
                // characteristic setup happens.
                if (dataService == null)
                { return; };

                if (BleScanUtil.DeviceScanner != null)
                {
                    // Progress advances to 0.35 once the data service is found.
                    BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, 0.35d);
                }

                var txlengthCharacteristic = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1505".ToLower()));
                // Starts the registration chain with the length characteristic; OnDescriptorWrite
                // continues it one step per completed descriptor write.
                CharactersticRegistration(txlengthCharacteristic, gatt);
                Helper.Print(nameof(OnDescriptorWrite), "txLenChar set characteristic notification started");

            }
            catch (Exception e)
            {
                LogWriter.WriteLog(LogType.Error, nameof(OnServicesDiscovered), string.Empty, e);
            }
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            var uuid = descriptor.Characteristic.Uuid.ToString().ToUpper();

            // Runs the chain 1505 → 1506 → 1507 → 1504. Android's BluetoothGatt allows one pending
            // operation at a time, so each descriptor write is started only after the previous one
            // completes.
            switch (uuid)
            {

                case "52052C11-E701-4782-99F5-8CE88DBB1505":
                    Helper.Print(nameof(OnDescriptorWrite), "txLenChar set characteristic notification done..");
                    var txDataCharacteristic = descriptor.Characteristic.Service.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1506".ToLower()));
                    CharactersticRegistration(txDataCharacteristic, gatt);
                    Helper.Print(nameof(OnDescriptorWrite), "txDataChar set characteristic notification started");
                    break;

                case "52052C11-E701-4782-99F5-8CE88DBB1506":
                    Helper.Print(nameof(OnDescriptorWrite), "txDataChar txLenChar set characteristic notification done..");
                    var txCrcCharacteristic = descriptor.Characteristic.Service.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1507".ToLower()));
                    CharactersticRegistration(txCrcCharacteristic, gatt);
                    Helper.Print(nameof(OnDescriptorWrite), "txCrcChar set characteristic notification started");
                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1507":
                    Helper.Print(nameof(OnDescriptorWrite), "txCrcChar txLenChar set characteristic notification done..");
                    var rxAckCharacteristic = descriptor.Characteristic.Service.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1504".ToLower()));
                    CharactersticRegistration(rxAckCharacteristic, gatt);
                    Helper.Print(nameof(OnDescriptorWrite), "rxAckChar set characteristic notification started");
                    if (BleScanUtil.DeviceScanner != null)
                    {
                        // Progress reaches 0.45 once the last registration in the chain has been
                        // started.
                        BleScanUtil.DeviceScanner.SetDoorUnlockState(currentReader, 0.45d);
                    }
                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1504":
                    Helper.Print(nameof(OnDescriptorWrite), "rxAckChar txLenChar set characteristic notification done..");
                    break;
            }
        }

        /// <summary>
        /// Turns on local notification for the four characteristics without writing their
        /// configuration descriptors. First throws InvalidOperationException if any UUID is missing
        /// from the service.
        /// </summary>
        public void SetNotify(BluetoothGatt gatt, BluetoothGattService service)
        {
            Helper.Print("In DiscoveredCharacteristic:DataService");

            var txLenChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == "52052C11-E701-4782-99F5-8CE88DBB1505");
            gatt.SetCharacteristicNotification(txLenChar, true);


            var txDataChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == "52052C11-E701-4782-99F5-8CE88DBB1506");
            gatt.SetCharacteristicNotification(txDataChar, true);

            var txCrcChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == "52052C11-E701-4782-99F5-8CE88DBB1507");
            gatt.SetCharacteristicNotification(txCrcChar, true);

            var rxAckChar = service.Characteristics.First(x => x.Uuid.ToString().ToUpper() == "52052C11-E701-4782-99F5-8CE88DBB1504");
            gatt.SetCharacteristicNotification(rxAckChar, true);

            LogWriter.WriteLog(LogType.Info, "DiscoveredCharacteristic", "Characteristics discovered");


        }

        /// <summary>
        /// Being async void, awaits inside let later notifications start before earlier ones
        /// finish, and exceptions are not caught by a caller.
        /// </summary>
        public override async void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);
            switch (characteristic.Uuid.ToString().ToUpper())
            {

                case "52052C11-E701-4782-99F5-8CE88DBB1507":
                    Helper.Print(nameof(OnCharacteristicChanged), "Lock Sent - Data - " + challengeData);
                    // The CRC is only examined after at least one data chunk has set
                    // challengeData.
                    if (challengeData != null)
                    {
                        if (bytesread >= 0)
                        {
                            // Compares the bytes gathered with the header length. More bytes gets
                            // ACK value 04, fewer gets 03. An equal count triggers a CRC16 of
                            // RxBuffer[0..bytesread) against the first two received bytes; a
                            // mismatch gets 02, and a match gets no write.
                            if (bytesread > Rxlength)
                            {
                                var characteristicACK = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1508"));
                                characteristicACK.WriteType = GattWriteType.NoResponse;
                                characteristicACK.SetValue(Helper.StringToByteArray("04"));
                                // Waits up to 300 ms for the previous write to finish, then marks
                                // a write as pending before issuing this one.
                                var written = await IsCharcteristicWritten();
                                IsWroteCharacteristic = false;
                                gatt.WriteCharacteristic(characteristicACK);

                            }
                            else if (bytesread < Rxlength)
                            {
                                var characteristicACK = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1508"));
                                characteristicACK.WriteType = GattWriteType.NoResponse;
                                characteristicACK.SetValue(Helper.StringToByteArray("03"));
                                var written = await IsCharcteristicWritten();
                                IsWroteCharacteristic = false;
                                gatt.WriteCharacteristic(characteristicACK);
                            }
                            else
                            {
                                var rxData = new byte[characteristic.GetValue().Length];
                                Array.Copy(characteristic.GetValue(), 0, rxData, 0, characteristic.GetValue().Length);
                                // For example, with Rxlength 30 and chunks of 20 and 10 bytes,
                                // bytesread is 30, so the CRC is computed over all 30 bytes. The
                                // received value is read by BitConverter.ToInt16 and cast to
                                // ushort for the comparison.
                                if (RxBuffer == null || rxData.Length < 2 || Helper.GenCrc16(RxBuffer, bytesread) != (ushort)BitConverter.ToInt16(rxData, 0))
                                {
                                    var characteristicACK = dataService.GetCharacteristic(UUID.FromString("52052C11-E701-4782-99F5-8CE88DBB1508"));
                                    characteristicACK.WriteType = GattWriteType.NoResponse;
                                    characteristicACK.SetValue(Helper.StringToByteArray("02"));
                                    var written = await IsCharcteristicWritten();
                                    IsWroteCharacteristic = false;
                                    gatt.WriteCharacteristic(characteristicACK);
                                }
                            }
                        }
                    }
                    break;
                case "52052C11-E701-4782-99F7-8CE88DBB1502":
                    Helper.Print(characteristic.Uuid.ToString().ToUpper() + "     " + characteristic.GetValue().ToString());
                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1505":
                    var headerBytes = characteristic.GetValue().ToArray();
                    // The header needs more than 4 bytes: bytes 0–1 give the length, byte 2 the
                    // encryption flag and byte 3 the destination. For shorter headers the previous
                    // values stay, but the buffer and count are still reset below.
                    if (characteristic.GetValue().Length > 4)
                    {
                        // Negative lengths are clamped to 0; for example, bytes 1E 00 give
                        // Rxlength 30 on a little-endian device.
                        Rxlength = Math.Max(BitConverter.ToInt16(headerBytes, 0), (short)0);
                        Rxencrypt = headerBytes[2];
                        RxDest = (Destination)headerBytes[3];
                    }

                    if (firstconnection)
                    {
                        if (RxDest != Destination.Authentication)
                        {
                            Helper.Print(nameof(OnCharacteristicChanged), "Lock really meant to say that it is a challenge... changing ");
                            RxDest = Destination.Authentication;
                        }
                    }

                    firstconnection = false;
                    // A new header always starts a new message, so any partly received message is
                    // discarded.
                    RxBuffer = new byte[Rxlength];
                    bytesread = 0;

                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1506":
                    var dataBytes = characteristic.GetValue();
                    // The chunk becomes an uppercase hex string with the dashes removed. The same
                    // string is matched against status words, passed as the authentication
                    // challenge and searched for the reader serial number.
                    challengeData = BitConverter.ToString(dataBytes).Replace("-", "");
                    Helper.Print(nameof(OnCharacteristicChanged), "Lock Sent - Data - " + challengeData);

                    // Status-word chunks end handling here and are never copied into RxBuffer.
                    if (await OnChallengeReceived(challengeData, gatt))
                    {
                        break;
                    }
                    // Copies at most 20 bytes per chunk; for example, Rxlength 45 with bytesread
                    // 40 gives 5. The clamps below also limit the count to the chunk size and the
                    // space left in the buffer, and make it 0 when there is no buffer.
                    var length = Rxlength > bytesread + 20 ? 20 : Rxlength - bytesread;

                    if (length > characteristic.GetValue().ToArray().Length)
                    {
                        length = characteristic.GetValue().ToArray().Length;
                    }
                    if (RxBuffer == null || length < 0)
                    {
                        length = 0;
                    }
                    else if (length > RxBuffer.Length - bytesread)
                    {
                        length = RxBuffer.Length - bytesread;
                    }
                    if (length > 0)
                    {
                        Buffer.BlockCopy(characteristic.GetValue().ToArray(), 0, RxBuffer, bytesread, length);
                    }
                    // bytesread only grows by what was copied, so after a header it never exceeds
                    // RxBuffer.Length; the CRC handler compares it with Rxlength.
                    bytesread += length;
                    if (RxDest == Destination.Authentication)
                    {
                        Helper.Print("Challange data......");
                        LogWriter.WriteLog(LogType.Info, "OnCharacteristicChanged", string.Format("AuthChallenge found, write security token for:{0}", currentReader.Description));
                        // isAuthenticated makes the authentication command go out once per
                        // instance, however many challenge chunks arrive.
                        if (!isAuthenticated)
                        {
                            NoTourUtility.Percent = 0.5;
                            isAuthenticated = true;
                            await NoTourUtility.WriteAuthenticationCommand(this, dataService, gatt, challengeData, syderoLockDetails, currentReader);
                        }
                    }
                    else if (RxDest == Destination.OperatorServer || RxDest == Destination.ServerOperator)
                    {
                        Helper.Print("Authenticated......");
                        // The unlock command is written once, only while the state is Initial and
                        // only when this chunk's hex contains the reader's serial number
                        // (case-insensitive).
                        if (!isServerCmdWritten && challengeData.ToLower().Contains(currentReader.SerialNumber.ToLower()) && commandState == UnlockCommandState.Initial)
                        {
                            isServerCmdWritten = true;
                            LogWriter.WriteLog(LogType.Info, "OnCharacteristicChanged", string.Format("Authenticated, writing server command to open door:{0}", currentReader.Description));
                            await NoTourUtility.WriteServerCommand(this, dataService, gatt, syderoLockDetails.UnlockServerCommand, syderoLockDetails.TempKey, currentReader, commandState, ReconnectTimer);
                        }
                    }

                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1504":
                    // Acknowledgements from the reader are logged only; they do not affect any
                    // state.
                    var ackBytes = characteristic.GetValue();
                    var rxackstr = BitConverter.ToString(ackBytes).Replace("-", "");
                    Helper.Print(nameof(OnCharacteristicChanged), "Lock Sent - ACK of " + rxackstr);
                    break;

            }
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);

            // Each completed write to the ACK, length, data or CRC characteristic releases the
            // write gate used by IsCharcteristicWritten. GattStatus is not checked, so a failed
            // write also releases it.
            switch (characteristic.Uuid.ToString().ToUpper())
            {
                case "52052C11-E701-4782-99F5-8CE88DBB1508":
                    Helper.Print("We ACKed Lock");
                    IsWroteCharacteristic = true;
                    break;

                case "52052C11-E701-4782-99F5-8CE88DBB1501":
                    Helper.Print("We Wrote Length Char to Lock");
                    IsWroteCharacteristic = true;
                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1502":
                    Helper.Print("We Wrote Data to Lock");
                    IsWroteCharacteristic = true;
                    break;
                case "52052C11-E701-4782-99F5-8CE88DBB1503":
                    Helper.Print("We Wrote CRC to Lock");
                    IsWroteCharacteristic = true;
                    break;
            }
        }
        #endregion

        #region Private methods 

        /// <summary>
        /// Callback method for  Challenge received .
        /// </summary>
        /// <param name="challengeData">data string received.</param>
        /// <param name="gatt">GATT registered.</param>
        private async Task<bool> OnChallengeReceived(string challengeData, BluetoothGatt gatt)
        {
            Helper.Print(nameof(OnChallengeReceived), "challengeData :" + challengeData);
            var isReturn = false;
            switch (challengeData)
            {
                case "FAIL":
                    // Authentication failed
                    isReturn = true;
                    // close stops any later reconnect tick from acting on this session.
                    commandState = UnlockCommandState.close;

                    BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                    {
                        Description = "Authentication Failed.",
                        Id = 0,
                        Status = ActionType.Failed,
                        IsBluetoothOn = true
                    };

                    // break if no internet is there, otherwise if there is internet and authentication failed then we'll need to report failure to server.
                    if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                    {
                        // When offline, it returns false without disconnecting here, so the caller
                        // goes on to buffer and route this chunk.
                        return false;
                    }

                    try
                    {
                        var offlineLockRequest = new OfflineLockRequest()
                        {
                            ReaderDetails = currentReader,
                            CommandState = UnlockCommandState.close,
                            SequenceReset = false
                        };
                        BleScanUtil.DeviceScanner.ReportOfflineAccess(offlineLockRequest);
                        Helper.Print(nameof(OnChallengeReceived), "Report Offline Access Done");
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog(LogType.Error, nameof(OnChallengeReceived), $"Error to report offline access  ", ex);
                    }
                    // The link is dropped even when reporting throws, because the exception is
                    // caught above.
                    DisconnectGatt(gatt);
                    break;
                case "ACED":
                    // Door Opened
                    isReturn = true;
                    Helper.Print(nameof(OnChallengeReceived), "Hurray ******* Door open at:" + DateTime.Now);
                    // Clearing SelectedReaderId means no reader stays selected after a successful
                    // open.
                    App.appData.SelectedReaderId = 0;
                    var isSequenceReset = false;
                    if (commandState == UnlockCommandState.Seq0)
                    {
                        // Seq0 is only set by ReconnectTimerTick, so this marks an open that
                        // happened after a reset command.
                        isSequenceReset = true;
                    }
                    commandState = UnlockCommandState.Completed;
                    if (BleScanUtil.DeviceScanner == null || currentReader == null)
                    {
                        // With no scanner or reader nothing can be shown or reported, and the link
                        // is left connected.
                        return isReturn;
                    }

                    currentReader.DoorOpenTime = DateTime.Now;
                    BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails()
                    {
                        Description = currentReader.Description,
                        Id = currentReader.ReaderId,
                        Status = ActionType.Success,
                        IsBluetoothOn = true
                    };
                    DroidBleManager.IsConnected = false;

                    try
                    {
                        // When offline, the method disconnects at once and skips the report.
                        if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                        {
                            DisconnectGatt(gatt);
                            return isReturn;
                        }

                        var offlineLockRequest = new OfflineLockRequest()
                        {
                            ReaderDetails = currentReader,
                            CommandState = UnlockCommandState.Completed,
                            SequenceReset = isSequenceReset
                        };
                        BleScanUtil.DeviceScanner.ReportOfflineAccess(offlineLockRequest);
                        Helper.Print(nameof(OnChallengeReceived), "Report Offline Access Done");
                        // Keeps the link open for 6 s after the report call before disconnecting.
                        await Task.Delay(6000);
                        DisconnectGatt(gatt);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog(LogType.Error, nameof(OnChallengeReceived), $"Error to report offline access  ", ex);
                    }

                    break;

                case "ACEF":
                    // ACEF causes the seq0 variant of the unlock command to be written, using the
                    // state as it stands now.
                    isReturn = true;
                    Helper.Print(nameof(OnChallengeReceived), "Writting unlock seq0 command..");
                    await NoTourUtility.WriteServerCommand(this, dataService, gatt, syderoLockDetails.UnlockServerCommandSeq0, syderoLockDetails.TempKey, currentReader, commandState, ReconnectTimer);
                    break;
            }
            return isReturn;
        }

        /// <summary>
        /// Disconnects the gatt.
        /// </summary>
        /// <param name="gatt">GATT instance.</param>
        private void DisconnectGatt(BluetoothGatt gatt)
        {
            try
            {
                Handler handler = new Handler(Looper.MainLooper);
                handler.PostDelayed(
                    new Action(() =>
                    {
                        try
                        {
                            if (gatt != null)
                            {
                                Helper.Print(nameof(NoTourBleGattCallback) + "-" + nameof(DisconnectGatt), "Calling Gatt Disconnect");
                                gatt.Disconnect();
                                Thread.Sleep(200);
                                Helper.Print(nameof(NoTourBleGattCallback) + "-" + nameof(DisconnectGatt), "Calling Gatt Close");
                                gatt.Close();
                                // Only the captured parameter is cleared; the Gatt field keeps its
                                // reference.
                                gatt = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            Android.Util.Log.Debug(nameof(DisconnectGatt), ex.Message);
                            LogWriter.WriteLog(LogType.Error, "NotourBleGattCallback-DisconnectGatt", "Error  in disconnecting GATT. :", ex);
                        }
                        finally
                        {
                            // The finally block runs even if Disconnect or Close throws, so both
                            // connection flags are cleared and scanning resumes when the scanner
                            // is enabled.
                            DroidBleManager.IsConnected = IsConnected = false;
                            if (BleScanUtil.DeviceScanner != null && BleScanUtil.DeviceScanner.IsEnabled)
                            {
                                BleScanUtil.Start();
                            }
                        }
                    }), 20);
            }
            catch (Exception e)
            {
                Android.Util.Log.Debug(nameof(DisconnectGatt), e.Message);
                LogWriter.WriteLog(LogType.Error, nameof(DisconnectGatt), "Error  in disconnecting GATT. :", e);
            }
        }

        /// <summary>
        /// Enables local notification, then writes the standard Client Characteristic Configuration
        /// descriptor (0x2902) on the reader. Completion arrives in OnDescriptorWrite, which moves
        /// the chain on. Any exception is logged and ends the chain.
        /// </summary>
        private void CharactersticRegistration(BluetoothGattCharacteristic characteristic, BluetoothGatt gatt)
        {
            try
            {
                var result = gatt.SetCharacteristicNotification(characteristic, true);
                var descriptor = characteristic.GetDescriptor(UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
                characteristic.AddDescriptor(descriptor);

                // The data characteristic 1506 is set to notifications; all the others are set to
                // indications.
                if (characteristic.Uuid.ToString().ToLower() == "52052C11-E701-4782-99F5-8CE88DBB1506".ToLower())
                {
                    descriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
                }
                else
                {
                    descriptor.SetValue(BluetoothGattDescriptor.EnableIndicationValue.ToArray());
                }
                gatt.WriteDescriptor(descriptor);
            }
            catch (Exception e)
            {
                LogWriter.WriteLog(LogType.Error, nameof(CharactersticRegistration), "Error  in disconnecting GATT. :", e);
            }
        }
        #endregion
    }
}
