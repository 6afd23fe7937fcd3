using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Locations;
using DRATETIX.Portable.Droid;
using DRATETIX.Portable;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using Xunit;

namespace DRATETIX.Tests
{
    /// <summary>
    /// The home page, unlocking over Bluetooth from the door tile and the widget, and remote unlock.
    /// Alice signs in from the start and picks A-101 in Harbor Point (remote unlock with geofence, service requests).
    /// </summary>
    public class HomeUnlockTests
    {
        const string AliceCard = "6f1c2a4e-8b3d-4c59-9e21-0a7b5d3c1e01";

        static HomeViewModel Home(AppHarness app)
        {
            var home = app.SignIn("alice@harbor.example", "5550100001", "1234", "A-101");
            var vm = (HomeViewModel)home.BindingContext;
            Assert.True(app.WaitFor(() => App.BLEReaderDetails?.Any(r => r.ReaderId == 9003) == true));
            return vm;
        }

        [Fact]
        public void HomeLoadsTheWhitelistShowsTilesBySubscriptionAndTheNearestReader()
        {
            using (var app = new AppHarness())
            {
                var vm = Home(app);
                var home = (HomePage)app.Page;

                Assert.Equal(new[] { 9001, 9002, 9003, 9004 }, App.BLEReaderDetails.Select(r => r.ReaderId).OrderBy(x => x));
                Assert.True(app.WaitFor(() => home.FindByName<View>("cvRemoteUnlock").IsVisible && home.FindByName<View>("cvServicerquest").IsVisible));

                var r = AppHarness.State.Reader(9003);
                var lck = new OfflineLock(r.SerialNumber, r.ReaderDesignator, r.SiteKey, r.ReaderId, rssi: -70);
                var reader = new OnlineReader(9001, AppHarness.State.BleKey(9001), AliceCard);
                AndroidHost.PutInRange(lck);
                try
                {
                    Assert.True(app.WaitFor(() => vm.ReaderId == 9003));
                    Assert.Equal("A-101 Door Lock", app.Run(() => vm.ReaderDescription));

                    // The online reader (-55 dBm) is nearer than the lock (-70 dBm).
                    AndroidHost.PutInRange(reader);
                    Assert.True(app.WaitFor(() => vm.ReaderId == 9001));
                    Assert.Equal("Main Entrance", app.Run(() => vm.ReaderDescription));
                }
                finally
                {
                    AndroidHost.TakeOutOfRange(reader);
                    AndroidHost.TakeOutOfRange(lck);
                }
            }
        }

        [Fact]
        public void TheDoorTileShowsBluetoothOffAndScansAgainWhenItIsBackOn()
        {
            using (var app = new AppHarness())
            {
                var vm = Home(app);
                var reader = new OnlineReader(9001, AppHarness.State.BleKey(9001), AliceCard);
                try
                {
                    AndroidHost.BluetoothOn = false;
                    Assert.True(app.WaitFor(() => vm.ReaderDescription == DRATETIX.Portable.Common.ConstantMessages.BluetoothOff));

                    AndroidHost.PutInRange(reader);
                    AndroidHost.BluetoothOn = true;
                    Assert.True(app.WaitFor(() => vm.ReaderId == 9001));
                }
                finally
                {
                    AndroidHost.BluetoothOn = true;
                    AndroidHost.TakeOutOfRange(reader);
                }
            }
        }

        [Fact]
        public void TheDoorTileUnlocksTheOnlineReader()
        {
            using (var app = new AppHarness())
            {
                var vm = Home(app);
                var reader = new OnlineReader(9001, AppHarness.State.BleKey(9001), AliceCard);
                AndroidHost.PutInRange(reader);
                try
                {
                    Assert.True(app.WaitFor(() => vm.ReaderId == 9001));
                    app.Do(() => vm.DoorOpenCommand.Execute(vm.ReaderId));

                    Assert.True(app.WaitFor(() => reader.OpenedFor.Count > 0));
                    Assert.Equal(AliceCard, reader.OpenedFor.Single());
                }
                finally
                {
                    AndroidHost.TakeOutOfRange(reader);
                }
            }
        }

        [Fact]
        public void TheDoorTileUnlocksTheOfflineLockAndReportsTheAccess()
        {
            using (var app = new AppHarness())
            {
                var vm = Home(app);
                var r = AppHarness.State.Reader(9003);
                var lck = new OfflineLock(r.SerialNumber, r.ReaderDesignator, r.SiteKey, r.ReaderId);
                AndroidHost.PutInRange(lck);
                try
                {
                    Assert.True(app.WaitFor(() => vm.ReaderId == 9003));
                    app.Do(() => vm.DoorOpenCommand.Execute(vm.ReaderId));

                    Assert.True(app.WaitFor(() => lck.Opened == 1, 20000));
                    Assert.True(app.WaitFor(() => AppHarness.State.AccessLog.Any(a => a.Kind == "OfflineAccess" && a.ReaderId == 9003 && a.Success && a.CardHolderId == 3001)));
                }
                finally
                {
                    AndroidHost.TakeOutOfRange(lck);
                }
            }
        }

        [Fact]
        public void AWidgetTapOpensTheAppWhichConnectsToTheReaderInRange()
        {
            using (var app = new AppHarness())
            {
                Home(app);
                var before = app.Page;
                var reader = new OnlineReader(9001, AppHarness.State.BleKey(9001), AliceCard);
                try
                {
                    app.Do(() => AndroidHost.PlaceWidget());
                    Assert.True(AndroidHost.TapWidget(Resource.Id.widgetText));
                    Assert.True(app.WaitFor(() => ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage is HomePage page && page != before));
                    AndroidHost.WaitIdle();

                    // The resident reaches the door within 15 s of the tap.
                    AndroidHost.PutInRange(reader);
                    Assert.True(app.WaitFor(() => reader.OpenedFor.Count > 0));
                }
                finally
                {
                    AndroidHost.TakeOutOfRange(reader);
                }
            }
        }

        static ResidentUnlockDoors OpenRemoteUnlock(AppHarness app, HomeViewModel home)
        {
            app.Do(() => home.ResidentUnlockDoorsCommand.Execute(null));
            var page = app.WaitForPage<ResidentUnlockDoorsPage>();
            var vm = (ResidentUnlockDoorsViewModel)page.BindingContext;
            Assert.True(app.WaitFor(() => vm.ResidentUnlockDoors?.Any(d => d.ReaderId == 9001) == true));
            var door = vm.ResidentUnlockDoors.First(d => d.ReaderId == 9001);
            app.Do(() => page.FindByName<ListView>("DoorsListView").NotifyRowTapped(vm.ResidentUnlockDoors.IndexOf(door), null));
            return door;
        }

        static void EnterPin(AppHarness app, string pin)
        {
            var popup = app.WaitForPage<PinConfirmationPage>();
            var vm = (PinConfirmationViewModel)popup.BindingContext;
            app.Do(() => { vm.FirstDigit = pin.Substring(0, 1); vm.SecondDigit = pin.Substring(1, 1); vm.ThirdDigit = pin.Substring(2, 1); vm.FourthDigit = pin.Substring(3, 1); });
        }

        static bool Unlatched(int readerId) => AppHarness.State.AccessLog.Any(a => a.Kind == "UnlatchDoor" && a.ReaderId == readerId && a.Success);

        [Fact]
        public void RemoteUnlockNearTheCommunityWithThePinUnlatchesTheDoor()
        {
            using (var app = new AppHarness())
            {
                var home = Home(app);
                AndroidHost.Position = new Location("gps") { Latitude = 37.8080, Longitude = -122.4177 };
                try
                {
                    var door = OpenRemoteUnlock(app, home);
                    EnterPin(app, "1234");

                    Assert.True(app.WaitFor(() => Unlatched(9001)));
                    Assert.True(app.WaitFor(() => door.DoorLockUnlockMessage == "Unlocked"));
                }
                finally
                {
                    AndroidHost.Position = null;
                }
            }
        }

        [Fact]
        public void AStaleWhitelistIsRefreshedAndARevokedTokenSignsTheUserOut()
        {
            using (var app = new AppHarness())
            {
                Home(app);
                // The reader lists of the pick and of home's first appearance have both come back.
                System.Threading.Thread.Sleep(1000);
                AppHarness.State.Revoke(App.appData.SecurityToken);
                int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
                App.appData.WhiteListUpdateDate = System.DateTime.Now.AddHours(-25);

                app.Do(() => App.Current.MainPage.Navigation.PushAsync(new ContentPage()));
                app.Do(() => App.Current.MainPage.Navigation.PopAsync());

                Assert.IsType<LoginPage>(app.WaitForPage<LoginPage>());
                Assert.Contains("You are no longer registered on this device.", AppHarness.ShownSince(shown));
                Assert.Null(App.BLEReaderDetails);
            }
        }

        [Fact]
        public void AnOfflineLockTheServerRefusesShowsItsMessageAndStaysLocked()
        {
            using (var app = new AppHarness())
            {
                var vm = Home(app);
                var r = AppHarness.State.Reader(9003);
                r.AssignedCardHolderIds.Remove(3001);
                var lck = new OfflineLock(r.SerialNumber, r.ReaderDesignator, r.SiteKey, r.ReaderId);
                AndroidHost.PutInRange(lck);
                try
                {
                    Assert.True(app.WaitFor(() => vm.ReaderId == 9003));
                    int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
                    app.Do(() => vm.DoorOpenCommand.Execute(vm.ReaderId));

                    Assert.True(app.WaitFor(() => AppHarness.ShownSince(shown).Contains("You are not authorized to open this lock.")));
                    Assert.Equal(0, lck.Opened);
                }
                finally
                {
                    AndroidHost.TakeOutOfRange(lck);
                }
            }
        }

        [Fact]
        public void RemoteUnlockWithFingerprintHardwareUnlatchesOnAMatchingFinger()
        {
            using (var app = new AppHarness())
            {
                var home = Home(app);
                AndroidHost.Position = new Location("gps") { Latitude = 37.8080, Longitude = -122.4177 };
                AndroidHost.FingerprintHardware = true;
                AndroidHost.FingerprintMatches = true;
                try
                {
                    OpenRemoteUnlock(app, home);

                    // No PIN is entered: only the fingerprint popup can have unlatched the door.
                    Assert.True(app.WaitFor(() => Unlatched(9001)));
                }
                finally
                {
                    AndroidHost.Position = null;
                    AndroidHost.FingerprintHardware = false;
                    AndroidHost.FingerprintMatches = null;
                }
            }
        }

        [Fact]
        public void RemoteUnlockRefusesAWrongPinAndListsNoDoorsFarFromTheCommunity()
        {
            using (var app = new AppHarness())
            {
                var home = Home(app);
                AndroidHost.Position = new Location("gps") { Latitude = 37.8080, Longitude = -122.4177 };
                try
                {
                    OpenRemoteUnlock(app, home);
                    EnterPin(app, "4321");
                    var pin = (PinConfirmationViewModel)app.Page.BindingContext;
                    Assert.True(app.WaitFor(() => pin.ErrorMessage == "Please enter a valid PIN."));
                    Assert.False(Unlatched(9001));

                    // Location off is PlatformServicesTests' case; here the fix is 15 km away, in Oak Gardens.
                    app.Do(() => Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync());
                    app.Do(() => App.Current.MainPage.Navigation.PopAsync());
                    AndroidHost.Position = new Location("gps") { Latitude = 37.8716, Longitude = -122.2727 };
                    app.Do(() => home.ResidentUnlockDoorsCommand.Execute(null));
                    var doors = (ResidentUnlockDoorsViewModel)app.WaitForPage<ResidentUnlockDoorsPage>().BindingContext;

                    Assert.False(app.WaitFor(() => doors.ResidentUnlockDoors?.Any() == true, 4000));
                }
                finally
                {
                    AndroidHost.Position = null;
                }
            }
        }
    }
}
