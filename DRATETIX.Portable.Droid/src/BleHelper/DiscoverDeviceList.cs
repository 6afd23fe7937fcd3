/*
 * Collects discovered reader devices from both scan callbacks into one map keyed by MAC address
 * and lets consumers drain it. Adding an entry for a known address replaces the earlier one, so
 * only the latest advertisement per device is kept. All returns a snapshot and empties the map, so
 * each entry is handed out once.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public static class DiscoverDeviceList
    {
        private static ConcurrentDictionary<string, DeviceDiscoveredEventArgs> discoveredDevices { get; set; } = new ConcurrentDictionary<string, DeviceDiscoveredEventArgs>();

        private static List<DeviceDiscoveredEventArgs> tempList;

        public static void Add(DeviceDiscoveredEventArgs device)
        {
            Task.Delay(5);
            // Example: two adverts from the same address at -80 and then -60 leave one entry with
            // RSSI -60.
            discoveredDevices.AddOrUpdate(device.Device.Address, device, (key, val) =>
            {
                return val = device;
            });
        }

        public static void AddRange(List<DeviceDiscoveredEventArgs> devices)
        {
            foreach (var iteam in devices)
            {
                discoveredDevices.AddOrUpdate(iteam.Device.Address, iteam, (key, val) =>
                {
                    return val = iteam;
                });
            }
        }

        public static List<DeviceDiscoveredEventArgs> All()
        {
            tempList = new List<DeviceDiscoveredEventArgs>(discoveredDevices.Select(x => x.Value));
            discoveredDevices.Clear();
            return tempList;
        }

        public static void Clear()
        {
            if (discoveredDevices != null)
                discoveredDevices.Clear();
        }


    }
}
