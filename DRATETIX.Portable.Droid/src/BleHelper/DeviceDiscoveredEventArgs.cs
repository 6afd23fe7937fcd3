/*
 * Carries one BLE advertisement that passed filtering: the device, its RSSI, the raw advertisement
 * bytes and the ScanRecord parsed from them.
 */
using Android.Bluetooth;
using DRATETIX.Portable.Models;

namespace DRATETIX.Portable.Droid.BleHelper
{
    /// <summary>
    /// Device discovered event arguments.
    /// </summary>
    public class DeviceDiscoveredEventArgs
    {
        public BluetoothDevice Device;
        public int Rssi;
        public byte[] ScanRecord;
        public ScanRecord ScanRecordDetails;
    }
}
