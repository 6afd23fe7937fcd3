/*
 * Portrait-only launcher activity, shown with the splash theme, that immediately starts
 * MainActivity; NoHistory removes it from the back stack, so Back from MainActivity does not
 * return to it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace DRATETIX.Portable.Droid
{
    [Activity(Label = "@string/app_name", MainLauncher = true, Theme = "@style/Theme.Splash", NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]

    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Intent intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
        }
    }
}
