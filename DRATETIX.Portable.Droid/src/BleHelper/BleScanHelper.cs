/*
 * Declares what a Bluetooth scanner must offer: starting and stopping a scan, checking the
 * adapter, and finding a device by MAC address.
 */
using System.Timers;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Content.PM;
using Android.Locations;
using Android.Provider;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Widget;
using Android.Bluetooth;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Droid.AppWidget;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public interface IDeviceScanCallback
    {
        void StartScan();
        void StopScan();
        bool IsBlootoothEnabled();
        BluetoothDevice GetDeviceByMacAddress(string macAddress);
    }

    /// <summary>
    /// Marks where a request came from, either DoorTile or Wedgit.
    /// </summary>
    public enum IntentFrom
    {
        DoorTile,
        Wedgit
    }
}
