/*
 * Registers circular enter/exit geofences with Google Play Services for a list of communities and
 * routes transitions to GeofenceTransitionsIntentService. StartLocationService checks
 * fine-location permission and creates the GeofencingClient if needed. It then rebuilds
 * geofenceList through PopulateGeofenceList, removes fences registered earlier through the cached
 * PendingIntent, and adds the new set using GeofencingRequest and GeofenceTransitionPendingIntent.
 * GeofenceTaskResult receives each add or remove completion and logs it, with
 * GeofenceErrorMessages turning failure status codes into text. Because the helper is a singleton
 * and the pending intent is static, every caller shares one client, one fence list and one intent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Gms.Tasks;
using Android.Locations;
using Android.Runtime;
using Android.Util;
using DRATETIX.Entities;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Droid.Service;
using DRATETIX.Portable.Helpers;

namespace DRATETIX.Portable.Droid.Implementations
{
    public class GeofenceEntryExitHelper : Java.Lang.Object
    {
        /// <summary>
        /// Replaced on every StartLocationService call; the GeofencingRequest getter reads whatever
        /// this holds at that moment.
        /// </summary>
        List<IGeofence> geofenceList;

        /// <summary>
        /// Static and set only by the GeofenceTransitionPendingIntent getter. A non-null value
        /// means fences were added earlier in this process, so StartLocationService removes them
        /// first.
        /// </summary>
        static PendingIntent mGeofencePendingIntent = null;

        GeofencingClient mGeofencingClient;

        /// <summary>
        /// Single shared instance, created lazily by Instance under geoLocker.
        /// </summary>
        static GeofenceEntryExitHelper objGeofenceHelper;

        /// <summary>
        /// Reached only through Instance. A constructor failure is logged and swallowed, so
        /// Instance still returns the object, possibly without a client.
        /// </summary>
        private GeofenceEntryExitHelper()
        {
			try
			{
                geofenceList = new List<IGeofence>();
                // The client is created here if fine location is granted when the instance is
                // built, and otherwise when the fences are first started.
                if (CheckPermissions())
                {
                    mGeofencingClient = LocationServices.GetGeofencingClient(Application.Context);
                }

                LogWriter.WriteLog(LogType.Window, "GeofenceHelper: constructor", "Geofence helper instance created");
            }
			catch (Exception ex)
			{
				
				LogWriter.WriteLog(LogType.Error, "GeofenceHelper: constructor", ex.Message);
			}
        }

        private static readonly object geoLocker = new object();

        public static GeofenceEntryExitHelper Instance
        {
            get
            {
                // The unlocked check skips the lock once the instance exists. The second check
                // inside the lock stops two threads that both passed the first check from each
                // creating an instance.
                if (objGeofenceHelper == null)
                {
                    lock (geoLocker)
                    {
                        if (objGeofenceHelper == null)
                        {
                            objGeofenceHelper = new GeofenceEntryExitHelper();
                        }
                    }
                }
                return objGeofenceHelper;
            }
        }

        private bool IsGooglePlayServicesInstalled()
        {
            // Only ConnectionResult.Success counts as available. For user-resolvable errors the
            // code and its text are logged, and any other result returns false without logging.
            int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity as Context);
            if (queryResult == ConnectionResult.Success)
            {
                LogWriter.WriteLog(LogType.Error, "IsGooglePlayServicesInstalled", "Google Play Services is installed on this device.");
                return true;
            }
            if (GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
            {
                var errorString = GoogleApiAvailability.Instance.GetErrorString(queryResult);
                LogWriter.WriteLog(LogType.Error, "IsGooglePlayServicesInstalled", string.Format("There is a problem with Google Play Services on this device: {0} - {1}", queryResult, errorString));
            }
            return false;
        }

        /// <summary>
        /// A new request is built on each read from the current geofenceList. On failure it logs
        /// and returns null.
        /// </summary>
        GeofencingRequest GeofencingRequest
        {
            get
            {
                try
                {
                    LogWriter.WriteLog(LogType.Window, "GeofencingRequest", "Enter");
                    GeofencingRequest.Builder builder = new GeofencingRequest.Builder();
                    // The initial-trigger argument is a bitmask; 0 sets no flags, so a device
                    // already inside a fence gets no immediate enter event when the fence is
                    // registered.
                    builder.SetInitialTrigger(0);
                    // Add the geofences to be monitored by geofencing service.
                    builder.AddGeofences(geofenceList);
                    // Return a GeofencingRequest.
                    LogWriter.WriteLog(LogType.Window, "GeofencingRequest", "Done");
                    return builder.Build();
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog(LogType.Error, "GeofencingRequest", ex.Message);
                    return null;
                }

            }
        }

        /// <summary>
        /// Created once and reused. Request code 0 with UpdateCurrent makes Android hand back the
        /// same PendingIntent for this service, so add and remove target the same registration.
        /// </summary>
        PendingIntent GeofenceTransitionPendingIntent
        {
            get
            {
                LogWriter.WriteLog(LogType.Window, "GeofenceTransitionPendingIntent", "1");
                if (mGeofencePendingIntent != null)
                {
                    return mGeofencePendingIntent;
                }

                LogWriter.WriteLog(LogType.Window, "GeofenceTransitionPendingIntent", "2");

                Intent intent = new Intent(Application.Context, typeof(GeofenceTransitionsIntentService));
                // We use FLAG_UPDATE_CURRENT so that we get the same pending intent back when calling
                // addGeofences() and removeGeofences().
                mGeofencePendingIntent = PendingIntent.GetService(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent);

                LogWriter.WriteLog(LogType.Window, "GeofenceTransitionPendingIntent", "3");

                return mGeofencePendingIntent;
            }
        }

        private bool CheckPermissions()
        {
            // Below API 23 (M), permissions are granted at install time, so no runtime check is
            // needed. From M on, only fine location is checked.
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M)
            {
                return true;
            }
            else
            {
                Android.Content.PM.Permission permission = Application.Context.ApplicationContext.CheckSelfPermission(Manifest.Permission.AccessFineLocation);
                LogWriter.WriteLog(LogType.Window, "CheckPermissions()", "Location Permission :" + permission.ToString());
                return permission == Android.Content.PM.Permission.Granted;
            }

        }

        public void StartLocationService(List<Community> community)
        {
            try
            {

                // Without fine-location permission nothing changes: old fences stay registered and
                // no new ones are added.
                if (!CheckPermissions())
                {
                    return;
                }
                if (mGeofencingClient == null)
                {
                    mGeofencingClient = LocationServices.GetGeofencingClient(Application.Context);
                }
                // A fresh list keeps fences from the previous call out of the new request.
                geofenceList = new List<IGeofence>();
                PopulateGeofenceList(community);
                // The removal and the later add are both asynchronous tasks. Each has its own
                // GeofenceTaskResult listener that reports the outcome.
                if (mGeofencePendingIntent != null)
                {
                    mGeofencingClient.RemoveGeofences(mGeofencePendingIntent).AddOnCompleteListener(new GeofenceTaskResult(TaskType.Remove, community));
                }

                // For a null or empty community list, earlier fences are still removed but nothing
                // is added, and the pending intent is not created on a first call.
                if (geofenceList.Count > 0)
                {
                    mGeofencingClient.AddGeofences(GeofencingRequest, GeofenceTransitionPendingIntent)
                                                                        .AddOnCompleteListener(new GeofenceTaskResult(TaskType.Add, community));
                    // Count > 0 means PopulateGeofenceList ran with a non-null list, so community
                    // is set when the numbers are joined.
                    LogWriter.WriteLog(LogType.Window, "CreateGeofenceRegion", "Adding geofence area " + string.Join(",", community?.Select(x => x.CommunityNumber)));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends one geofence per community to geofenceList, keyed by CommunityID, so a
        /// transition can be matched back to its community. If building one entry throws, the loop
        /// stops: fences already appended remain and the rest are skipped.
        /// </summary>
        private void PopulateGeofenceList(List<Community> community)
        {
            try
            {
                if (community == null)
                {
                    return;
                }
                foreach (Community com in community)
                {
                    // A radius that converts to 0 becomes 800 meters. For example, AndroidRadius 0
                    // gives 800 m and 150 gives 150 m. Fences never expire and fire on both enter
                    // and exit.
                    geofenceList.Add(new GeofenceBuilder()
                                    .SetRequestId(com.CommunityID.ToString())
                                    .SetCircularRegion(com.Latitude, com.Longitude, Convert.ToInt32(com.AndroidRadius) == 0 ? 800 : Convert.ToInt32(com.AndroidRadius))
                                    .SetExpirationDuration(Geofence.NeverExpire)
                                    .SetTransitionTypes(Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit)
                                    .Build());

                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "PopulateGeofenceList", ex.Message);
            }
        }


    }

    /// <summary>
    /// Completion listener for one geofencing task. It records whether the task was an add or a
    /// remove, so OnComplete can react per type.
    /// </summary>
    public class GeofenceTaskResult : Java.Lang.Object, IOnCompleteListener
    {
        TaskType taskType;
        List<Community> community;

        public GeofenceTaskResult(TaskType taskType, List<Community> community)
        {
            this.taskType = taskType;
            this.community = community;
        }

        /// <summary>
        /// On success, an add is silent and a remove is logged. On failure, the task's exception is
        /// converted to text and logged. Errors inside the handler are caught and logged.
        /// </summary>
        public void OnComplete(Task task)
        {
            try
            {
                if (task.IsSuccessful)
                {
                    switch (taskType)
                    {
                        case TaskType.Add:
                            break;
                        case TaskType.Remove:
                            LogWriter.WriteLog(LogType.Window, "Geofence", "Geofence removed");
                            break;
                    }
                }
                else
                {
                    var errorMessage = GeofenceErrorMessages.GetErrorString(Application.Context, task.Exception);
                    LogWriter.WriteLog(LogType.Error, "OnComplete:task.IsSuccessful=>false is due to :", errorMessage);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OnComplete", ex.Message);
            }
        }




    }

    public static class GeofenceErrorMessages
    {
        /// <summary>
        /// Only ApiException carries a status code to look up. Any other exception, including null,
        /// gets the generic "not available" text.
        /// </summary>
        public static string GetErrorString(Android.Content.Context context, Exception ex)
        {

            if (ex is Android.Gms.Common.Apis.ApiException)
            {
                return GetErrorString(context, ((Android.Gms.Common.Apis.ApiException)ex).StatusCode);
            }
            else
            {
                return "Unknown error: the Geofence service is not available now";
            }
        }

        public static string GetErrorString(Android.Content.Context context, int errorCode)
        {
            Android.Content.Res.Resources mResources = context.Resources;
            // Three geofence status codes have their own messages; every other code shares the
            // "not available" text with GeofenceNotAvailable.
            switch (errorCode)
            {
                case GeofenceStatusCodes.GeofenceNotAvailable:
                    return "Unknown error: the Geofence service is not available now";
                case GeofenceStatusCodes.GeofenceTooManyGeofences:
                    return "Your app has registered too many geofences";
                case GeofenceStatusCodes.GeofenceTooManyPendingIntents:
                    return "You have provided too many PendingIntents to the addGeofences() call";
                default:
                    return "Unknown error: the Geofence service is not available now";
            }
        }
    }
}
