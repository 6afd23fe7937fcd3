/*
 * Builds and posts Android notifications from a NotificationEntity. ShowNotification and
 * CreateNotification both go through createNotification. It configures a compat builder, picks the
 * icon and, on Android 8.0 and later, creates the app's single channel before building.
 * ShowNotification then posts the result under the entity's id or a random one, while
 * CreateNotification only returns it. CancelNotification removes a posted notification by id. Each
 * public method catches and logs exceptions instead of throwing.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Java.IO;
using System;

namespace DRATETIX.Portable.Droid.Service
{
    public class NotificationHelper
    {
        /// <summary>
        /// CreateNotification and ShowNotification return without doing anything when this is null.
        /// </summary>
        private Context context;

        /// <summary>
        /// All notifications go to this one channel; on Android 8.0 and later this id ties the
        /// builder to the channel created in createNotification.
        /// </summary>
        private const string CHANNEL_ID = "com.dratetix.AppNotification";
        private const string CHANNEL_NAME = "App Notifications";


        //random notification id
        private int NotificationId
        {
            // Each read gives a new value: Next(8999) returns 0 to 8998, so the id lies between
            // 1000 and 9998.
            get
            {
                var random = new System.Random();
                int v = random.Next(8999) + 1000;
                return v;
            }
        }


        /// <summary>
        /// Gets the notification icon.
        /// </summary>
        /// <returns>The notification icon.</returns>
        /// <param name="builder">Builder.</param>
        private int getNotificationIcon(NotificationCompat.Builder builder)
        {
            // From Lollipop on, the small icon uses the non-alpha drawable and the builder gets a
            // fixed accent color; older versions use the normal icon.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {//Lollipop (Android 5.0) and later
                int color = 0xBB1A20;
                builder.SetColor(color);
                return Resource.Drawable.icon_non_alpha;
            }
            else
            {//Versions below Lollipop
                return Resource.Drawable.icon;
            }

        }
        //Initializing the NotificationChannel
        private NotificationChannel createNotificationChannel(NotificationEntity notificationEntity)
        {
            // High importance lets the notification appear as a heads-up; the platform keeps the
            // importance and visibility from the first creation of a channel id, so changing them
            // here does not affect devices where the channel already exists.
            NotificationImportance importance = NotificationImportance.High;
            var notificationChannel = new NotificationChannel(CHANNEL_ID, CHANNEL_NAME, importance);
            notificationChannel.LockscreenVisibility = NotificationVisibility.Private;
            return notificationChannel;
        }
        public NotificationHelper(Context context)
        {
            this.context = context;
        }
        //Creating a notification
        public Notification CreateNotification(NotificationEntity notificationEntity)
        {
            try {
                if (context == null)
                    return null;
                // config a NotificationCompat ,inorder to show it notification
                createNotification(notificationEntity, out NotificationManager notificationManager, out Notification notification);
                // The built notification is returned without being posted; only ShowNotification
                // calls Notify.
                return notification;
            }
            catch(Exception exc)
            {
                Android.Util.Log.Debug("CreateNotification", exc.Message);

                return null;
            }
        }

        /// <summary>
		/// Used to actually show the the notificaiton instance
		/// </summary>
		/// <param name="notificationEntity"></param>
		public void ShowNotification(NotificationEntity notificationEntity)
        {
            //Add notification body 
            try
            {
                if (context == null || notificationEntity == null)
                    return;
                createNotification(notificationEntity, out NotificationManager notificationManager, out Notification notification);

                // An entity id of 0 gets a random id, so such calls do not replace each other
                // unless the random ids happen to match.
                notificationManager.Notify(notificationEntity.Id == 0 ? NotificationId : notificationEntity.Id, notification);
            }
            catch (Exception exc)
            {
                Android.Util.Log.Debug("NotificationHelper.ShowNotification", exc.Message);
            }
        }
        void createNotification(NotificationEntity notificationEntity, out NotificationManager notificationManager, out Notification notification)
        {
            NotificationCompat.Builder builder = new NotificationCompat.Builder(context);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // On Android 8.0 and later the builder must carry the channel id, otherwise the
                // posted notification is not shown.
                builder = new Android.Support.V4.App.NotificationCompat.Builder(context, CHANNEL_ID);
            }
            // The expandable big-text style is set only when BigText has content; the collapsed
            // view still uses ContentText.
            if (!string.IsNullOrWhiteSpace(notificationEntity.BigText))
            {
                //define big text style
                var bigTextStyle = new NotificationCompat.BigTextStyle();
                bigTextStyle.BigText(notificationEntity.BigText);
                builder.SetStyle(bigTextStyle);
            }
            var _notificationUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);//Default Notification Sound
            var notificationBuilder = builder.SetSmallIcon(getNotificationIcon(builder))
                                                   .SetOngoing(false)
                                                   .SetAutoCancel(notificationEntity.IsAutoCancel)                                                   
                                                   .SetContentTitle(notificationEntity.ContentTitle)
                                                   .SetContentText(notificationEntity.ContentText)
                                                   .SetDefaults((int)notificationEntity.NotificationDefaults)
                                                   .SetContentIntent(notificationEntity.ContentIntent);

            if (notificationEntity.Actions != null)
            {
                foreach (var item in notificationEntity.Actions)
                {
                    builder.AddAction(item);
                }
            }


            // Returned to the caller through the out parameter so that ShowNotification can post
            // with the same manager.
            notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;

            //Android O
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationChannel = createNotificationChannel(notificationEntity);
                // Runs on every call; when the channel already exists, the system keeps it as it
                // is.
                notificationManager.CreateNotificationChannel(notificationChannel);
            }

            notification = builder.Build();
        }


        /// <summary>
        /// Cancel or clear a Notification 
        /// </summary>
        /// <param name="notificationId"></param>
        public void CancelNotification(int notificationId)
        {
            try
            {
                var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                // Cancelling an id that is not showing has no effect.
                notificationManager.Cancel(notificationId);
            }
            catch(Exception exc)
            {
                Android.Util.Log.Debug("CancelNotification", exc.Message);
            }
        }

    }
}
