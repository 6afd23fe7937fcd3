/*
 * Tells the crash manager to upload crash reports automatically.
 */
using HockeyApp.Android;


namespace DRATETIX.Portable.Droid.BroadcastReceivers
{
    public class MyCrashManagerListener : CrashManagerListener
    {
        public override bool ShouldAutoUploadCrashes()
        {
            return true;
        }
    }
}
