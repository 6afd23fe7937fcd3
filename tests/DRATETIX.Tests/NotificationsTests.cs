using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Gms.Location;
using Android.Widget;
using DRATETIX.Portable;
using DRATETIX.Portable.Droid;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Xunit;

namespace DRATETIX.Tests
{
    /// <summary>
    /// Notification history and detail (from the Android toolbar's bell), push messages and
    /// the device token, the geofence entry report. Alice (apartment A-101, Harbor Point 1001).
    /// </summary>
    public class NotificationsTests
    {
        const string Email = "alice@harbor.example";
        const string Mobile = "5550100001";

        static int AliceId => AppHarness.State.UserByEmail(Email).UserId;

        static T View<T>(int id) where T : Android.Views.View => AndroidHost.CurrentActivity.FindViewById<T>(id);

        // Starts this app (SignIn would otherwise go on with a sign-in page a former test left) and signs Alice in.
        static HomePage SignIn(AppHarness app)
        {
            app.Launch();
            return app.SignIn(Email, Mobile, pick: "A-101");
        }

        // Signs in and stays: setting the PIN registers the device's push token.
        static HomePage SignedInAndRegistered(AppHarness app)
        {
            var home = SignIn(app);
            Assert.True(app.WaitFor(() => !string.IsNullOrEmpty(App.appData.DeviceRegistrationId)));
            // The reader list home asks for on appearing has come back.
            Thread.Sleep(1000);
            return home;
        }

        static void Push(string badge, string title = "Visitor arrived", string alert = "Your visitor Dan is at the gate.", string pin = null)
        {
            var data = new Dictionary<string, string> { ["title"] = title, ["alert"] = alert, ["badge"] = badge, ["sound"] = "default" };
            if (pin != null)
                data["Pin"] = pin;
            AndroidHost.DeliverPush(data);
        }

        [Fact]
        public void TheToolbarBellListsTheNotificationsTheBackendHoldsAndATapShowsOne()
        {
            using (var app = new AppHarness())
            {
                AppHarness.State.AddNotification(AliceId, "Pool closed", "The pool is closed on Monday.");
                SignIn(app);

                app.Do(() => View<ImageView>(Resource.Id.notificationImageView).PerformClick());

                var page = app.WaitForPage<NotificationPage>();
                var list = (NotificationViewModel)page.BindingContext;
                Assert.True(app.WaitFor(() => list.InfoText == "Notifications ( 3 )"));
                Assert.Equal("Pool closed", list.NotificationList.First().Subject);
                Assert.Equal(0, app.Stored().NotificationCount);

                app.Do(() => ((Xamarin.Forms.ListView)page.FindByName("listNotification")).SelectedItem = list.NotificationList[0]);

                var detail = (NotificationDetailsViewModel)app.WaitForPage<NotificationDetailsPage>().BindingContext;
                Assert.Equal("Pool closed", detail.Subject);
                Assert.Equal("The pool is closed on Monday.", detail.Body);
            }
        }

        [Fact]
        public void TheDeviceTokenReachesTheBackendAtSignInAndWhenFirebaseRenewsIt()
        {
            using (var app = new AppHarness())
            {
                SignedInAndRegistered(app);
                Assert.True(app.WaitFor(() => AppHarness.State.DeviceRegistrations.Any(d => d.UserId == AliceId && d.RegistrationId == Firebase.Iid.FirebaseInstanceId.Instance.Token)));

                AndroidHost.RefreshPushToken();

                string renewed = Firebase.Iid.FirebaseInstanceId.Instance.Token;
                Assert.True(app.WaitFor(() => AppHarness.State.DeviceRegistrations.Any(d => d.UserId == AliceId && d.RegistrationId == renewed)));
                Assert.Equal(renewed, app.Stored().DeviceRegistrationId);
            }
        }

        [Fact]
        public void APushedNotificationIsShownAndCountedOnTheHomeBadge()
        {
            using (var app = new AppHarness())
            {
                SignedInAndRegistered(app);
                var shown = AndroidHost.Notifications;

                Push(((int)NotificationType.Vistor).ToString());

                Assert.Equal("Visitor arrived", AndroidHost.Notifications.Except(shown).Single().ContentTitle);
                Assert.True(app.WaitFor(() => View<TextView>(Resource.Id.txt_badge).Text == "1"));
                Assert.Equal(Android.Views.ViewStates.Visible, app.Run(() => View<TextView>(Resource.Id.txt_badge).Visibility));
                Assert.True(app.WaitFor(() => app.Stored()?.NotificationCount == 1));
            }
        }

        [Fact]
        public void AnnouncementsAreShownButNotCountedAndBadgesBelowTheNotificationKindsAreDropped()
        {
            using (var app = new AppHarness())
            {
                SignedInAndRegistered(app);
                var shown = AndroidHost.Notifications;

                Push(((int)MessageCode.SiteAnnouncement).ToString(), "Fire drill", "Drill at noon.");
                Push("5", "Other", "Not for this app.");

                Assert.Equal(new[] { "Fire drill" }, AndroidHost.Notifications.Except(shown).Select(n => n.ContentTitle));
                Assert.Equal(0, App.appData.NotificationCount);
            }
        }

        [Fact]
        public void ActivateKeyBoxDoorRefreshesTheReadersOnlyWhenTheWhitelistIsOlderThanADay()
        {
            using (var app = new AppHarness())
            {
                SignedInAndRegistered(app);
                string code = ((int)MessageCode.ActivateKeyBoxDoor).ToString();

                var recent = DateTime.Now.AddHours(-1);
                app.Do(() => App.appData.WhiteListUpdateDate = recent);
                Push(code);
                Thread.Sleep(1000);
                Assert.Equal(recent, App.appData.WhiteListUpdateDate);

                app.Do(() => App.appData.WhiteListUpdateDate = DateTime.Now.AddDays(-2));
                Push(code);
                Assert.True(app.WaitFor(() => App.appData.WhiteListUpdateDate > recent));
                Assert.True(app.WaitFor(() => app.Stored()?.WhiteListUpdateDate > recent));
            }
        }

        [Fact]
        public void NewPinReceivedSetsThePin()
        {
            using (var app = new AppHarness())
            {
                SignedInAndRegistered(app);

                Push(((int)MessageCode.NewPinReceived).ToString(), pin: "4321");

                Assert.True(app.WaitFor(() => app.Stored()?.UserData.UserPIN == "4321"));
                Assert.Equal("4321", App.appData.UserData.UserPIN);
            }
        }

        [Fact]
        public void EnteringTheCommunitysFenceReportsItToTheBackend()
        {
            using (var app = new AppHarness())
            {
                try
                {
                    var before = AndroidHost.Geofences.ToArray();
                    SignIn(app);
                    Assert.True(app.WaitFor(() => AndroidHost.Geofences.Any(f => f.RequestId == "1001" && !before.Contains(f))));
                    AndroidHost.Position = new Android.Locations.Location("fused") { Latitude = 37.8080, Longitude = -122.4177 };

                    Assert.Equal(1, AndroidHost.FireGeofence(Geofence.GeofenceTransitionEnter, "1001"));

                    Assert.True(app.WaitFor(() => AppHarness.State.GeofenceReports.Any(r => r.UserId == AliceId && r.BuildingIdList.Contains(1001) && r.TokenList.Count == 1)));
                }
                finally
                {
                    AndroidHost.Position = null;
                }
            }
        }
    }
}
