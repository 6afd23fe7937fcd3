/*
 * Coordinates BLE scanning and GATT connections to readers through one lazily created shared
 * instance. The constructor picks the Lollipop scanner or the legacy scanner. Scan start and stop
 * are guarded by IsScanStarted under a lock, so repeated calls do nothing. Connection requests
 * resolve a BluetoothDevice, adjust the scan and door timers, and post ConnectGatt to the Android
 * main thread with a callback chosen by the kind of work. The methods return before the connection
 * exists and results arrive through that callback, while the static IsConnected flag, cleared by
 * the two disconnect methods, blocks overlapping connections.
 */
using System;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using Java.Lang;
using Xamarin.Forms;
using Build = Android.OS.Build;
using DebugL = Android.Util.Log;
using Exception = System.Exception;
using LogType = DRATETIX.Portable.Helpers.LogType;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public class DroidBleManager
    {
        private TourBleGattCallback tourBleGattCallback;
        private AuditBleGattCallback auditBleGattCallback;

        private IDeviceScanCallback deviceCallBack;

        private static DroidBleManager bleManager = null;
        private static readonly object BleScannerLocker = new object();
        /// <summary>
        /// Assigned on the main thread by the ConnectToDevice overloads, and cleared by the
        /// disconnect methods and by DeviceScanCallbackL after a registration failure.
        /// </summary>
        public BluetoothGatt BluetoothGatt { get; set; }

        public NoTourBleGattCallback NoTourCallback { get; set; }

        public bool IsScanStarted { get; private set; }

        /// <summary>
        /// RSSI threshold for the current connection; it is -70 when the caller passes 0.
        /// </summary>
        public int ActionRssi { get; private set; }

        public DateTime WaitTime { get; set; }  = DateTime.MinValue;

        /// <summary>
        /// Static, so it spans the whole process. Two overloads set it true at the start of a
        /// connection attempt, and either disconnect method resets it to false in its finally
        /// block.
        /// </summary>
        public static bool IsConnected { get; set; } = false;

        /// <summary>
        /// Uses the same lock object as BeginScanningForDevices and StopScanningForDevices.
        /// </summary>
        public static DroidBleManager Current
        {
            get
            {
                if (bleManager == null)
                {
                    lock (BleScannerLocker)
                    {
                        if (bleManager == null)
                        {
                            bleManager = new DroidBleManager();
                        }
                    }
                }
                return bleManager;
            }
        }

        private DroidBleManager()
        {
            // API 21 and later use the BluetoothLeScanner callback, and older systems use the
            // legacy adapter callback.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                deviceCallBack = DeviceScanCallbackL.Current;
            }
            else
            {
                deviceCallBack = DeviceScanCallback.Current;
            }
        }

        /// <summary>
        /// Begin scanning for BLE devices
        /// </summary>
        public void BeginScanningForDevices()
        {
            lock (BleScannerLocker)
            {
                // A second call while IsScanStarted is true does nothing.
                if (IsScanStarted)
                {
                    return;
                }

                IsScanStarted = true;

                deviceCallBack.StartScan();
            }
        }

        /// <summary>
        /// Stop scanning for BLE devices
        /// </summary>
        public void StopScanningForDevices()
        {
            lock (BleScannerLocker)
            {
                if (!IsScanStarted)
                {
                    return;
                }

                IsScanStarted = false;
                deviceCallBack.StopScan();
            }

        }

        public bool IsBlueToothEnabled
        {
            get
            {
                return deviceCallBack.IsBlootoothEnabled();

            }
        }

        /// <summary>
        /// Connect to BLE device id
        /// </summary>
        /// <param name="macAddress">Device id</param>
        /// <param name="bleDevice">device for connetion</param>
		/// <param name="rssi">action rssi</param>
        public bool ConnectToDevice(string macAddress, BluetoothDevice bleDevice = null, int rssi = 0)
        {
            // Only one connection at a time: a call while IsConnected is true returns false
            // without touching the existing connection.
            if (IsConnected)
            {
                return false;
            }
            // The flag is claimed before the device lookup and released again if no device is
            // found.
            IsConnected = true;
            // Example: an rssi of 0 stores -70, and an rssi of -65 stores -65.
            ActionRssi = rssi == 0 ? -70 : rssi;
            var device = bleDevice == null ? deviceCallBack.GetDeviceByMacAddress(macAddress) : bleDevice;
            if (device == null)
            {
                IsConnected = false;
                return false;
            }
            Helper.Print("ConnectToDevice", "Stop ble scanning");
            // Scanning and classic discovery are both stopped before connecting.
            StopScanningForDevices();
            BluetoothAdapter.DefaultAdapter.CancelDiscovery();
            //refresh timmer
            BleScanUtil.ScanTimer.Change(Build.VERSION.SdkInt > BuildVersionCodes.M ? 5000 : 3000, System.Threading.Timeout.Infinite);
            // ScanTimer fires once after 5000 ms on releases after Marshmallow and after 3000 ms
            // otherwise. DoorProcessTimer fires 200 ms after it, and Timeout.Infinite makes both
            // one-shot.
            BleScanUtil.DoorProcessTimer.Change(Build.VERSION.SdkInt > BuildVersionCodes.M ? 5200 : 3200, System.Threading.Timeout.Infinite);
            try
            {
                Handler handler = new Handler(Looper.MainLooper);
                // ConnectGatt is posted to the main looper, so BluetoothGatt is assigned later and
                // may still be null right after this method returns true.
                handler.Post(new Java.Lang.Runnable(() =>
                    {
                        Helper.Print("ConnectToDevice", "Connecting to the device");
                        var bleCallback = new BleGattCallback();
                        // The overload with a transport argument forces an LE connection and is
                        // used from Marshmallow on. autoConnect is false, so a direct connection
                        // is attempted.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                        {
                            BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, bleCallback, BluetoothTransports.Le);
                        }
                        else
                        {
                            BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, bleCallback);
                        }

                    }));
            }
            catch (Exception e)
            {
                Helper.Print("ConnectToDevice", null, LogType.Error, e);
            }
            return true;
        }

        /// <summary>
        /// Unlike the other overloads, this one neither checks nor sets IsConnected, and it leaves
        /// scanning and the timers as they are.
        /// </summary>
        public bool ConnectToDevice(LockData lockData)
        {
            try
            {
                var device = deviceCallBack.GetDeviceByMacAddress(lockData.ReaderDetails?.ReaderMacAddress);
                if (device == null)
                {
                    return false;
                }
                Handler handler = new Handler(Looper.MainLooper);

                handler.Post(new Java.Lang.Runnable(() =>
                {
                    try
                    {
                        Helper.Print("ConnectToDevice", "Connecting to the device");
                        // TouringData gets a TourBleGattCallback and AuditingData gets an
                        // AuditBleGattCallback. For any other LockData type nothing is connected,
                        // yet the method still returns true.
                        if (lockData is TouringData touringData)
                        {
                            tourBleGattCallback = new TourBleGattCallback(touringData);

                            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                            {
                                BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, tourBleGattCallback, BluetoothTransports.Le);
                            }
                            else
                            {
                                BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, tourBleGattCallback);
                            }
                        }
                        else if (lockData is AuditingData)
                        {
                            auditBleGattCallback = new AuditBleGattCallback(lockData as AuditingData);
                            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                            {
                                BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, auditBleGattCallback, BluetoothTransports.Le);
                            }
                            else
                            {
                                BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, auditBleGattCallback);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Helper.Print("ConnectToDevice", null, LogType.Error, ex);
                    }
                }));
            }
            catch (Exception e)
            {
                Helper.Print("ConnectToDevice", null, LogType.Error, e);
            }

            return true;
        }

        public bool ConnectToDevice(string macAddress, OfflineLockDetail offlineLockDetail, UnlockCommandState commandState, BluetoothDevice bleDevice = null, int rssi = 0, IntentFrom intentFrom = IntentFrom.DoorTile)
        {
            // Here the device is resolved before the IsConnected check, so a missing device
            // returns false without claiming the flag.
            var device = bleDevice == null ? deviceCallBack.GetDeviceByMacAddress(macAddress) : bleDevice;

            if (device == null)
            {
                return false;
            }
            if (IsConnected)
            {
                return false;
            }
            IsConnected = true;
            ActionRssi = rssi == 0 ? -70 : rssi;
            Helper.Print("ConnectToDevice", "Stop ble scanning");
            // On Samsung devices the scan is left running during the connection.
            if (!Build.Manufacturer.Equals("samsung", StringComparison.OrdinalIgnoreCase))
                StopScanningForDevices();
            BluetoothAdapter.DefaultAdapter.CancelDiscovery();

            //refresh timmer
            BleScanUtil.ScanTimer.Change(7000, System.Threading.Timeout.Infinite);
            // Both timers are set to a single 7000 ms run regardless of Android version.
            BleScanUtil.DoorProcessTimer.Change(7000, System.Threading.Timeout.Infinite);
            try
            {
                Handler handler = new Handler(Looper.MainLooper);
                handler.Post(new Java.Lang.Runnable(() =>
                {
                    Helper.Print("ConnectToDevice", "Connecting to the device");
                    // The callback is kept in NoTourCallback so that other code can reach it.
                    NoTourCallback = new NoTourBleGattCallback(offlineLockDetail, commandState, intentFrom);
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, NoTourCallback, BluetoothTransports.Le);
                    }
                    else
                    {
                        BluetoothGatt = device.ConnectGatt(Android.App.Application.Context, false, NoTourCallback);
                    }
                }));
            }
            catch (Exception e)
            {
                Helper.Print("ConnectToDevice", string.Empty, LogType.Error, e);
                // Unlike the first overload, a failure to post the connection returns false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disconnect the gatt connection
        /// </summary>
        public void DisconnectGatt()
        {
            try
            {
                Handler handler = new Handler(Looper.MainLooper);
                // Runs on the main thread 20 ms later. Disconnect is given 200 ms before Close,
                // and the main thread is blocked for that time.
                handler.PostDelayed(new Java.Lang.Runnable((delegate
                {
                    try
                    {
                        if (BluetoothGatt != null)
                        {
                            BluetoothGatt.Disconnect();
                            System.Threading.Thread.Sleep(200);
                            BluetoothGatt.Close();

                            BluetoothGatt = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Helper.Print("DisconnectGatt", string.Empty, LogType.Error, e);
                    }
                    finally
                    {
                        // Cleared even when closing throws, so the next ConnectToDevice is not
                        // blocked.
                        IsConnected = false;
                    }
                })), 20);
            }
            catch (Exception e)
            {
                Helper.Print("DisconnectGatt", string.Empty, LogType.Error, e);
            }
        }

        public void DisconnectGattConnection()
        {
            try
            {
                Handler handler = new Handler(Looper.MainLooper);
                handler.PostDelayed(new Java.Lang.Runnable((delegate
                {
                    try
                    {
                        if (BluetoothGatt != null)
                        {
                            BluetoothGatt.Disconnect();
                            System.Threading.Thread.Sleep(200);
                            BluetoothGatt.Close();

                            BluetoothGatt = null;
                        }
                        // Besides closing GATT, this method disposes the timers of the tour and
                        // audit callbacks and drops their references, which DisconnectGatt does
                        // not do.
                        if (tourBleGattCallback != null)
                        {
                            tourBleGattCallback.DisposeTimers();
                            tourBleGattCallback = null;
                        }
                        if (auditBleGattCallback != null)
                        {
                            auditBleGattCallback.DisposeTimers();
                            auditBleGattCallback = null;
                        }

                    }
                    catch (Exception e)
                    {
                        Helper.Print("DisconnectGattConnection", string.Empty, LogType.Error, e);
                    }
                    finally
                    {
                        IsConnected = false;
                    }
                })), 20);
            }
            catch (Exception e)
            {
                Helper.Print("DisconnectGattConnection", string.Empty, LogType.Error, e);
            }
        }
    }
}
