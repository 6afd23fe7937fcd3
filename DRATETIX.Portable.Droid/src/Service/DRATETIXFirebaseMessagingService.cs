/*
 * Receives Firebase push messages and turns each one into a local notification, an in-app
 * broadcast and, depending on the badge code, an app action. HandleMessage ignores messages until
 * the shared App.appData shows a registered, validated device with a registration id. It then
 * reads the fields either from a JSON string or from flat keys. Announcement codes stop after
 * display, two other codes refresh the reader list or set a new PIN, and any other code raises the
 * stored notification count and the home page's counter.
 */
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Newtonsoft.Json;
using DRATETIX.Portable.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DRATETIX.Portable.Extensions;
using DRATETIX.Portable.Views;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Services.Concrete;

namespace DRATETIX.Portable.Droid.Service
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class DRATETIXFirebaseMessagingService : FirebaseMessagingService
    {
        // Action string of the broadcast that UpdateActivityData sends after each displayed
        // message; receivers must filter on this exact value.
        public string NotificationDataBroadcast { get; private set; } = "com.dratetix.notificationDataBroadcast";

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                HandleMessage(this.ApplicationContext, message);
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug("FireBaseService", ex.Message);
            }
        }

        void HandleMessage(Context context, RemoteMessage message)
        {
            try
            {
                // App.appData is shared with the rest of the app; when the service runs before the
                // UI has loaded it, it is read from storage here, blocking until the read
                // completes.
                if (App.appData == null)
                    App.appData = Task.Run(async () => await StorageHelper.Read<AppProperties>(string.Empty)).Result;
                // FirebaseIIDService stores DeviceRegistrationId only when a token arrives for a
                // validated device, so messages that come before that point are dropped here.
                if (App.appData == null || !App.appData.IsRegistered || !App.appData.IsValidated || string.IsNullOrWhiteSpace(App.appData.DeviceRegistrationId))
                    return;

                //hander body is the payload data
                string Title = string.Empty;
                string Alert = string.Empty;
                string Badge = string.Empty;
                string Sound = string.Empty;
                string Community = string.Empty;
                string ApplicationId = string.Empty;
                string Payload = string.Empty;

                //This is for parsing data from apns gateway
                if (message.Data.ContainsKey("default"))
                {
                    // A message with a "default" entry carries the whole notification as one JSON
                    // string; any other message is read from its flat keys below.
                    Payload = message.Data["default"];
                }
                
                GCM gcmPayload = null;
                //Send Notifications:  APNS     
                if (!string.IsNullOrWhiteSpace(Payload))
                {
                    gcmPayload = JsonConvert.DeserializeObject<GCM>(Payload);
                    Title = gcmPayload?.Title;
                    Alert = gcmPayload?.Alert;
                    // Badge is an int in the JSON model, so it becomes its decimal string here to
                    // be compared with the message codes below; this path has no minimum-badge
                    // check.
                    Badge = gcmPayload?.Badge.ToString();
                    Sound = gcmPayload?.Sound;
                    // The code comes from the nested data object's "Pin" entry, not the top-level
                    // Pin field; a missing entry makes the indexer throw, and the outer catch
                    // drops the message.
                    Community = gcmPayload?.Data["Pin"];

                }
                else
                {
                    //Send Notifications:  GCM  
                    Title = message.Data.ContainsKey("title") ? message.Data["title"] : string.Empty;
                    Alert = message.Data.ContainsKey("alert") ? message.Data["alert"] : string.Empty;
                    Badge = message.Data.ContainsKey("badge") ? message.Data["badge"] : string.Empty;
                    Sound = message.Data.ContainsKey("sound") ? message.Data["sound"] : string.Empty;
                    Community = message.Data.ContainsKey("Pin") ? message.Data["Pin"] : string.Empty;
                    // Flat-key messages need a numeric badge from the first notification type
                    // (17) on. A non-numeric badge throws in Convert and the message is dropped.
                    if (string.IsNullOrEmpty(Badge) || Convert.ToInt64(Badge) < (int)NotificationType.Vistor)
                        return;

                }
                string DeviceRegistrationIdv1 = App.appData.DeviceRegistrationId;
                string deviceId = string.Empty;
                string SSOID = string.Empty;

                // Display happens before the badge is examined, so announcements and command codes
                // still show a notification when sound and text are present.
                ShowNotification(Sound, Title, Alert);
                UpdateActivityData("receive");
                if (string.IsNullOrWhiteSpace(Badge))
                    return;
                // The two announcement codes end here, so they do not raise the notification
                // count.
                if (Badge.Equals(((int)MessageCode.OEMAnnouncement).ToString()) || Badge.Equals(((int)MessageCode.SiteAnnouncement).ToString()))
                {
                    return;
                }
                else if(Badge.Equals(((int)MessageCode.ActivateKeyBoxDoor).ToString()))
                { 
                    // Refreshes at most once per 24 hours: with the last update at 09:00, a
                    // message at 20:00 the same day returns here, while one at 10:00 the next day
                    // continues.
                    if (App.appData.WhiteListUpdateDate.AddHours(24) > DateTime.Now)
                        return;
                    ICommunitySelectionManager objCommunity = new CommunitySelectionManager();
                    if (objCommunity == null)
                        return;
                    objCommunity.GetAuthorizeReader();
                    return;
                }
                else if (Badge.Equals(((int)MessageCode.NewPinReceived).ToString()))
                {
                    IChangePIN changePIN = new ChangePIN();
                    if (changePIN == null)
                        return;
                    changePIN.SetNewPin(Community);
                    return;
                }

                if (App.appData == null)
                    App.appData = new AppProperties();
                App.appData.NotificationCount = App.appData.NotificationCount + 1;
                // The save is started without waiting, so the counter update below does not wait
                // on storage.
                Task.Run(async () => await StorageHelper.Write<AppProperties>(App.appData, string.Empty));
                
                // If the user is on the home page, its view model counter is updated at once;
                // other pages are left alone.
                var lastPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                if(lastPage is HomePage)
                {
                    ((HomeViewModel)((HomePage)lastPage).BindingContext).NotificationCount = App.appData.NotificationCount;
                }
               
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug("FireBaseService", $"Exception: {nameof(HandleMessage)} {ex.Message}");
            }
        }

        // Shows nothing unless a sound value is present and at least one of title and description
        // is not blank; a message with a sound and only a description still shows.
        void ShowNotification(string sound, string title, string description)
        {
            if (string.IsNullOrEmpty(sound) || (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(description)))
                return;
            Intent intent = new Intent();

            // Set parameters for showing Notification
            var notificationEntity = new NotificationEntity
            {
                SmallIcon = Portable.Droid.Resource.Drawable.icon,
                IsAutoCancel = true,
                BigText = description,
                ContentTitle = title,
                ContentText = description,
                NotificationDefaults = Android.App.NotificationDefaults.Sound | Android.App.NotificationDefaults.Lights,
            };
            // Tapping the notification opens MainActivity; request code 0 with UpdateCurrent makes
            // every notification share the same PendingIntent.
            intent = new Intent(this, typeof(MainActivity));
            if (intent != null)
            {
                var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.UpdateCurrent);
                notificationEntity.ContentIntent = pendingIntent;
            }

            // Id stays 0, so NotificationHelper assigns a random id between 1000 and 9998.
            var notificationHelper = new NotificationHelper(Android.App.Application.Context);
            notificationHelper.ShowNotification(notificationEntity);
        }
        int CreateNotificationId()
        {
            var random = new System.Random();
            int v = random.Next(8999) + 1000;
            return v;
        }
        // Sends an app-wide broadcast with the given text in the "Message" extra; HandleMessage
        // passes "receive".
        void UpdateActivityData(string message)
        {
            Intent intent = new Intent(NotificationDataBroadcast);
            intent.PutExtra("Message", message);
            Android.App.Application.Context.SendBroadcast(intent);
        }
    }
}
