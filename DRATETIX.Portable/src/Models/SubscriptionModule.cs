/*
 * Names four subscription modules, each pinned to an explicit integer value.
 */
namespace DRATETIX.Portable.Models
{
    public enum SubscriptionModule
    {
        Glimpse = 41,
        RemoteUnlockWithNoGeofence = 59,
        RemoteUnlockWithGeofence = 57,
        ServiceRequest = 60
    }
}
