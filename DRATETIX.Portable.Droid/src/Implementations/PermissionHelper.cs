using System;
using System.Collections.Generic;
using System.Linq;

using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Util;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.PermissionHelper))]
namespace DRATETIX.Portable.Droid.Implementations
{
    public class PermissionHelper : IPermission
    {
        public List<string> DRATETIXPermission()
        {
            return DRATETIXPermissionsList();
        }

        public static List<string> DRATETIXPermissionsList()
        {
            List<string> permissionsList = new List<string>()
            {
                Android.Manifest.Permission.AccessFineLocation,
                Android.Manifest.Permission.AccessCoarseLocation,
                Android.Manifest.Permission.Bluetooth,
                Android.Manifest.Permission.BluetoothAdmin,
                Android.Manifest.Permission.AccessNetworkState,
                Android.Manifest.Permission.AccessWifiState,
                Android.Manifest.Permission.ReceiveBootCompleted,
                Android.Manifest.Permission.Internet,
                Android.Manifest.Permission.Vibrate,
                Android.Manifest.Permission.WriteExternalStorage,
                Android.Manifest.Permission.UseFingerprint
            };
            return permissionsList;
        }

        public List<string> DRATETIXDialerPermission()
        {
            List<string> permissionsList = new List<string>()
            {                
                Android.Manifest.Permission.ReadPhoneState
            };
            return permissionsList;
        }

        public List<string> DRATETIXCameraPermission()
        {
            List<string> permissionsList = new List<string>()
            {
                Android.Manifest.Permission.Camera,
                Android.Manifest.Permission.WriteExternalStorage
            };
            return permissionsList;
        }

        public List<string> DRATETIXLocationPermission()
        {
            List<string> permissionsList = new List<string>()
            {
                Android.Manifest.Permission.AccessFineLocation,
                Android.Manifest.Permission.AccessCoarseLocation
            };
            return permissionsList;
        }

		public List<string> DRATETIXStoragePermission()
		{
			List<string> permissionsList = new List<string>()
			{								
				Android.Manifest.Permission.WriteExternalStorage
			};
			return permissionsList;
		}

		private static bool HasPermission(List<string> permissionsList, string permission)
        {
            try
            {
                if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    return true;
                }
                else if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity?.CheckSelfPermission(permission) != Permission.Granted)
                {
                    permissionsList.Add(permission);
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ShouldShowRequestPermissionRationale(permission);
                    return false;
                }
            }
            catch (Exception ex)
            {
#if DEBUG
                Log.Debug("PermissionHelper: HasPermission: ", ex.ToString());
#endif
            }
            return true;
        }
        public static bool HasPermissionGivenByUser(string[] permissions, Permission[] grantResults)
        {
            bool hasPermissionGranted = true;
            try
            {
                for (int i = 0; i < permissions?.Length; i++)
                {
                    if (Convert.ToInt16(grantResults?[i]) == (int)(Permission.Denied))
                    {
                        hasPermissionGranted = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
#if DEBUG
                Log.Debug("PermissionHelper: HasPermissionGivenByUser: ", ex.ToString());
#endif
            }
            return hasPermissionGranted;
        }
        public void ShowPermissionPopup(PermissionRequestCode requestCode, List<string> permissionList, ref bool hasPermission, ObservableObject observableObject = null)
        {
            try
            {
                MainActivity.observableObject = observableObject;
                Android.Util.Log.Debug("perm", "inside");
                List<string> missingPermissions = new List<string>();
                List<string> permissionListToRequest = new List<string>();

                foreach (string requiredPermissions in permissionList)
                {
                    if (!HasPermission(permissionListToRequest, requiredPermissions))
                    {
                        missingPermissions.Add(requiredPermissions);
                    }
                    else
                    {
                        Android.Util.Log.Debug("perm", "have" + requiredPermissions);
                    }
                }
                if (permissionListToRequest != null && permissionListToRequest.Count > 0)
                {
                    hasPermission = false;
                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.RequestPermissions(permissionListToRequest.ToArray(), (int)requestCode);
                   
                }
                else
                {
                    hasPermission = true;
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug("perm", "have" + ex);
            }
        }
    }
}
