/*
 * Scans for BLE readers through the BluetoothLeScanner API, which is used from Lollipop on. A
 * single lazily created instance is both the scan callback and the object that starts and stops
 * scans. The scanner handle is fetched again from the default adapter wherever it is still null,
 * since it can be missing while Bluetooth is off. Results pass the same signal and reader-data
 * checks as the legacy scanner and are added to DiscoverDeviceList. Registration failures tear
 * down the GATT connection held by DroidBleManager, and the third one also restarts scanning
 * through BleScanUtil.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using Application = Android.App.Application;
using BluetoothManager = Android.Bluetooth.BluetoothManager;
using Context = Android.Content.Context;
using Debug = Android.Util.Log;
using Xamarin.Forms;
using System.Linq;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public class DeviceScanCallbackL : Android.Bluetooth.LE.ScanCallback, IDeviceScanCallback
    {
        private static DeviceScanCallbackL deviceScanCallbackL = null;
        private static readonly object deviceScanCallbackLLocker = new object();
        private BluetoothLeScanner bleScanner;

        public List<DeviceDiscoveredEventArgs> ScanDevice { get; set; } = new List<DeviceDiscoveredEventArgs>();

        public BluetoothDevice GetDeviceByMacAddress(string macAddress)
        {
            // Returns null while Bluetooth is off or no adapter exists.
            return IsBlootoothEnabled() ? BluetoothAdapter.DefaultAdapter.GetRemoteDevice(macAddress) : null;
        }

        public bool IsBlootoothEnabled()
        {
            // False when the device has no adapter or Bluetooth is switched off.
            return BluetoothAdapter.DefaultAdapter == null || !BluetoothAdapter.DefaultAdapter.IsEnabled ? false : true;
        }

        public static DeviceScanCallbackL Current
        {
            get
            {
                // Double-checked locking, so only one instance is built even when threads race on
                // first access.
                if (deviceScanCallbackL == null)
                {
                    lock (deviceScanCallbackLLocker)
                    {
                        if (deviceScanCallbackL == null)
                        {
                            deviceScanCallbackL = new DeviceScanCallbackL();
                        }
                    }
                }
                return deviceScanCallbackL;
            }
        }

        private DeviceScanCallbackL()
        {
            // Construction does not throw: a failure to read the scanner is logged, and bleScanner
            // stays null until a later call fetches it.
            try
            {
                ScanDevice = new List<DeviceDiscoveredEventArgs>();
                bleScanner = BluetoothAdapter.DefaultAdapter?.BluetoothLeScanner;
            }
            catch (Exception ex)
            {
                Debug.Debug("DeviceScanCallbackL", ex.Message);
            }
        }

        /// <summary>
        /// Counts ApplicationRegistrationFailed errors since the last restart. OnScanFailed resets
        /// it only after it requests a restart.
        /// </summary>
        int _scanFailedCounter = 0;
        #region LScan
        public override void OnScanResult(Android.Bluetooth.LE.ScanCallbackType callbackType, ScanResult result)
        {
            try
            {
                //stop scan when no one is not searching and try to connect 
                if (BleScanUtil.DeviceScanner == null || !BleScanUtil.DeviceScanner.IsEnabled)
                {
                    // Scanning stops when no scanner is registered or enabled, yet this result is
                    // still processed below.
                    StopScan();
                }

                base.OnScanResult(callbackType, result);

                // Uses the same limits as the legacy scanner: a reading below -100 dBm or exactly
                // 0 is dropped.
                if (result.Rssi < -100) return;
                if (result.Rssi == 0) return;
                DRATETIX.Portable.Models.ScanRecord scanRecordDetails = BleUtilities.ScanData(result.ScanRecord.GetBytes());
                // Records with no parsed data, or with a ReaderId of 0 or less, are not treated as
                // readers.
                if (scanRecordDetails == null || scanRecordDetails.ReaderId <= 0) return;
                DiscoverDeviceList.Add(new DeviceDiscoveredEventArgs
                {
                    Device = result.Device,
                    Rssi = result.Rssi,
                    ScanRecord = result.ScanRecord.GetBytes(),
                    ScanRecordDetails = scanRecordDetails
                });
                Debug.Debug("Scan Result:", result.Rssi.ToString());
            }
            catch (Exception e)
            {
                Debug.Debug("OnScanResult", e.Message);
            }
        }

        public override void OnScanFailed(Android.Bluetooth.LE.ScanFailure errorCode)
        {
            try
            {
                LogWriter.WriteLog(LogType.Info, "OnScanFailed", "***ScanFailure -ApplicationRegistrationFailed***");
                if (bleScanner == null)
                {
                    bleScanner = BluetoothAdapter.DefaultAdapter?.BluetoothLeScanner;
                }
                // Pending batched results are flushed before any recovery, whatever the error
                // code.
                bleScanner?.FlushPendingScanResults(this);

                if (errorCode == Android.Bluetooth.LE.ScanFailure.ApplicationRegistrationFailed)
                {
                    _scanFailedCounter += 1;
                    // Each registration failure disconnects, closes and releases the current GATT
                    // connection, if there is one, and clears the reference so a new connection
                    // can be made.
                    if (DroidBleManager.Current != null && DroidBleManager.Current.BluetoothGatt != null)
                    {
                        DroidBleManager.Current.BluetoothGatt.Disconnect();
                        DroidBleManager.Current.BluetoothGatt.Close();
                        DroidBleManager.Current.BluetoothGatt.UnregisterFromRuntime();
                        DroidBleManager.Current.BluetoothGatt = null;

                    }
                    // Example: the first and second failures only tear down GATT. The third also
                    // restarts scanning and resets the count to 0, provided a scanner is still
                    // enabled; otherwise the count keeps growing.
                    if (_scanFailedCounter >= 3)
                    {
                        if (BleScanUtil.DeviceScanner != null && BleScanUtil.DeviceScanner.IsEnabled)
                        {
                            BleScanUtil.Start();
                            _scanFailedCounter = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Debug("OnScanFailed", ex.Message);
            }
        }


        /// <summary>
        /// Begin performing a device scan and notify for any matching devices
        /// </summary>
        public void StartScan()
        {
            try
            {
                //set some filters
                BleScanUtil.ServiceUUIDs = !string.IsNullOrWhiteSpace(App.appData?.ReaderServiceUUID) ?
                    App.appData?.ReaderServiceUUID.Split(',').ToList() : new List<string>();
                // ServiceUUIDs is rebuilt on each start from the comma-separated ReaderServiceUUID
                // setting, or starts empty when that setting is blank. A fixed UUID is always
                // appended, so the list holds at least one entry.
                BleScanUtil.ServiceUUIDs.Add("52052C11-E701-4782-99F5-8CE88DBB1500");
                var builder = new ScanSettings.Builder();

                //scan in low latency mode
                builder.SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency);

                 ScanSettings scanSettings = builder.Build();
                List<ScanFilter> scanFilters = null;
                if (BleScanUtil.ServiceUUIDs != null && BleScanUtil.ServiceUUIDs.Count > 0)
                {
                    var filters = new List<ScanFilter>();

                    foreach (var serviceId in BleScanUtil.ServiceUUIDs)
                    {
                        var scanFiltersBuilder = new ScanFilter.Builder();
                        // ParcelUuid.FromString throws on an entry that is not a valid UUID, which
                        // sends this method to the catch block before any scan starts.
                        scanFiltersBuilder.SetServiceUuid(Android.OS.ParcelUuid.FromString(serviceId));
                        filters.Add(scanFiltersBuilder.Build());
                    }
                }

                if (bleScanner == null)
                {
                    bleScanner = BluetoothAdapter.DefaultAdapter?.BluetoothLeScanner;
                }

                if (bleScanner != null)
                {
                     // Current is the same singleton as this instance, so StopScan can stop the
                     // scan with the same callback.
                     bleScanner.StartScan(scanFilters, scanSettings, Current);
                }
            }
            catch (Exception ex)
            {
                Debug.Debug("StartScan", ex.Message);
            }
        }
        /// <summary>
        /// Stop the scan process
        /// </summary>
        public void StopScan()
        {
            try
            {
                // The scanner is fetched lazily, as in StartScan.
                if (bleScanner == null)
                {
                    bleScanner = BluetoothAdapter.DefaultAdapter?.BluetoothLeScanner;
                }
                if (bleScanner != null)
                {
                    // Flushing first delivers any results the controller has batched before the
                    // scan is stopped.
                    bleScanner.FlushPendingScanResults(Current);
                    bleScanner.StopScan(Current);
                }
            }
            catch (Exception ex)
            {
                Debug.Debug("StopScan", ex.Message);
            }

        }

        #endregion

    }
}
