/*
 * Runs one short GATT session per reader: connecting, discovering services, writing a credential
 * value and then tearing the link down so scanning can resume. When the link comes up, service
 * discovery is posted to the main looper. A successful discovery looks up the service and the
 * credential characteristic, writes a buffer built from the device address and the action RSSI,
 * and updates the matching entry in App.BLEReaderDetails. Every failure path and every write
 * completion goes through DisconnectGatt, which disconnects and closes after a short delay,
 * restarts scanning and clears DroidBleManager.IsConnected.
 */
using System;
using Android.OS;
using Android.Bluetooth;
using Android.Runtime;
using System.Linq;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;

namespace DRATETIX.Portable.Droid.BleHelper
{
    /// <summary>
    /// BleGattCallback is necessary to handle callback from Gatt
    /// If we send request to connect to device, we callback will return the state of device at starting, here we are connecting and as soon as it is connected, we will need to discover services
    /// this call back will allow us to do it.
    /// </summary>
    public class BleGattCallback : BluetoothGattCallback, Handler.ICallback
    {
        /// <summary>
        /// Define maximum failure count allowed after which Gatt connection should start afresh
        /// </summary>
        private const int processFailedCountLimit = 5;

        /// <summary>
        /// A non-success status is logged, and only status 133 forces a disconnect here. Other
        /// error statuses still fall through to the newState switch below.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            try
            {
                if (status != GattStatus.Success)
                {
                    Helper.Print("OnConnectionStateChange","Got GATT error with GattStatus as : " + status.ToString());
                    Helper.Print("OnConnectionStateChange", "Gatt Error with GattStatus as " + status.ToString());
                    //Status 133 means 'device not found', and Gatt is unable to connect , that's why we are closing the connection
                    if ((int)status == 133)
                    {
                        Helper.Print("OnConnectionStateChange", "Trying to unregister device from runtime");
                        gatt.Device.UnregisterFromRuntime();
                        // The flag is cleared at once rather than waiting for the delayed reset in
                        // DisconnectGatt's finally block.
                        DroidBleManager.IsConnected = false;
                        DisconnectGatt(gatt);
                    }
                }
                try
                {
                    // This has its own try block, so a failure to clear the discovered list does
                    // not stop the state handling below.
                    DiscoverDeviceList.Clear();
                }
                catch (Exception ds)
                {
                    global::Android.Util.Log.Debug("bleapp", "OnConnectionStateChange clear discovered devices" + ds.Message);
                }

                switch (newState)
                {
                    //Device is connected now
                    case ProfileState.Connected:
                        // A working connection resets GattErrorCount on every known reader. The
                        // null-conditional call skips this when no reader list is loaded.
                        App.BLEReaderDetails?.ForEach((x => { x.GattErrorCount = 0; }));

                        Helper.Print("BleGattCallback-OnConnectionStateChange", "Good GATT, lets discover its services ");
                        Handler handler = new Handler(Looper.MainLooper);
                        if (gatt != null)
                        {
                            // Service discovery is posted to the main looper rather than called on
                            // the callback thread. If the request cannot be started, the link is
                            // closed here; a discovery that fails later shows up as
                            // OnServicesDiscovered with a non-success status.
                            handler.Post(() =>
                            {
                                bool discoverServices = gatt.DiscoverServices();
                                if (!discoverServices)
                                {
                                    DisconnectGatt(gatt);
                                }
                            });
                        }
                        else
                        {
                            // With no GATT object there is nothing to discover, so scanning is
                            // restarted directly.
                            Helper.Print("BleGattCallback-OnConnectionStateChange", "GATT is null ******************Starting Scan in*****************");
                            BleScanUtil.Start();
                        }

                        break;
                    //Device has been disconnected
                    case ProfileState.Disconnected:

                        App.BLEReaderDetails?.ForEach((x => { x.GattErrorCount = 0; }));

                        // The object is closed here as well as in DisconnectGatt, so its client
                        // resources are released even when the disconnect came from the remote
                        // side.
                        gatt?.Close();

                        //In case, if there is no request for Presence, we will start scanning continuously if not been connected
                        if (!DroidBleManager.IsConnected)
                        {

                            DroidBleManager.IsConnected = false;
                            // Scanning restarts only when the flag was already false at the check
                            // above.
                            BleScanUtil.Start();
                        }
                        Helper.Print("BleGattCallback-OnConnectionStateChange", "Got Connection state : " + newState);

                        // The flag is cleared after the check, so a link still flagged as
                        // connected ends here without restarting the scan.
                        DroidBleManager.IsConnected = false;
                        break;
                    // Disconnecting is ignored, and cleanup waits for the Disconnected callback.
                    case ProfileState.Disconnecting:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so the callback thread is not broken.
                global::Android.Util.Log.Debug("OnConnectionStateChange", ex.Message);
                LogWriter.WriteLog(LogType.ERROR, "OnConnectionStateChange", string.Empty, ex, false);
            }
        }



        /// <summary>
        /// Each failed step below calls DisconnectGatt and returns, which also restarts scanning,
        /// so the session never stays open without a pending write.
        /// </summary>
        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            Helper.Print("BleGattCallback - OnServicesDiscovered", "In service discovered");
            if (status != GattStatus.Success)
            {
                DisconnectGatt(gatt);
                return;
            }

            try
            {
                BluetoothGattService serviceToUse = gatt.GetService(Java.Util.UUID.FromString(Constants.ServiceUuid));
                if (serviceToUse == null)
                {
                    DisconnectGatt(gatt);
                    return;
                }

                BluetoothGattCharacteristic charToWrite = serviceToUse.GetCharacteristic(Java.Util.UUID.FromString(Constants.CredentialCharacteristicUuid));
                if (charToWrite == null)
                {
                    DisconnectGatt(gatt);
                    return;
                }

                // The payload depends on the reader address and on ActionRssi narrowed to short. A
                // null buffer means no credential can be sent, so the link is dropped.
                byte[] buffer = DroidBleUtilities.GetCharacteristicData(gatt.Device.Address, (short)DroidBleManager.Current.ActionRssi);

                if (buffer == null)
                {
                    DisconnectGatt(gatt);
                    return;
                }

                charToWrite.SetValue(buffer);

                Helper.Print("BleGattCallback - OnServicesDiscovered", "******  Hurray, Writting characteristics. DONE******");

                // The write completes asynchronously in OnCharacteristicWrite, and that callback
                // closes the connection.
                gatt.WriteCharacteristic(charToWrite);

                // The reader is matched by MAC address, ignoring case and skipping entries with a
                // blank address. If nothing matches, the write has already been issued but no
                // reader state is updated.
                var presenceRdrDetails = App.BLEReaderDetails.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.ReaderMacAddress) && x.ReaderMacAddress.Equals(gatt.Device.Address, StringComparison.InvariantCultureIgnoreCase));

                if (presenceRdrDetails == null)
                {
                    return;
                }

                // DoorClose stamps the presence write time and marks presence as sent. DoorOpen
                // stamps the open time, publishes the door for display and clears presence on all
                // readers. Any other value leaves the state unchanged.
                if (presenceRdrDetails.NotifyDoorOpen == DoorAction.DoorClose)
                {
                    presenceRdrDetails.PresenceWriteTime = DateTime.Now;
                    presenceRdrDetails.PresenceStatus = true;
                }
                else if (presenceRdrDetails.NotifyDoorOpen == DoorAction.DoorOpen)
                {
                    presenceRdrDetails.DoorOpenTime = DateTime.Now;

                    if (BleScanUtil.DeviceScanner != null)
                    {
                        // The display entry is set only when a scanner instance exists.
                        BleScanUtil.DeviceScanner.ReaderToDisplay = new DoorDetails { Id = presenceRdrDetails.ReaderId, Description = presenceRdrDetails.Description, IsBluetoothOn = DroidBleManager.Current.IsBlueToothEnabled, Status = DRATETIX.Portable.Models.ActionType.Open };
                    }

                    App.BLEReaderDetails.ForEach((item) =>
                    {
                        item.PresenceStatus = false;
                    });
                }
            }
            catch (Exception ex)
            {
                // The link is dropped before logging, so scanning resumes even when the logging
                // call throws.
                DisconnectGatt(gatt);
                LogWriter.WriteLog(LogType.ERROR, "OnServicesDiscovered", string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Runs whatever the status, so each connection carries a single write before it is torn
        /// down.
        /// </summary>
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            DisconnectGatt(gatt);
        }

        /// <summary>
        /// Runs the teardown on the main looper 20 ms later. Disconnect comes first and then Close,
        /// which frees the client so another device can be connected.
        /// </summary>
        public void DisconnectGatt(BluetoothGatt gatt)
        {
            try
            {
                Handler handler = new Handler(Looper.MainLooper);
                handler.PostDelayed(() =>
                {
                    try
                    {
                        if (gatt != null)
                        {
                            Helper.Print("BleGattCallback-DisconnectGatt", "Calling Gatt Disconnect");
                            gatt.Disconnect();

                            Helper.Print("BleGattCallback-DisconnectGatt", "Calling Gatt Close");
                            //Close the connection, So, it can be connected to other devices.
                            gatt.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        global::Android.Util.Log.Debug("DisconnectGatt", ex.Message);
                        Helper.Print("BleGattCallback-DisconnectGatt", "Error  in disconnecting GATT.");
                    }
                    finally
                    {
                        // The finally block restarts scanning and clears the connected flag even
                        // when gatt is null or the disconnect throws.
                        BleScanUtil.Start();
                        DroidBleManager.IsConnected = false;
                    }
                }, 20);
            }
            catch (Exception ex)
            {
                Helper.Print("BleGattCallback-DisconnectGatt", "Error  in disconnecting GATT.", LogType.ERROR, ex);
            }
        }

        /// <summary>
        /// Reports every message as handled without acting on it. The Handler instances created
        /// above use only the main looper and not this callback.
        /// </summary>
        public bool HandleMessage(Message msg)
        {
            return true;
        }
    }
}
