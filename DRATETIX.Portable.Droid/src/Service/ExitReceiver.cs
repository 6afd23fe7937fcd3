/*
 * Broadcast receiver that GeofenceTransitionsIntentService's exit alarm is addressed to.
 */
using Android.Content;

namespace DRATETIX.Portable.Droid.Service
{
    [BroadcastReceiver]
    public class ExitReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
        }
    }
}
