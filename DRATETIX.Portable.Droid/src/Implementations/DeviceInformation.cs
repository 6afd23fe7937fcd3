using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.DeviceInformation))]
namespace DRATETIX.Portable.Droid.Implementations
{
    /// <summary>
    /// The phone and app details sent to the server, and the location checks of the remote unlock.
    /// </summary>
    public class DeviceInformation : IDeviceInfo
    {
        public bool IslocationEnable { get; set; }

        public DeviceInfo GetDeviceInfo()
        {
            Context context = Application.Context;
            return new DeviceInfo
            {
                Model = Build.Model,
                Manufacturer = Build.Manufacturer,
                AppVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName,
                WebApiVersion = Constants.MultiFamilyWebApiVersion,
                DeviceOSVersion = Build.VERSION.Release,
                IsPrductionBuild = context.PackageName == Constants.ProductionIdentifier
            };
        }

        public void RegisterDeviceRegistrationId()
        {
            DRATETIX.Portable.Droid.BleHelper.Helper.RegisterDeviceRegistrationId();
        }

        /// <summary>
        /// True when fine location is granted and location is switched on.
        /// </summary>
        public bool CheckLocationAccess()
        {
            try
            {
                LocationManager locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
                IslocationEnable = locationManager.IsProviderEnabled(LocationManager.GpsProvider) || locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
                return Application.Context.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted && IslocationEnable;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "CheckLocationAccess", ex.Message, ex);
            }
            return false;
        }

        public void OpenSetting()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
