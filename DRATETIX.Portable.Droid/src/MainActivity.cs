/*
 * Hosts the Xamarin.Forms app in a single portrait Android activity. OnCreate registers crash
 * reporting, initializes Forms and its UI plugins, records the screen size in density-independent
 * units, loads App, styles the status bar and recent-tasks entry, and starts a background upload
 * of saved audit files for registered, validated users. The hardware back button and the toolbar
 * home item go to the top page's view model CustomBackButtonCommand when one exists. Permission
 * results are dispatched by request code to the view model held in the static observableObject, so
 * a result only reaches a view model if that field holds it. Started support action modes are
 * mirrored into ContextManagerRenderer.LastActionMode.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Android.Support.V4.Content;
using System.Reflection;
using Android.Support.V4.App;
using Rg.Plugins.Popup.Services;
using Plugin.Connectivity.Abstractions;
using Android.Gms.Location;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Droid.Renderers;
using DRATETIX.Portable.Droid.Implementations;
using DRATETIX.Portable.Droid.BleHelper;
using Android.Util;
using DRATETIX.Portable.Droid.BroadcastReceivers;
using HockeyApp.Android;
using Android.Content.Res;

namespace DRATETIX.Portable.Droid
{
    /// <summary>
    /// ConfigurationChanges keeps the activity from being recreated on rotation or screen-size
    /// changes, and the orientation is fixed to portrait.
    /// </summary>
    [Activity(Label = "AppName", Theme = "@style/MyTheme",
                        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        TextView _badgeView;
        /// <summary>
        /// Static and shared across instances; OnRequestPermissionsResult casts it with "as" to the
        /// view model type matching the request code, so an object of another type yields null
        /// there.
        /// </summary>
        public static ObservableObject observableObject;

        /// <summary>
        /// The outer try logs any startup failure instead of letting it escape. Order matters here:
        /// the layout resources must be set before base.OnCreate, and Forms.Init must run before
        /// LoadApplication.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // A separate try lets startup continue when crash-reporting registration fails,
                // for example when the manifest meta-data is missing.
                try
                {
                    RegisterHockyApp();
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog(LogType.ERROR, "MainActivityOnCreate", "Error in main activity", ex);
                }
                // FormsAppCompatActivity reads these resources during base.OnCreate to inflate the
                // tab bar and toolbar.
                TabLayoutResource = Resource.Layout.Tabbar;
                ToolbarResource = Resource.Layout.Toolbar;

                base.OnCreate(bundle);
                // Plugins that need the current Android activity read it from
                // CrossCurrentActivity, so it is set before they are initialized.
                CrossCurrentActivity.Current.Activity = this;
                global::Xamarin.Forms.Forms.Init(this, bundle);
                FFImageLoading.Forms.Droid.CachedImageRenderer.Init(null);
                CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();
                Acr.UserDialogs.UserDialogs.Init(this);
                OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer.Init();
                // Dividing pixels by density gives density-independent units, and the int cast
                // truncates. For example, 1080 px at density 2.625 gives 411.43, stored as 411.
                App.Width = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
                App.Height = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
                LoadApplication(new App());
                // With Pan, the soft keyboard slides the window up rather than resizing the page
                // layout.
                global::Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(global::Xamarin.Forms.Application.Current.On<global::Xamarin.Forms.PlatformConfiguration.Android>(), global::Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);

                // The status bar colour and system-bar background flags exist only from Lollipop
                // on.
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
                {
                    var window = Window;
                    window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                    // Setting visibility to 0 clears any fullscreen or light-status-bar flags, so
                    // the bar is shown with the colour set below.
                    window.DecorView.SystemUiVisibility = 0;

                    // make sure view is being correctly rendered in old android/api version
                    var oldStatusBarHeightField = typeof(global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity).GetField("_statusBarHeight", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The private field is located by reflection. When it exists, setting it to 0
                    // stops Forms from reserving extra status-bar height. When it does not exist,
                    // this step is skipped.
                    if (oldStatusBarHeightField != null)
                    {
                        oldStatusBarHeightField.SetValue(this, 0);
                    }
                    // end :: make sure view is being correctly rendered in old android/api version

                    window.SetStatusBarColor(new Android.Graphics.Color(0, 0, 0, 255));
                }

                // create toolbar
                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.Toolbar);
                // Making the inflated toolbar the support action bar is what routes its home/up
                // item to OnOptionsItemSelected.
                SetSupportActionBar(toolbar);

                DRATETIX.Portable.Droid.BleHelper.Helper.RegisterDeviceRegistrationId();

                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
                {
                    // Null label and icon fall back to the activity's own attributes. Only the
                    // colour of the recent-tasks entry is customized, and it must be opaque.
                    ActivityManager.TaskDescription taskDescription = new ActivityManager.TaskDescription
                    (
                    null,   // Tack label, null means use the label attribute on this activity
                    null,   // Tack icon, null means use the icon attribute on this activity
                            // For the the background color of the task's entry on the recent tasks,
                            // list, use Color class to convert a ARGB value into a `unit`

                        // gotta be opaque
                        // `Color` class provide the several useful color apis
                        global::Android.Graphics.Color.Rgb(40, 40, 40)
                    );

                    // Set the task description of the current topmost activity
                    // this method can be called from any activity part of the task
                    SetTaskDescription(taskDescription);
                }

                // The audit upload runs only when app data exists and the user is both registered
                // and validated. Task.Run keeps it off the UI thread, so exceptions thrown inside
                // it are not caught by the surrounding try.
                if (App.appData != null && App.appData.IsRegistered && App.appData.IsValidated)
                {
                    Task.Run(() =>
                    {
                        //Push all Audit files saved in the mobile
                        AuditHelper auditHelper = new AuditHelper(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
                        //Push all Audit files saved in the mobile
                        auditHelper.PushAllAuditFilesToServer();
                    });
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.ERROR, "MainActivityOnCreate", "Error in main activity", ex);
            }
        }

        /// <summary>
        /// Only the home/up item gets special handling. When the top page's view model has a custom
        /// back command, it runs and false is returned without calling the base handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                var page = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                // BindingContext must be a BaseViewModel or null. Any other type makes this direct
                // cast throw.
                var viewModel = (BaseViewModel)page.BindingContext;
                if (viewModel != null)
                {
                    if (viewModel?.CustomBackButtonCommand != null)
                    {
                        viewModel?.CustomBackButtonCommand.Execute(null);
                        return false;
                    }
                }
                return base.OnOptionsItemSelected(item);
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// All popups are closed first. PopAllAsync is not awaited, so back routing continues right
        /// away rather than after the popups close.
        /// </summary>
        public override void OnBackPressed()
        {
            PopupNavigation.PopAllAsync(true);
            var page = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            var viewModel = (BaseViewModel)page.BindingContext;
            // A page without a view model or without a custom back command falls through to the
            // base handler.
            if (viewModel != null && viewModel.CustomBackButtonCommand != null)
            {
                viewModel.CustomBackButtonCommand.Execute(null);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Records each started action mode so ContextManagerRenderer can reach and finish it
        /// later.
        /// </summary>
        public override Android.Support.V7.View.ActionMode StartSupportActionMode(Android.Support.V7.View.ActionMode.ICallback callback)
        {
            Android.Support.V7.View.ActionMode lastActionMode = base.StartSupportActionMode(callback);
            ContextManagerRenderer.LastActionMode = lastActionMode;
            return lastActionMode;
        }

        public override void OnSupportActionModeFinished(Android.Support.V7.View.ActionMode mode)
        {
            // Cleared before the base call so the renderer never holds a finished mode.
            ContextManagerRenderer.LastActionMode = null;
            base.OnSupportActionModeFinished(mode);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // Empty or null arrays, as when a permission request is interrupted, are ignored.
                if (permissions == null || !permissions.Any() || grantResults == null || !grantResults.Any())
                {
                    return;
                }
                else
                {
                    // Request codes are cast to the enum. Values matching no case go to the base
                    // handler.
                    PermissionRequestCode request = (PermissionRequestCode)requestCode;
                    switch (request)
                    {
                        case PermissionRequestCode.CAMERA_IMAGES:
                            if (PermissionHelper.HasPermissionGivenByUser(permissions, grantResults))
                            {
                                if (observableObject != null)
                                {
                                    // If observableObject is a different type, "as" gives null and
                                    // the null-conditional call is skipped. SetRequestCam runs on
                                    // a thread-pool thread.
                                    AddRequestServiceViewModel addServiceRequestViewModel = observableObject as AddRequestServiceViewModel;
                                    Task.Run(async () =>
                                    {
                                        await addServiceRequestViewModel?.SetRequestCam();
                                    });
                                }
                            }
                            break;

                        case PermissionRequestCode.LOCATIONS:
                            if (PermissionHelper.HasPermissionGivenByUser(permissions, grantResults))
                            {
                                if (observableObject != null)
                                {
                                    // FetchLocationChange runs on the calling thread, right after
                                    // the permission is confirmed as granted.
                                    ResidentUnlockDoorsViewModel residentUnlockDoorsViewModel = observableObject as ResidentUnlockDoorsViewModel;
                                    residentUnlockDoorsViewModel.FetchLocationChange();
                                }
                            }

                            break;

                        // Unlike the camera and location cases, this case does not check
                        // grantResults: monitoring starts whenever a geofence service is
                        // available.
                        case PermissionRequestCode.GOOGLE_FENCES:
                            if (App.GetGeoFence != null)
                            {
                                App.GetGeoFence.MoniterGeoFenceEntryExit(App.AssignedReadersCommunities);
                            }
                            break;

                        // The call case also does not check grantResults. The dialer is opened
                        // from a background task when the stored object is a HelpSupportViewModel.
                        case PermissionRequestCode.CALL:
                            if (observableObject != null)
                            {
                                HelpSupportViewModel helpSupportViewModel = observableObject as HelpSupportViewModel;
                                Task.Run(() =>
                                {
                                    helpSupportViewModel?.OpenDialer();
                                });
                            }
                            break;

                        // Audit results are consumed here and never reach the base handler.
                        case PermissionRequestCode.AUDIT:
                            break;

                        default:
                            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The message, stack trace and request code are logged together, so a failing case
                // can be traced back to its request.
                LogWriter.WriteLog(LogType.ERROR, "OnRequestPermissionsResult", ex.Message + " " + ex.StackTrace + " requestCode=" + requestCode);
            }
        }

        /// <summary>
        /// Reads the HockeyAppId entry from the application meta-data declared in the manifest. A
        /// missing key gives null, and missing meta-data throws, which OnCreate's inner catch logs.
        /// </summary>
        private string GetSettingFromManifestFile(Context context)
        {
            var applicationInfo = context.PackageManager.GetApplicationInfo(context.PackageName, PackageInfoFlags.MetaData);
            var hockeyAppId = applicationInfo.MetaData.GetString("HockeyAppId");
            return hockeyAppId;
        }
        /// <summary>
        /// Registers the crash manager with the manifest id and a MyCrashManagerListener, so crash
        /// reports are handled from the very start of OnCreate.
        /// </summary>
        private void RegisterHockyApp()
        {
            CrashManager.Register(this, GetSettingFromManifestFile(this), new MyCrashManagerListener());
        }
    }
}
