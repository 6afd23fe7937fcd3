/*
 * Holds a reader id together with a GATT service and one of its characteristics.
 */
using Android.Bluetooth;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public class DiscoveredServices
    {
        public int ReaderId { get; set; }
        public BluetoothGattService BluetoothGattService { get; set; }
        public BluetoothGattCharacteristic BluetoothGattCharacteristic { get; set; }
    }
}
