// Stands in for Mono.Android's Java.*, Android.OS, Android.App, Android.Content, Android.Appwidget, Android.Locations, Android.Media and the other non-UI namespaces the head calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }

        public void UnregisterFromRuntime()
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public interface IRunnable
    {
        void Run();
    }

    public sealed class Runnable : Object, IRunnable
    {
        readonly Action action;

        public Runnable(Action handler)
        {
            action = handler;
        }

        public void Run() => action();
    }

    public sealed class Class : Object
    {
        readonly Type type;

        Class(Type type)
        {
            this.type = type;
        }

        public static Class FromType(Type type) => new Class(type);

        public string Name => type.FullName;
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.Util
{
    // Compared by value; ToString() gives the lower-case canonical form, as java.util.UUID does.
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;

        UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => value.ToString("D");

        public override bool Equals(object obj) => obj is UUID other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public File(File dir, string name) : this(System.IO.Path.Combine(dir.AbsolutePath, name))
        {
        }

        public string AbsolutePath { get; }
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey
    {
    }

    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2
    }

    // A key made by the platform's generator: random bytes of the asked size.
    public sealed class KeyGenerator : Java.Lang.Object
    {
        int bits = 128;

        public static KeyGenerator GetInstance(string algorithm) => new KeyGenerator();

        public void Init(int keySize) => bits = keySize;

        public ISecretKey GenerateKey()
        {
            var key = new SecretKey { Encoded = new byte[bits / 8] };
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                random.GetBytes(key.Encoded);
            }
            return key;
        }

        sealed class SecretKey : ISecretKey
        {
            public byte[] Encoded;
        }
    }

    public sealed class Cipher : Java.Lang.Object
    {
        public static Cipher GetInstance(string transformation) => new Cipher();

        public void Init(CipherMode mode, ISecretKey key)
        {
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string Camera = "android.permission.CAMERA";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 3f;
        public int HeightPixels { get; set; } = 1920;
        public int WidthPixels { get; set; } = 1080;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            return unit == ComplexUnitType.Px ? value : value * metrics.Density;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28
    }

    public static class Build
    {
        // Settable so a test can play another phone; a Pixel-like phone on Android 8.1 by default.
        public static string Manufacturer { get; set; } = "Google";

        public static string Model { get; set; } = "Pixel 2";

        public static class VERSION
        {
            public static string Release { get; set; } = "8.1.0";

            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.OMr1;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v?.ToString() : null;
    }

    public interface IBinder
    {
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Message : Java.Lang.Object
    {
    }

    // Work posted here runs on the main thread, in order.
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
        }

        public interface ICallback
        {
            bool HandleMessage(Message msg);
        }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool Post(Java.Lang.IRunnable r) => PostDelayed(r.Run, 0);

        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) => PostDelayed(r.Run, delayMillis);

        public bool PostDelayed(Action action, long delayMillis)
        {
            MainThread.Post(action, delayMillis);
            return true;
        }
    }

    public sealed class ParcelUuid : Java.Lang.Object
    {
        ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }

        public static ParcelUuid FromString(string uuid) => new ParcelUuid(Java.Util.UUID.FromString(uuid));
    }

    public abstract class Vibrator : Java.Lang.Object
    {
        public abstract void Cancel();

        public abstract void Vibrate(long milliseconds);
    }

    internal sealed class SystemVibrator : Vibrator
    {
        public override void Cancel()
        {
        }

        public override void Vibrate(long milliseconds)
        {
        }
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);
    }

    internal sealed class StringUri : Uri
    {
        readonly string text;

        internal StringUri(string text)
        {
            this.text = text;
        }

        public override string ToString() => text;
    }
}

namespace Android.Media
{
    public enum RingerMode
    {
        Silent = 0,
        Vibrate = 1,
        Normal = 2
    }

    public class AudioManager : Java.Lang.Object
    {
        public RingerMode RingerMode { get; set; } = RingerMode.Normal;
    }

    // No sound card here: players play nothing.
    public class MediaPlayer : Java.Lang.Object
    {
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer();

        public void Release()
        {
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4
    }

    public class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => new Android.Net.StringUri("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }
}

namespace Android.Locations
{
    // A provider is on while the host's location setting is (AndroidHost.LocationEnabled).
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public bool IsProviderEnabled(string provider) => Android.App.AndroidHost.LocationEnabled;
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        // Distance in metres over the earth's surface, into results[0].
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            const double radius = 6371008.8;
            double lat1 = startLatitude * Math.PI / 180, lat2 = endLatitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (endLongitude - startLongitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            results[0] = (float)(2 * radius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 128
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public Android.OS.Bundle MetaData { get; set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        public abstract ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags);

        public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);
    }

    // The application's meta-data come from the manifest beside the app (AndroidManifest.xml) and from [assembly: MetaData] attributes, as the Xamarin.Android build merges them.
    internal sealed class AppPackageManager : PackageManager
    {
        internal static readonly AppPackageManager Instance = new AppPackageManager();

        // The manifest beside the app, or null.
        internal static XElement Manifest
        {
            get
            {
                var manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                return File.Exists(manifest) ? XDocument.Load(manifest).Root : null;
            }
        }

        // The app's version is the manifest's android:versionName.
        public override PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return new PackageInfo { VersionName = (string)Manifest?.Attribute(android + "versionName") };
        }

        public override ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            var bundle = new Android.OS.Bundle();
            foreach (var attribute in Android.App.Activities.AppAssemblies().SelectMany(a => a.GetCustomAttributes<Android.App.MetaDataAttribute>()))
            {
                bundle.Values[attribute.Name] = attribute.Value;
            }
            var manifest = Manifest;
            if (manifest != null)
            {
                XNamespace android = "http://schemas.android.com/apk/res/android";
                var application = manifest.Element("application");
                foreach (var data in application?.Elements("meta-data") ?? Enumerable.Empty<XElement>())
                {
                    bundle.Values[(string)data.Attribute(android + "name")] = (string)data.Attribute(android + "value");
                }
            }
            return new ApplicationInfo { MetaData = (flags & PackageInfoFlags.MetaData) != 0 && bundle.Values.Count > 0 ? bundle : null };
        }
    }
}

namespace Android.Content.Res
{
    // The app's assets: the head's Assets/ folder, copied beside the build as the APK carries it.
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }

    public class ColorStateList : Java.Lang.Object
    {
    }

    public class TypedArray : Java.Lang.Object
    {
        public void Recycle()
        {
        }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public class Theme : Java.Lang.Object
        {
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray();
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        NewTask = 268435456,
        ClearTask = 32768
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string BluetoothService = "bluetooth";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            [AlarmService] = new Android.App.AlarmManager(),
            [AudioService] = new Android.Media.AudioManager(),
            [InputMethodService] = new Android.Views.InputMethods.InputMethodManager(),
            [LocationService] = new Android.Locations.LocationManager(),
            [NotificationService] = new Android.App.NotificationManager(),
            [VibratorService] = new Android.OS.SystemVibrator(),
        };

        static readonly Resources.Theme theme = new Resources.Theme();

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual AssetManager Assets => AssetManager.Instance;

        // The app's private files folder: the local application-data folder, where PCLStorage's LocalStorage also is, as on a phone.
        public virtual Java.IO.File FilesDir => new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create));

        public virtual PackageManager PackageManager => AppPackageManager.Instance;

        public virtual string PackageName => Android.App.Activities.PackageName;

        public virtual Resources Resources => Resources.Instance;

        public virtual Resources.Theme Theme => theme;

        // The manifest's runtime (dangerous) permissions: a new install (a clean local storage folder) has none until the user allows them; the others are granted at install.
        static readonly string[] runtimePermissions = { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.Camera, Android.Manifest.Permission.ReadPhoneState, Android.Manifest.Permission.WriteExternalStorage };
        static readonly Dictionary<string, HashSet<string>> grants = new Dictionary<string, HashSet<string>>();

        public virtual Permission CheckSelfPermission(string permission)
        {
            lock (grants)
            {
                return !runtimePermissions.Contains(permission) || Grants.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        // The user's answer to a request: all but AndroidHost.DeniedPermissions are allowed, and stay granted for the install.
        internal Permission Ask(string permission)
        {
            lock (grants)
            {
                if (!Android.App.AndroidHost.DeniedPermissions.Contains(permission))
                {
                    Grants.Add(permission);
                }
                return CheckSelfPermission(permission);
            }
        }

        static HashSet<string> Grants
        {
            get
            {
                string install = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                if (!grants.TryGetValue(install, out var granted))
                {
                    grants[install] = granted = new HashSet<string>();
                }
                return granted;
            }
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == BluetoothService)
            {
                return Android.Bluetooth.BluetoothManager.Instance;
            }
            lock (services)
            {
                return services.TryGetValue(name, out var service) ? service : null;
            }
        }

        // An activity of the app is created; any other intent (an action for another app) is only recorded, as no other app is here.
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Component != null && typeof(Android.App.Activity).IsAssignableFrom(intent.Component))
            {
                MainThread.Post(() => Android.App.Activities.Start(intent));
            }
            else
            {
                Android.App.AndroidHost.Started(intent);
            }
        }

        public virtual void SendBroadcast(Intent intent) => Broadcasts.Send(intent);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Broadcasts.Register(receiver, filter);
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Broadcasts.Unregister(receiver);
    }

    public class Intent : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal object Event;

        public Intent()
        {
        }

        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        internal Type Component { get; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int[] value)
        {
            Extras[name] = value;
            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context pkg, string cls)
        {
            ClassName = cls;
        }

        internal string ClassName { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
    }

    // Broadcasts reach, on the main thread: the receiver the intent names, else the registered receivers and the manifest's ([BroadcastReceiver] + [IntentFilter]) whose filter has its action.
    internal static class Broadcasts
    {
        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> registered = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        internal static void Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (registered)
            {
                registered.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (registered)
            {
                if (registered.RemoveAll(r => r.Key == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        internal static void Send(Intent intent)
        {
            var receivers = new List<BroadcastReceiver>();
            if (intent.Component != null)
            {
                receivers.Add((BroadcastReceiver)Activator.CreateInstance(intent.Component));
            }
            else if (intent.Action != null)
            {
                lock (registered)
                {
                    receivers.AddRange(registered.Where(r => r.Value.Action == intent.Action).Select(r => r.Key));
                }
                receivers.AddRange(Android.App.Activities.AppTypes()
                    .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                        && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                        && t.GetCustomAttributes<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                    .Select(t => (BroadcastReceiver)Activator.CreateInstance(t)));
            }
            foreach (var receiver in receivers)
            {
                MainThread.Post(() => receiver.OnReceive(Android.App.Application.Context, intent));
            }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    public class Application : Android.Content.Context
    {
        static readonly Application instance = new Application();

        Application()
        {
        }

        public static Android.Content.Context Context => instance;
    }

    public class Activity : Android.Content.Context
    {
        readonly Android.Views.Window window = new Android.Views.PhoneWindow();

        public Intent Intent { get; internal set; }

        public Android.Views.Window Window => window;

        internal bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        // The lifecycle steps the OS runs.
        internal void Create()
        {
            OnCreate(null);
            OnStart();
            OnResume();
        }

        internal void Pause() => OnPause();

        internal void Resume() => OnResume();

        internal void Destroy() => OnDestroy();

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnOptionsItemSelected(Android.Views.IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        // The user answers at once, allowing all but AndroidHost.DeniedPermissions; the result reaches the activity on the main thread.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Android.App.AndroidHost.Requested(permissions);
            var results = permissions.Select(p => Ask(p)).ToArray();
            MainThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public bool ShouldShowRequestPermissionRationale(string permission) => false;

        public void SetTaskDescription(ActivityManager.TaskDescription taskDescription)
        {
        }

        // A view of the activity's content.
        public T FindViewById<T>(int id) where T : Android.Views.View => window.DecorView.FindViewById<T>(id);

        public void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                MainThread.Post(() => Activities.Destroy(this));
            }
        }
    }

    // The task's activities, and what the app's package is made of.
    internal static class Activities
    {
        static readonly List<Activity> stack = new List<Activity>();
        static Assembly app;

        internal static Activity Top
        {
            get { lock (stack) { return stack.LastOrDefault(a => !a.IsFinishing); } }
        }

        internal static string PackageName => (string)AppPackageManager.Manifest?.Attribute("package") ?? (app?.GetName().Name ?? "app").ToLowerInvariant();

        // The app's own assemblies: the one its launcher is in and those it references that are not the framework's.
        internal static IEnumerable<Assembly> AppAssemblies() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && (a == app || a.GetCustomAttributes<MetaDataAttribute>().Any() || a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android")));

        internal static IEnumerable<Type> AppTypes() => AppAssemblies().SelectMany(a =>
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        });

        internal static Activity Create(Type type, Intent intent)
        {
            app = app ?? type.Assembly;
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
            {
                foreach (var old in stack.ToArray())
                {
                    old.Finish();
                }
            }
            var previous = Top;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            lock (stack)
            {
                stack.Add(activity);
            }
            previous?.Pause();
            activity.Create();
            if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                previous.Finish();
            }
            return activity;
        }

        internal static void Start(Intent intent) => Create(intent.Component, intent);

        internal static void Destroy(Activity activity)
        {
            bool wasTop = activity == stack.LastOrDefault();
            lock (stack)
            {
                stack.Remove(activity);
            }
            activity.Destroy();
            if (wasTop)
            {
                Top?.Resume();
            }
        }
    }

    public abstract class Service : Android.Content.Context
    {
    }

    // Runs each intent on a worker thread, as Android's IntentService does.
    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);

        internal void Handle(Intent intent) => Task.Run(() => OnHandleIntent(intent));
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class TaskDescription : Java.Lang.Object
        {
            public TaskDescription(string label, Android.Graphics.Bitmap icon, int colorPrimary)
            {
            }
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1
    }

    public class AlarmManager : Java.Lang.Object
    {
        // The alarm goes off at its time (wall clock, milliseconds since 1970) on the main thread.
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            MainThread.Post(operation.Send, Math.Max(0, triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis()));
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Intent intent;
        readonly char kind;

        PendingIntent(Intent intent, char kind)
        {
            this.intent = intent;
            this.kind = kind;
        }

        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, 'a');

        public static PendingIntent GetBroadcast(Android.Content.Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, 'b');

        public static PendingIntent GetService(Android.Content.Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, 's');

        // What the system does when the pending intent fires; the intent may carry extra data (a geofence event).
        internal void Send() => Send(intent);

        internal void Send(Intent fired)
        {
            switch (kind)
            {
                case 'a':
                    Application.Context.StartActivity(fired);
                    break;
                case 'b':
                    Application.Context.SendBroadcast(fired);
                    break;
                default:
                    ((IntentService)Activator.CreateInstance(fired.Component)).Handle(fired);
                    break;
            }
        }

        internal Intent Intent => intent;
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public enum NotificationVisibility
    {
        Private = 0,
        Public = 1
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }

        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    // What a notification shows.
    public class Notification : Java.Lang.Object
    {
        internal Notification()
        {
        }

        public int Id { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public string BigText { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly List<Notification> shown = new List<Notification>();

        internal static IReadOnlyList<Notification> Shown
        {
            get { lock (shown) { return shown.ToArray(); } }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            Console.WriteLine("[notification] " + notification.ContentTitle + ": " + notification.ContentText);
            lock (shown)
            {
                shown.RemoveAll(n => n.Id == id);
                shown.Add(notification);
            }
        }

        public void Cancel(int id)
        {
            lock (shown)
            {
                shown.RemoveAll(n => n.Id == id);
            }
        }
    }
}

namespace Android.Appwidget
{
    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ActionAppwidgetEnabled = "android.appwidget.action.APPWIDGET_ENABLED";
        public const string ActionAppwidgetDisabled = "android.appwidget.action.APPWIDGET_DISABLED";
        public const string ExtraAppwidgetIds = "appWidgetIds";

        internal static readonly AppWidgetManager Instance = new AppWidgetManager();

        static Android.Widget.RemoteViews shown;

        // The placed widget shows these views.
        public void UpdateAppWidget(ComponentName provider, Android.Widget.RemoteViews views)
        {
            shown = views;
        }

        // The launcher binds a new widget of the app's provider and sends it APPWIDGET_UPDATE with its id.
        internal static void Place()
        {
            var provider = Android.App.Activities.AppTypes().Single(t => typeof(AppWidgetProvider).IsAssignableFrom(t) && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null);
            Android.App.Application.Context.SendBroadcast(new Intent(Android.App.Application.Context, provider).SetAction(ActionAppwidgetUpdate).PutExtra(ExtraAppwidgetIds, new[] { 1 }));
        }

        // A tap on a view of the placed widget sends the PendingIntent the app set for it; false when it has none.
        internal static bool Tap(int viewId)
        {
            var views = shown;
            if (views == null || !views.Clicks.TryGetValue(viewId, out var pendingIntent))
            {
                return false;
            }
            pendingIntent.Send();
            return true;
        }
    }

    // Hands the widget broadcasts to OnUpdate/OnEnabled/OnDisabled, as Android's AppWidgetProvider does.
    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Android.Content.Context context, Intent intent)
        {
            switch (intent.Action)
            {
                case AppWidgetManager.ActionAppwidgetUpdate:
                    if (intent.Extras.TryGetValue(AppWidgetManager.ExtraAppwidgetIds, out var ids) && ids is int[] appWidgetIds && appWidgetIds.Length > 0)
                    {
                        OnUpdate(context, AppWidgetManager.Instance, appWidgetIds);
                    }
                    break;
                case AppWidgetManager.ActionAppwidgetEnabled:
                    OnEnabled(context);
                    break;
                case AppWidgetManager.ActionAppwidgetDisabled:
                    OnDisabled(context);
                    break;
            }
        }

        public virtual void OnUpdate(Android.Content.Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
        }

        public virtual void OnEnabled(Android.Content.Context context)
        {
        }

        public virtual void OnDisabled(Android.Content.Context context)
        {
        }
    }
}
