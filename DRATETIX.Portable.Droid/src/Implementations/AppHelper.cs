using Android.App;
using Android.Widget;
using DRATETIX.Portable.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.AppHelper))]
namespace DRATETIX.Portable.Droid.Implementations
{
    /// <summary>
    /// The toast and the close behind the double back press that leaves the app.
    /// </summary>
    public class AppHelper : IAppHelper
    {
        public void ShowToastMessage(string message, long milliSeconds)
        {
            // Android has two toast lengths: about 2 s (short) and 3.5 s (long).
            Toast.MakeText(Application.Context, message, milliSeconds > 2000 ? ToastLength.Long : ToastLength.Short).Show();
        }

        public void CloseApp()
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity?.Finish();
        }
    }
}
