// Stands in for Google Play services (Android.Gms.Common, .Tasks, .Location) and Firebase (Firebase.Iid, Firebase.Messaging): location comes from AndroidHost.Position, fences are kept and fired by the host, push messages are delivered by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
    }
}

namespace Android.Gms.Common.Apis
{
    public class ApiException : Java.Lang.Exception
    {
        public ApiException(int statusCode) : base(statusCode.ToString())
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    // A finished Play services task; its listeners are called on the main thread.
    public abstract class Task : Java.Lang.Object
    {
        public abstract System.Exception Exception { get; }

        public abstract bool IsSuccessful { get; }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            MainThread.Post(() => listener.OnComplete(this));
            return this;
        }
    }

    internal sealed class DoneTask : Task
    {
        public override System.Exception Exception => null;

        public override bool IsSuccessful => true;
    }
}

namespace Android.Gms.Location
{
    public interface IGeofence
    {
        string RequestId { get; }
    }

    public static class Geofence
    {
        public const int GeofenceTransitionEnter = 1;
        public const int GeofenceTransitionExit = 2;
        public const long NeverExpire = -1;
    }

    public static class GeofenceStatusCodes
    {
        public const int GeofenceNotAvailable = 1000;
        public const int GeofenceTooManyGeofences = 1001;
        public const int GeofenceTooManyPendingIntents = 1002;
    }

    public sealed class GeofenceBuilder : Java.Lang.Object
    {
        readonly Fence fence = new Fence();

        public IGeofence Build() => fence;

        public GeofenceBuilder SetCircularRegion(double latitude, double longitude, float radius)
        {
            fence.Latitude = latitude;
            fence.Longitude = longitude;
            fence.Radius = radius;
            return this;
        }

        public GeofenceBuilder SetExpirationDuration(long durationMillis) => this;

        public GeofenceBuilder SetRequestId(string requestId)
        {
            fence.RequestId = requestId;
            return this;
        }

        public GeofenceBuilder SetTransitionTypes(int transitionTypes)
        {
            fence.TransitionTypes = transitionTypes;
            return this;
        }

        sealed class Fence : Java.Lang.Object, IGeofence
        {
            public string RequestId { get; set; }
            public double Latitude;
            public double Longitude;
            public float Radius;
            public int TransitionTypes;

            public override string ToString() => RequestId + " (" + Latitude + ", " + Longitude + ", " + Radius + " m)";
        }
    }

    public sealed class GeofencingRequest : Java.Lang.Object
    {
        GeofencingRequest(IList<IGeofence> geofences)
        {
            Geofences = geofences;
        }

        internal IList<IGeofence> Geofences { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly List<IGeofence> geofences = new List<IGeofence>();

            public Builder AddGeofences(IList<IGeofence> geofences)
            {
                this.geofences.AddRange(geofences);
                return this;
            }

            public GeofencingRequest Build() => new GeofencingRequest(geofences.ToList());

            public Builder SetInitialTrigger(int initialTrigger) => this;
        }
    }

    public sealed class GeofencingEvent : Java.Lang.Object
    {
        GeofencingEvent(int transition, IList<IGeofence> triggering)
        {
            GeofenceTransition = transition;
            TriggeringGeofences = triggering;
        }

        public int GeofenceTransition { get; }

        public IList<IGeofence> TriggeringGeofences { get; }

        public static GeofencingEvent FromIntent(Intent intent) => intent.Event as GeofencingEvent ?? new GeofencingEvent(-1, null);

        internal static Intent Into(Intent intent, int transition, IList<IGeofence> triggering)
        {
            var fired = new Intent(Application.Context, intent.Component);
            fired.Event = new GeofencingEvent(transition, triggering);
            return fired;
        }
    }

    // Keeps the fences it is given, each with the PendingIntent to fire.
    public sealed class GeofencingClient : Java.Lang.Object
    {
        static readonly List<KeyValuePair<IGeofence, PendingIntent>> fences = new List<KeyValuePair<IGeofence, PendingIntent>>();

        internal static readonly GeofencingClient Instance = new GeofencingClient();

        internal static IReadOnlyList<IGeofence> Watched
        {
            get { lock (fences) { return fences.Select(f => f.Key).ToArray(); } }
        }

        public Android.Gms.Tasks.Task AddGeofences(GeofencingRequest request, PendingIntent pendingIntent)
        {
            lock (fences)
            {
                foreach (var fence in request.Geofences)
                {
                    fences.RemoveAll(f => f.Key.RequestId == fence.RequestId);
                    fences.Add(new KeyValuePair<IGeofence, PendingIntent>(fence, pendingIntent));
                }
            }
            return new Android.Gms.Tasks.DoneTask();
        }

        public Android.Gms.Tasks.Task RemoveGeofences(PendingIntent pendingIntent)
        {
            lock (fences)
            {
                fences.RemoveAll(f => f.Value == pendingIntent);
            }
            return new Android.Gms.Tasks.DoneTask();
        }

        internal static int Fire(int transition, string[] requestIds)
        {
            List<KeyValuePair<IGeofence, PendingIntent>> hit;
            lock (fences)
            {
                hit = fences.Where(f => requestIds.Contains(f.Key.RequestId)).ToList();
            }
            foreach (var group in hit.GroupBy(f => f.Value))
            {
                group.Key.Send(GeofencingEvent.Into(group.Key.Intent, transition, group.Select(f => f.Key).ToList()));
            }
            return hit.Count;
        }
    }

    public sealed class LocationAvailability : Java.Lang.Object
    {
        internal LocationAvailability(bool available)
        {
            IsLocationAvailable = available;
        }

        public bool IsLocationAvailable { get; }
    }

    public sealed class LocationResult : Java.Lang.Object
    {
        internal LocationResult(IList<Android.Locations.Location> locations)
        {
            Locations = locations;
        }

        public IList<Android.Locations.Location> Locations { get; }
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationAvailability(LocationAvailability locationAvailability)
        {
        }

        public virtual void OnLocationResult(LocationResult result)
        {
        }
    }

    public sealed class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;

        LocationRequest()
        {
        }

        internal long Interval { get; private set; } = 3600000;

        public static LocationRequest Create() => new LocationRequest();

        public LocationRequest SetFastestInterval(long millis) => this;

        public LocationRequest SetInterval(long millis)
        {
            Interval = millis;
            return this;
        }

        public LocationRequest SetPriority(int priority) => this;
    }

    // Reports AndroidHost.Position to each callback on the main thread, once at once and then every request interval, while a position is set.
    public sealed class FusedLocationProviderClient : Java.Lang.Object
    {
        static readonly Dictionary<LocationCallback, int> requests = new Dictionary<LocationCallback, int>();
        static int generation;

        internal static readonly FusedLocationProviderClient Instance = new FusedLocationProviderClient();

        public System.Threading.Tasks.Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Looper looper)
        {
            int id;
            lock (requests)
            {
                id = requests[callback] = ++generation;
            }
            void Tick()
            {
                lock (requests)
                {
                    if (!requests.TryGetValue(callback, out var current) || current != id)
                    {
                        return;
                    }
                }
                var position = AndroidHost.Position;
                if (position != null)
                {
                    callback.OnLocationResult(new LocationResult(new List<Android.Locations.Location> { position }));
                }
                MainThread.Post(Tick, request.Interval);
            }
            MainThread.Post(() => callback.OnLocationAvailability(new LocationAvailability(AndroidHost.Position != null)));
            MainThread.Post(Tick);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task RemoveLocationUpdatesAsync(LocationCallback callback)
        {
            lock (requests)
            {
                requests.Remove(callback);
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => FusedLocationProviderClient.Instance;

        public static GeofencingClient GetGeofencingClient(Context context) => GeofencingClient.Instance;
    }
}

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        // This install's registration token.
        public string Token { get; internal set; } = Guid.NewGuid().ToString("N");

        public string GetToken(string authorizedEntity, string scope) => Token;
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }

        // Firebase issues a new token and tells the app's instance-id service.
        internal static void Refresh()
        {
            FirebaseInstanceId.Instance.Token = Guid.NewGuid().ToString("N");
            var type = Activities.AppTypes().Single(t => typeof(FirebaseInstanceIdService).IsAssignableFrom(t) && !t.IsAbstract);
            ((FirebaseInstanceIdService)Activator.CreateInstance(type)).OnTokenRefresh();
        }
    }
}

namespace Firebase.Messaging
{
    public sealed class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        // Firebase creates the app's messaging service and calls OnMessageReceived on a worker thread.
        internal static void Deliver(IDictionary<string, string> data)
        {
            var type = Activities.AppTypes().Single(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract);
            var service = (FirebaseMessagingService)Activator.CreateInstance(type);
            System.Threading.Tasks.Task.Run(() => service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string>(data)))).GetAwaiter().GetResult();
        }
    }
}
