/*
 * Plain settings object that the messaging service fills and NotificationHelper copies into a
 * notification builder.
 */
using Android.App;
using Android.Support.V4.App;
using System.Collections.Generic;

namespace DRATETIX.Portable.Droid.Service
{
    public class NotificationEntity
    {
        public int SmallIcon { get; set; }

        /// <summary>
        /// Zero, the default, makes NotificationHelper.ShowNotification pick a random id instead.
        /// </summary>
        public int Id { get; set; }
        public bool IsOnGoing { get; set; }

        /// <summary>
        ///  big text
        /// </summary>
        public string BigText { get; set; }
        public string ContentTitle { get; set; }
        public bool IsAutoCancel { get; set; }
        public string ContentText { get; set; }
        /// <summary>
        /// Cast to int and passed to SetDefaults, so combined flags such as Sound | Lights use the
        /// system default for each.
        /// </summary>
        public NotificationDefaults NotificationDefaults { get; set; }

        /// <summary>
        /// Notification click event
        /// </summary>
        /// <value>The content intent.</value>
        public PendingIntent ContentIntent { get; set; }
        /// <summary>
        /// Lockscreen the visibility.
        /// </summary>
        /// <value>The lockscreen visibility.</value>
        public NotificationVisibility LockscreenVisibility { get; set; } = NotificationVisibility.Public;
        public string Sound { get; set; }
        /// <summary>
        /// Each action is added to the builder in list order; null means no actions.
        /// </summary>
        public List<NotificationCompat.Action> Actions { get; set; }
    }
}
