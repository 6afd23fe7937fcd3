using System;
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using DRATETIX.Portable.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.KeyboardHelper))]
namespace DRATETIX.Portable.Droid.Implementations
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public event EventHandler<KeyboardHelperEventArgs> KeyboardChanged;
        public event EventHandler<float> KeyboardShown;

        /// <summary>
        /// Hides the soft keyboard of the current activity's window.
        /// </summary>
        public void HideKeyboard()
        {
            Activity activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            InputMethodManager inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }
    }
}
