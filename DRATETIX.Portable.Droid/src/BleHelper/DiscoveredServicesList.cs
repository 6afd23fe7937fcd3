/*
 * Holds discovered reader services keyed by ReaderId, with the same replace-on-add and
 * drain-on-read behaviour as DiscoverDeviceList. A later Add for an existing ReaderId overwrites
 * the stored entry. All returns every stored entry once, then clears the map so the next call
 * starts empty.
 */
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace DRATETIX.Portable.Droid.BleHelper
{
    public class DiscoveredServicesList
    {
        private static ConcurrentDictionary<int, DiscoveredServices> discoveredServices { get; set; } = new ConcurrentDictionary<int, DiscoveredServices>();

        private static List<DiscoveredServices> tempList;

        public static void Add(DiscoveredServices service)
        {
            discoveredServices.AddOrUpdate(service.ReaderId, service, (key, val) =>
            {
                return val = service;
            });
        }

        public static void AddRange(List<DiscoveredServices> services)
        {
            foreach (var iteam in services)
            {
                discoveredServices.AddOrUpdate(iteam.ReaderId, iteam, (key, val) =>
                {
                    return val = iteam;
                });
            }
        }

        /// <summary>
        /// Consumers that need the data again must keep the returned list, because the map is
        /// cleared.
        /// </summary>
        public static List<DiscoveredServices> All()
        {
            tempList = new List<DiscoveredServices>(discoveredServices.Select(x => x.Value));
            discoveredServices.Clear();
            return tempList;
        }

        public static void Clear()
        {
            if (discoveredServices != null)
                discoveredServices.Clear();
        }

    }
}
