using System;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using DRATETIX.Api;
using DRATETIX.Portable;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Newtonsoft.Json;
using Xunit;

namespace DRATETIX.Tests
{
    /// <summary>
    /// The Android head's platform services, as the shared app's callers use them, on a start from
    /// stored settings: Alice (cardholder 3001), registered in Harbor Point, apartment A-101.
    /// </summary>
    public class PlatformServicesTests
    {
        static Xamarin.Forms.Page StartAsRegisteredResident(AppHarness app, bool remoteGeofence = false)
        {
            var token = "platform-services-" + Guid.NewGuid().ToString("N");
            lock (AppHarness.State.Sync)
            {
                AppHarness.State.Tokens.Add(new TokenRecord { Token = token, UserId = 1, CardHolderId = 3001, IssuedUtc = DateTime.UtcNow });
            }
            var settings = new AppProperties
            {
                SecurityToken = token,
                IsValidated = true,
                IsRegistered = true,
                IsCommuniytyOrApartmentRegistered = true,
                UserData = new User
                {
                    UserType = DRATETIX.Entities.UserType.Resident, Email = "alice@harbor.example", UserPhoneNo = "5550100001", UserPIN = "1234",
                    CommunityId = 1001, CommunityName = "Harbor Point", CommunityNumber = "HP1001", ApartmentId = 501, ApartmentName = "A-101",
                    CardHolderId = 3001, CardId = 4001, EnterpriseId = 100, IsRemoteGeoence = remoteGeofence
                }
            };
            Directory.CreateDirectory(Path.Combine(app.Storage, "DRATETIX"));
            File.WriteAllText(Path.Combine(app.Storage, "DRATETIX", "T"), JsonConvert.SerializeObject(settings));
            var page = app.Launch();
            // Home loads the readers on its first appearance; the tests start once it has.
            app.WaitFor(() => App.BLEReaderDetails?.Count > 0);
            return page;
        }

        [Fact]
        public void FromStoredSettingsTheAppOpensHomeWithAScannerAndAsksForPermissions()
        {
            using (var app = new AppHarness())
            {
                int asked = AndroidHost.PermissionRequests.Count;

                Assert.IsType<HomePage>(StartAsRegisteredResident(app));

                Assert.NotNull(App.DeviceScanner);
                Assert.Contains(AndroidHost.PermissionRequests.Skip(asked), p => p.SequenceEqual(new[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.WriteExternalStorage }));
                var stored = app.Stored();
                Assert.Equal("1.0", stored.DeviceInfo.AppVersion);
                Assert.Equal("Google", stored.DeviceInfo.Manufacturer);
            }
        }

        [Fact]
        public void HelpAndSupportDialsMailsAndOpensTheUserGuide()
        {
            using (var app = new AppHarness())
            {
                StartAsRegisteredResident(app);
                app.Do(() => App.NavPage.PushAsync(new HelpSupportPage()));
                var help = (HelpSupportViewModel)app.WaitForPage<HelpSupportPage>().BindingContext;
                Assert.True(app.WaitFor(() => help.PhoneNo == "5550109000"));
                int started = AndroidHost.StartedIntents.Count;

                app.Do(() => help.PlaceCall.Execute(null));
                // The dialer opens once the phone prompt is answered.
                Assert.True(app.WaitFor(() => AndroidHost.StartedIntents.Count > started));
                app.Do(() => help.SendEmail.Execute(null));
                app.Do(() => help.NavigateToCoach.Execute(null));

                var intents = AndroidHost.StartedIntents.Skip(started).ToArray();
                Assert.Equal(new[] { Intent.ActionDial, Intent.ActionSendto, Intent.ActionView }, intents.Select(i => i.Action));
                Assert.Equal("tel:5550109000", intents[0].Data.ToString());
                Assert.Equal("mailto:help@harbor-living.example", intents[1].Data.ToString());
                Assert.Equal("content://com.galdarix.DRATETIX.Portable.fileprovider/files/GaldarixResident_Android_QuickReferenceUserGuide.pdf", intents[2].Data.ToString());
                Assert.Equal("application/pdf", intents[2].Type);
                Assert.StartsWith("%PDF-", File.ReadAllText(Path.Combine(app.Storage, "GaldarixResident_Android_QuickReferenceUserGuide.pdf")));
            }
        }

        [Fact]
        public void AboutShowsTheInstalledVersionAndSaysUpToDateOnlyWhenNoNewerOneExists()
        {
            using (var app = new AppHarness())
            {
                StartAsRegisteredResident(app);
                app.Do(() => App.NavPage.PushAsync(new AboutPage()));
                var about = app.WaitForPage<AboutPage>();
                Assert.Equal("Version 1.0", app.Run(() => ((Xamarin.Forms.Label)about.FindByName("lblVersionNo")).Text));
                var check = ((AboutViewModel)about.BindingContext).CheckVersion;

                int shown = UserDialogs.Shown.Count;
                app.Do(() => App.appData.UserData.AppLatestVersion = "1.0.0");
                app.Do(() => check.Execute(null));
                Assert.Contains(ConstantMessages.DRATETIXUptodate, AppHarness.ShownSince(shown));

                shown = UserDialogs.Shown.Count;
                app.Do(() => App.appData.UserData.AppLatestVersion = "1.2");
                app.Do(() => check.Execute(null));
                Assert.DoesNotContain(ConstantMessages.DRATETIXUptodate, AppHarness.ShownSince(shown));
            }
        }

        [Fact]
        public void BackReturnsHomeFromAPageWithItsOwnBackAndFromAnOrdinaryPage()
        {
            using (var app = new AppHarness())
            {
                var home = StartAsRegisteredResident(app);
                app.Do(() => ((HomeViewModel)home.BindingContext).AddRequestServiceCommand.Execute(null));
                app.WaitForPage<AddRequestServicePage>();

                app.Do(() => AndroidHost.CurrentActivity.OnBackPressed());

                Assert.IsType<HomePage>(app.WaitForPage<HomePage>());

                app.Do(() => ((HomeViewModel)home.BindingContext).ReportsCommand.Execute(null));
                app.WaitForPage<ReportsPage>();
                app.Do(() => AndroidHost.CurrentActivity.OnBackPressed());
                Assert.IsType<HomePage>(app.WaitForPage<HomePage>());
            }
        }

        [Fact]
        public void RemoteUnlockWithLocationOffSendsTheUserToTheLocationSettings()
        {
            using (var app = new AppHarness())
            {
                var home = StartAsRegisteredResident(app, remoteGeofence: true);
                AndroidHost.LocationEnabled = false;
                UserDialogs.ConfirmAnswer = true;
                try
                {
                    int started = AndroidHost.StartedIntents.Count;
                    app.Do(() => ((HomeViewModel)home.BindingContext).ResidentUnlockDoorsCommand.Execute(null));
                    app.WaitForPage<ResidentUnlockDoorsPage>();

                    Assert.True(app.WaitFor(() => AndroidHost.StartedIntents.Skip(started).Any(i => i.Action == Android.Provider.Settings.ActionLocationSourceSettings)));
                }
                finally
                {
                    AndroidHost.LocationEnabled = true;
                    UserDialogs.ConfirmAnswer = false;
                }
            }
        }

        [Fact]
        public void ABackPressReachingTheSignInPageWarnsFirstAndThenClosesTheApp()
        {
            using (var app = new AppHarness())
            {
                var login = app.Launch();
                int toasts = AndroidHost.Toasts.Count;

                app.Do(() => login.SendBackButtonPressed());
                Assert.Equal(new[] { ConstantMessages.CloseMessage }, AndroidHost.Toasts.Skip(toasts));
                Assert.NotNull(AndroidHost.CurrentActivity);

                app.Do(() => login.SendBackButtonPressed());
                Assert.Null(AndroidHost.CurrentActivity);
            }
        }
    }
}
