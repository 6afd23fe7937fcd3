/*
 * Handles geofence transitions delivered by Google Play services. On entry it reports the first
 * triggering geofence's request id through CommunitySelectionManager. On exit it schedules an
 * alarm that broadcasts to ExitReceiver five minutes later.
 */
using Android.App;
using Android.Content;
using Android.Gms.Location;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Services.Concrete;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Droid.Service
{
    [Service]
    public class GeofenceTransitionsIntentService : IntentService
    {
        public static int notificationId = 0;
        private static string communityNumber = string.Empty;
        public static float[] results;
        /// <summary>
        /// The actual work runs on a separate task, and OnHandleIntent waits until the transition
        /// has been processed.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            // Unwrap turns the task of a task into the async body's own task, so Wait blocks until
            // the awaited calls finish, not just until the first await.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var geofencingEvent = GeofencingEvent.FromIntent(intent);
                    int transition = geofencingEvent.GeofenceTransition;
                    // -1 means the intent did not come from a transition alert, so there is
                    // nothing to handle.
                    if (transition == -1)
                        return;
                    // Only the first geofence is used when several trigger in the same event.
                    var triggeringGeofence = geofencingEvent.TriggeringGeofences.FirstOrDefault();
                    if (transition == Geofence.GeofenceTransitionEnter)
                    {
                        await BuildingEntryExit(triggeringGeofence.RequestId);
                    }
                    else if (transition == Geofence.GeofenceTransitionExit)
                    {
                        var triggerIntent = new Intent(Android.App.Application.Context, typeof(ExitReceiver));
                        // The fixed request code 1234 with UpdateCurrent yields the same
                        // PendingIntent each time, so a later exit replaces an alarm that is still
                        // pending instead of adding a second one.
                        var pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, 1234, triggerIntent, PendingIntentFlags.UpdateCurrent);
                        var alarmManager = GetSystemService(Context.AlarmService) as Android.App.AlarmManager;
                        // 1000 * 60 * 5 = 300000 ms, five minutes from now; RtcWakeup with
                        // AllowWhileIdle fires even when the device is asleep or idle.
                        alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, Java.Lang.JavaSystem.CurrentTimeMillis() + (long)(1000 * 60 * 5), pendingIntent);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog(LogType.Android, $"{nameof(GeofenceTransitionsIntentService)}", ex.Message);
                }
            }).Unwrap().Wait();
        }
        public async Task BuildingEntryExit(string requestId)
        {
            try
            {
                ICommunitySelectionManager service = new CommunitySelectionManager();
                if (service == null)
                    return;
                // Failures are logged here rather than passed up to the transition handler.
                await service.RegisterGeofenceEntryExit(requestId);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Android, $"{nameof(BuildingEntryExit)}", ex.Message);
            }
        }
    }
}
