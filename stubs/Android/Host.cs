// Stands in for the Android OS around the app: its main thread (Looper), the launcher, and the host's controls (devices in range, position, push, fingerprint) that a test or the example uses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.Gms.Location;
using Android.Locations;

namespace Android.OS
{
    // The one main thread: an ordered queue of due work, with a SynchronizationContext installed on it.
    internal static class MainThread
    {
        struct Item
        {
            public long Due;
            public long Seq;
            public Action Action;
        }

        static readonly object gate = new object();
        static readonly List<Item> queue = new List<Item>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static long seq;
        static bool running;
        internal static readonly Thread Thread;

        static MainThread()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        internal static long Now => clock.ElapsedMilliseconds;

        internal static bool IsCurrent => Thread.CurrentThread == Thread;

        internal static void Post(Action action, long delayMillis = 0)
        {
            lock (gate)
            {
                var item = new Item { Due = Now + Math.Max(0, delayMillis), Seq = seq++, Action = action };
                int i = queue.Count;
                while (i > 0 && queue[i - 1].Due > item.Due)
                {
                    i--;
                }
                queue.Insert(i, item);
                Monitor.PulseAll(gate);
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (queue.Count == 0 || queue[0].Due > Now)
                    {
                        Monitor.Wait(gate, queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, queue[0].Due - Now));
                    }
                    action = queue[0].Action;
                    queue.RemoveAt(0);
                    running = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Android.App.AndroidHost.Crash(e);
                }
                finally
                {
                    lock (gate)
                    {
                        running = false;
                        Monitor.PulseAll(gate);
                    }
                }
            }
        }

        // Idle: nothing running and nothing due within quietMillis.
        internal static bool WaitIdle(int quietMillis, int timeoutMillis)
        {
            long end = Now + timeoutMillis;
            lock (gate)
            {
                while (running || (queue.Count > 0 && queue[0].Due <= Now + quietMillis))
                {
                    long left = end - Now;
                    if (left <= 0)
                    {
                        return false;
                    }
                    Monitor.Wait(gate, (int)Math.Min(left, 10));
                }
                return true;
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsCurrent)
                {
                    d(state);
                }
                else
                {
                    Android.App.AndroidHost.Run(() => d(state));
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}

namespace Android.App
{
    // The host's part: what the OS, the user and the world around the phone do. Used by the example and the tests.
    public static class AndroidHost
    {
        static readonly object gate = new object();
        static readonly List<Exception> crashes = new List<Exception>();
        static readonly List<string[]> permissionRequests = new List<string[]>();
        static readonly List<Intent> startedIntents = new List<Intent>();
        static readonly List<string> toasts = new List<string>();

        // Starts an activity as the launcher does on a fresh start (any activities left from before are finished): creates it on the main thread and runs OnCreate(null), OnStart, OnResume.
        public static TActivity Launch<TActivity>() where TActivity : Activity => (TActivity)Launch(typeof(TActivity));

        public static Activity Launch(Type activityType) => Run(() => Activities.Create(activityType, new Intent(Application.Context, activityType).SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask)));

        // The activity in front, or null.
        public static Activity CurrentActivity => Activities.Top;

        // Runs work on the main thread and waits for it (and for the task it returns); exceptions come back to the caller.
        public static void Run(Action action) => Run<object>((Func<Task<object>>)(() => { action(); return Task.FromResult<object>(null); }));

        public static T Run<T>(Func<T> func) => Run<T>((Func<Task<T>>)(() => Task.FromResult(func())));

        public static void Run(Func<Task> func) => Run<object>((Func<Task<object>>)(async () => { await func(); return null; }));

        public static T Run<T>(Func<Task<T>> func)
        {
            if (OS.MainThread.IsCurrent)
            {
                throw new InvalidOperationException("Run waits for the main thread; call it from another thread.");
            }
            var done = new TaskCompletionSource<Task<T>>();
            OS.MainThread.Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetResult(Task.FromException<T>(e));
                }
            });
            return done.Task.Result.GetAwaiter().GetResult();
        }

        // Waits until the main thread has nothing running and nothing due within quietMillis; false on timeout.
        public static bool WaitIdle(int timeoutMillis = 30000, int quietMillis = 100) => OS.MainThread.WaitIdle(quietMillis, timeoutMillis);

        // Exceptions that escaped work on the main thread (on a phone each would have closed the app).
        public static IReadOnlyList<Exception> Crashes
        {
            get { lock (gate) { return crashes.ToArray(); } }
        }

        internal static void Crash(Exception e)
        {
            Console.Error.WriteLine("FATAL EXCEPTION: main " + e);
            lock (gate)
            {
                crashes.Add(e);
            }
        }

        // Bluetooth: whether the adapter is on; switching it sends ACTION_STATE_CHANGED as Android does.
        public static bool BluetoothOn
        {
            get => BluetoothAdapter.DefaultAdapter.IsEnabled;
            set => BluetoothAdapter.DefaultAdapter.SwitchTo(value ? State.On : State.Off);
        }

        // Puts a device in range (it advertises and accepts connections) or takes it out of range (its links drop).
        public static void PutInRange(FakeBleDevice device) => FakeBleDevice.PutInRange(device);

        public static void TakeOutOfRange(FakeBleDevice device) => FakeBleDevice.TakeOutOfRange(device);

        // Where the phone is; null means no location fix.
        public static Location Position { get; set; }

        // Permissions the user refuses when the app asks; the others he allows. A new install (a clean local storage folder) starts with no runtime permission granted.
        public static ICollection<string> DeniedPermissions { get; } = new HashSet<string>();

        // Whether location is switched on in the phone's settings.
        public static bool LocationEnabled { get; set; } = true;

        // The permissions the app asked the user for, one array per request, in order.
        public static IReadOnlyList<string[]> PermissionRequests
        {
            get { lock (gate) { return permissionRequests.ToArray(); } }
        }

        internal static void Requested(string[] permissions)
        {
            lock (gate)
            {
                permissionRequests.Add(permissions);
            }
        }

        // The intents the app started for other apps (dialer, mail, viewer, settings), in order.
        public static IReadOnlyList<Intent> StartedIntents
        {
            get { lock (gate) { return startedIntents.ToArray(); } }
        }

        internal static void Started(Intent intent)
        {
            Console.WriteLine("[activity] " + intent.Action + " " + intent.Data);
            lock (gate)
            {
                startedIntents.Add(intent);
            }
        }

        // The toasts shown, in order.
        public static IReadOnlyList<string> Toasts
        {
            get { lock (gate) { return toasts.ToArray(); } }
        }

        internal static void Toasted(string text)
        {
            Console.WriteLine("[toast] " + text);
            lock (gate)
            {
                toasts.Add(text);
            }
        }

        // The fences Play services is watching.
        public static IReadOnlyList<IGeofence> Geofences => GeofencingClient.Watched;

        // Fires a geofence transition (Geofence.GeofenceTransitionEnter/Exit) for the watched fences with these request ids; returns how many fired.
        public static int FireGeofence(int transition, params string[] requestIds) => GeofencingClient.Fire(transition, requestIds);

        // Delivers a push message, as Firebase does, to the app's FirebaseMessagingService; returns when OnMessageReceived has returned.
        public static void DeliverPush(IDictionary<string, string> data) => Firebase.Messaging.FirebaseMessagingService.Deliver(data);

        // Firebase issues the app a new registration token (FirebaseInstanceIdService.OnTokenRefresh).
        public static void RefreshPushToken() => Firebase.Iid.FirebaseInstanceIdService.Refresh();

        // Fingerprint: whether the phone has a sensor with an enrolled finger (false by default), and what the next touch gives (true match, false no match, null no touch).
        public static bool FingerprintHardware { get; set; }

        public static bool? FingerprintMatches { get; set; }

        // The notifications shown in the shade (posted and not cancelled), in order.
        public static IReadOnlyList<Notification> Notifications => NotificationManager.Shown;

        // The user puts the app's widget on the home screen; the launcher binds it and the app's provider gets APPWIDGET_UPDATE.
        public static void PlaceWidget() => Appwidget.AppWidgetManager.Place();

        // The user taps a view of the placed widget: the launcher sends the PendingIntent the app set for that view; false when there is none.
        public static bool TapWidget(int viewId) => Appwidget.AppWidgetManager.Tap(viewId);

        // What the user picks in an action sheet (Page.DisplayActionSheet); null = dismissed.
        public static string ActionSheetChoice { get; set; }
    }
}
