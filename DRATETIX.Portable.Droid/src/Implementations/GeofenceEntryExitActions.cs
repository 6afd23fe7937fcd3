/*
 * Android Xamarin.Forms dependency for IGeoFenceEntryExit: a monitoring request for a community
 * list is handed to the shared GeofenceEntryExitHelper singleton, which registers one geofence per
 * community.
 */
using System.Collections.Generic;
using DRATETIX.Entities;
using DRATETIX.Portable.Droid.Implementations;
using DRATETIX.Portable.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.GeofenceEntryExitActions))]
namespace DRATETIX.Portable.Droid.Implementations
{
    public class GeofenceEntryExitActions : IGeoFenceEntryExit
    {
        public void DestroyLocationService()
        {
        }

        public void MoniterGeoFenceEntryExit(List<Community> community)
        {
            GeofenceEntryExitHelper.Instance.StartLocationService(community);
        }

    }
}
