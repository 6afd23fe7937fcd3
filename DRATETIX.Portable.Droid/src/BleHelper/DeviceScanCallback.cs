/*
 * Scans for BLE readers through the legacy BluetoothAdapter LE scan API, which is used on systems
 * below Lollipop. A single lazily created instance holds the adapter and is passed to the platform
 * as the scan callback, so StartScan and StopScan work on that same instance. Each advertisement
 * is filtered by signal strength and by its parsed reader data. Advertisements that pass go into
 * DiscoverDeviceList, keyed by MAC address, for other code to drain.
 */
using System;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Models;
using Debug = Android.Util.Log;
using Ble = Android.Bluetooth;
using Application = Android.App.Application;
using Xamarin.Forms;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public class DeviceScanCallback : Java.Lang.Object, BluetoothAdapter.ILeScanCallback, Handler.ICallback, IDeviceScanCallback
    {
        private static DeviceScanCallback deviceScanCallback = null;
        private static readonly object deviceScanCallbackLocker = new object();

        BluetoothAdapter BluetoothAdapter;

        /// <summary>
        /// True only when an adapter was obtained and Bluetooth is switched on.
        /// </summary>
        public bool IsBlootoothEnabled()
        {
            return BluetoothAdapter != null && BluetoothAdapter.IsEnabled ? true : false;
        }

        /// <summary>
        /// Initializes the deviceScanCallback class.
        /// </summary>
        public static DeviceScanCallback Current
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building an
                // instance.
                if (deviceScanCallback == null)
                {
                    lock (deviceScanCallbackLocker)
                    {
                        if (deviceScanCallback == null)
                        {
                            deviceScanCallback = new DeviceScanCallback();
                        }
                    }
                }

                return deviceScanCallback;
            }

        }

        private object scanCalbackLocker = new object();

        private DeviceScanCallback()
        {
            var bluetoothManager = (BluetoothManager)Application.Context.GetSystemService(Context.BluetoothService);
            BluetoothAdapter = bluetoothManager.Adapter;
        }

        #region LE SCAN
        /// <summary>
        /// Api level lower than 21 BLE scan callback
        /// </summary>
        /// <param name="device">Device.</param>
        /// <param name="rssi">Rssi.</param>
        /// <param name="scanRecord">Scan record.</param>
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            try
            {
                //stop scan if there is no registeration
                if (BleScanUtil.DeviceScanner == null || !BleScanUtil.DeviceScanner.IsEnabled)
                {
                    // Scanning stops when no scanner is registered or enabled, but the
                    // advertisement already received is still processed below.
                    StopScan();
                }
                // Readings below -100 dBm are ignored, and 0 is treated as no reading. For
                // example, -105 is dropped while -100 passes.
                if (rssi < -100) return;
                if (rssi == 0) return;
                ScanRecord scanRecordDetails = BleUtilities.ScanData(scanRecord);
                // Only advertisements that parse into a record with a positive ReaderId count as
                // readers.
                if (scanRecordDetails == null || scanRecordDetails.ReaderId <= 0) return;
                // Entries are keyed by device address, so repeated adverts from one reader replace
                // its earlier entry.
                DiscoverDeviceList.Add(new DeviceDiscoveredEventArgs
                {
                    Device = device,
                    Rssi = rssi,
                    ScanRecord = scanRecord,
                    ScanRecordDetails = scanRecordDetails
                });
            }
            catch (Exception e)
            {

                Debug.Debug("OnLeScan", e.Message);

            }

        }

        public BluetoothDevice GetDeviceByMacAddress(string macAddress)
        {
            // Resolves the device through the default adapter rather than the stored field, and
            // returns null while Bluetooth is off.
            return IsBlootoothEnabled() ? BluetoothAdapter.DefaultAdapter.GetRemoteDevice(macAddress) : null;
        }

        /// <summary>
        /// Begin performing a device scan and notify for any matching devices
        /// </summary>
        public void StartScan()
        {

            if (BluetoothAdapter != null)
            {
                // StartLeScan returns false when the scan could not be started. The adapter is
                // then fetched again for a later attempt, but this call does not retry.
                var scanStart = BluetoothAdapter.StartLeScan(this);
                if (!scanStart)
                {
                    var bluetoothManager = (BluetoothManager)Application.Context.GetSystemService(Context.BluetoothService);
                    BluetoothAdapter = bluetoothManager.Adapter;
                }
            }
        }

        /// <summary>
        /// Stop the scan process
        /// </summary>
        public void StopScan()
        {
            // Errors from stopping are swallowed, so callers, including OnLeScan, are not
            // interrupted.
            try
            {
                if (BluetoothAdapter != null)
                {
                    BluetoothAdapter.StopLeScan(this);
                }

            }
            catch (Exception)
            {

            }

        }

        #endregion

        public bool HandleMessage(Message msg)
        {
            // Reports every message as handled.
            return true;
        }

    }
}
