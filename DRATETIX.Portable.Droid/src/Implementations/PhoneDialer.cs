using System;
using Android.App;
using Android.Content;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.PhoneDialer))]
namespace DRATETIX.Portable.Droid.Implementations
{
    public class PhoneDialer : IDialer
    {
        /// <summary>
        /// Opens the phone app with the number filled in; the user places the call.
        /// </summary>
        public bool Dial(string number)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number));
                intent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "Dial", ex.Message, ex);
            }
            return false;
        }
    }
}
