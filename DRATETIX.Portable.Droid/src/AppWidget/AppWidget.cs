/*
 * Backs the home-screen widget and turns a tap on its text into an app launch. OnUpdate builds the
 * Widget1 view and wires two taps: the image sends an APPWIDGET_UPDATE broadcast back to this
 * class, which redraws the widget, and the text sends the DoorClick action. OnReceive catches
 * DoorClick, stores the click time in BleScanUtil.WidgetClickTime, and starts MainActivity in a
 * new task. Errors in both paths are logged and swallowed, so a failure leaves the widget as it
 * was.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Bluetooth;
using DRATETIX.Portable.Droid.BleHelper;

namespace DRATETIX.Portable.Droid.AppWidget
{
    [BroadcastReceiver(Label = "Galdarix Multi-Family Widget", Name = "com.galdarix.DRATETIX.Portable.appWidget")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/appwidgetprovider")]
    public class AppWidget : AppWidgetProvider
    {
        // Action string set on the text tap's intent and matched in OnReceive, so both places must
        // keep this one value.
        private static string DoorClick = "DoorClickTag";

        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            try
            {
                Log.Debug("appwidget", "OnReceive");
                // Updating by component name pushes the same view to every instance of this
                // widget, not just those in appWidgetIds.
                var thiswidget = new ComponentName(Application.Context, Java.Lang.Class.FromType(typeof(AppWidget)).Name);
                appWidgetManager.UpdateAppWidget(thiswidget, BuildRemoteViews(Application.Context, appWidgetIds));
            }
            catch (System.Exception ex)
            {
                Log.Debug("appWidget:OnUpdate", ex.Message);
            }
        }

        public override void OnEnabled(Context context)
        {
            base.OnEnabled(context);
        }
        public override void OnDisabled(Context context)
        {
            base.OnDisabled(context);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // The base class routes standard widget actions such as APPWIDGET_UPDATE to
                // OnUpdate, so an image tap redraws the widget; a custom action like DoorClick
                // falls through to the check below.
                base.OnReceive(context, intent);
                if (DoorClick.Equals(intent.Action))
                {

                    BleScanUtil.WidgetClickTime = DateTime.Now; //Save widget click time to trigger door open.

                    Intent targetIntent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                    // NewTask is needed because a broadcast receiver's context is not an activity;
                    // ClearTask drops any existing task so MainActivity starts fresh.
                    targetIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    context.StartActivity(targetIntent);
                }
            }
            catch (System.Exception ex)
            {
                Log.Debug("appWidget:OnReceive", ex.Message);
            }
        }

        RemoteViews BuildRemoteViews(Context context, int[] appWidgetIds)
        {
            var widgetView = new RemoteViews(Application.Context.PackageName, Resource.Layout.Widget1);

            RegisterClicks(Application.Context, appWidgetIds, widgetView);

            return widgetView;
        }

        void RegisterClicks(Context context, int[] appWidgetIds, RemoteViews widgetView)
        {
            Intent intent = new Intent(Application.Context, typeof(AppWidget));
            intent.SetAction(Android.Appwidget.AppWidgetManager.ActionAppwidgetUpdate);
            intent.PutExtra(Android.Appwidget.AppWidgetManager.ExtraAppwidgetIds, appWidgetIds);

            // UpdateCurrent swaps the extras of a matching pending intent, so the image tap
            // carries the latest widget ids.
            var pendingIntent = PendingIntent.GetBroadcast(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent);
            widgetView.SetOnClickPendingIntent(Resource.Id.widgetImage, pendingIntent);
            widgetView.SetOnClickPendingIntent(Resource.Id.widgetText, GetPendingSelfIntent(Application.Context, DoorClick));
        }

        PendingIntent GetPendingSelfIntent(Context context, string action)
        {
            // An explicit intent directed at the current class (the "self").
            Intent intent = new Intent(Application.Context, typeof(AppWidget));
            intent.SetAction(action);

            // Shares request code 0 with the update intent, but the different action keeps the two
            // pending intents separate.
            return PendingIntent.GetBroadcast(Application.Context, 0, intent, 0);
        }
    }
}
