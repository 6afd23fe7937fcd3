using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using DRATETIX.Entities;
using DRATETIX.Portable;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using Xunit;

namespace DRATETIX.Tests
{
    /// <summary>
    /// Reports, account (settings, help, about), staff and vendors, residents; each
    /// started from a signed-in app: Alice (resident, Harbor Point, Glimpse subscribed), Bob
    /// (resident, Oak Gardens), Paula (property manager of Harbor Living's two communities).
    /// </summary>
    public class ReportsAccountTests
    {
        static HomePage SignInLoaded(AppHarness app, string email, string mobile, string pick = null)
        {
            var home = app.SignIn(email, mobile, pick: pick);
            Assert.True(app.WaitFor(() => App.appData.IsDataLoaded));
            return home;
        }

        static T Open<T>(AppHarness app, System.Windows.Input.ICommand command) where T : Page
        {
            app.Do(() => command.Execute(null));
            return app.WaitForPage<T>();
        }

        static AccountViewModel Account(AppHarness app, HomePage home)
            => (AccountViewModel)Open<AccountPage>(app, ((HomeViewModel)home.BindingContext).NavigateToAccountCommand).BindingContext;

        [Fact]
        public void GlimpseShowsTheFitnessCenterPeakAndItsTrend()
        {
            using (var app = new AppHarness())
            {
                var home = SignInLoaded(app, "alice@harbor.example", "5550100001", "A-101");
                var reports = (ReportsViewModel)Open<ReportsPage>(app, ((HomeViewModel)home.BindingContext).ReportsCommand).BindingContext;
                Assert.True(reports.IsGlimpseVisible);

                var glimpse = (GlimpseViewModel)Open<GlimpsePage>(app, reports.GCommand).BindingContext;
                Assert.True(app.WaitFor(() => glimpse.FGlimpseVisible));
                Assert.Equal(2, glimpse.FCount);
                Assert.Equal("Fitness Center", glimpse.FText);
                Assert.False(glimpse.SGlimpseVisible);

                app.Do(() => glimpse.FCommand.Execute(glimpse.FGlimpsedata));
                var trend = (FitnessCenterViewModel)app.WaitForPage<FitnessCenterPage>().BindingContext;
                Assert.Equal(2, trend.Count);
                Assert.NotNull(trend.ChartModel);
            }
        }

        [Fact]
        public void GlimpseIsHiddenWithoutTheSubscriptionAndSaysSoForAnApartmentWithoutAGlimpseReader()
        {
            using (var app = new AppHarness())
            {
                var home = SignInLoaded(app, "bob@oak.example", "5550100002");
                var reports = (ReportsViewModel)Open<ReportsPage>(app, ((HomeViewModel)home.BindingContext).ReportsCommand).BindingContext;
                Assert.False(reports.IsGlimpseVisible);
            }
            using (var app = new AppHarness())
            {
                var home = SignInLoaded(app, "alice@harbor.example", "5550100001", "A-102");
                var reports = (ReportsViewModel)Open<ReportsPage>(app, ((HomeViewModel)home.BindingContext).ReportsCommand).BindingContext;
                var glimpse = (GlimpseViewModel)Open<GlimpsePage>(app, reports.GCommand).BindingContext;
                Assert.True(app.WaitFor(() => glimpse.NoReader));
                Assert.False(glimpse.FGlimpseVisible);
            }
        }

        [Fact]
        public void ApartmentKeysListEveryoneHoldingAKeyToTheApartment()
        {
            using (var app = new AppHarness())
            {
                var home = SignInLoaded(app, "alice@harbor.example", "5550100001", "A-101");
                var reports = (ReportsViewModel)Open<ReportsPage>(app, ((HomeViewModel)home.BindingContext).ReportsCommand).BindingContext;

                var keys = (ApartmentKeyReportsViewModel)Open<ApartmentKeyReportPage>(app, reports.ApartmentKeyCommand).BindingContext;

                Assert.True(app.WaitFor(() => keys.ApartmentKeyReportsList != null));
                Assert.Equal(new[] { "Alice Rivera", "Carol Rivera" }, keys.ApartmentKeyReportsList.Select(k => k.FirstName).OrderBy(n => n));
                Assert.Contains("Mobile No.      5550100004", keys.ApartmentKeyReportsList.Select(k => k.MobileNumber));
            }
        }

        [Fact]
        public void ApartmentKeysWithARevokedTokenSignTheUserOut()
        {
            using (var app = new AppHarness())
            {
                var home = SignInLoaded(app, "alice@harbor.example", "5550100001", "A-101");
                var reports = (ReportsViewModel)Open<ReportsPage>(app, ((HomeViewModel)home.BindingContext).ReportsCommand).BindingContext;
                AppHarness.State.Revoke(App.appData.SecurityToken);
                int shown = UserDialogs.Shown.Count;

                app.Do(() => reports.ApartmentKeyCommand.Execute(null));

                Assert.IsType<LoginPage>(app.WaitForPage<LoginPage>());
                Assert.Contains(ConstantMessages.NoLongerRegister, AppHarness.ShownSince(shown));
                Assert.Null(App.appData);
            }
        }

        [Fact]
        public void SettingsFromTheAccountSaveTheNotificationChoiceAndRefreshTheReaders()
        {
            using (var app = new AppHarness())
            {
                var home = SignInLoaded(app, "alice@harbor.example", "5550100001", "A-101");
                var settingsPage = Open<SettingPage>(app, Account(app, home).NavigateToSettings);
                var settings = (SettingViewModel)settingsPage.BindingContext;
                var slider = app.Run(() => (Switch)settingsPage.FindByName("SliderNotification"));
                Assert.True(app.WaitFor(() => App.appData.UserData.UserPrefernceSaved && slider.IsToggled));

                app.Do(() => slider.IsToggled = false);
                Assert.True(app.WaitFor(() => AppHarness.State.UserByEmail("alice@harbor.example").Preferences.Single(p => p.ID == 2).Value == 1));

                int shown = UserDialogs.Shown.Count;
                app.Do(() => settings.RefreshReader.Execute(null));
                Assert.True(app.WaitFor(() => AppHarness.ShownSince(shown).Contains("Reader List Updated")));
            }
        }

        [Fact]
        public void HelpAndSupportFromTheAccountCallsTheUsersEnterprise()
        {
            using (var app = new AppHarness())
            {
                var home = SignInLoaded(app, "bob@oak.example", "5550100002");
                var help = (HelpSupportViewModel)Open<HelpSupportPage>(app, Account(app, home).NavigateToHelpSupport).BindingContext;
                Assert.True(app.WaitFor(() => help.PhoneNo == "5550209000"));
                Assert.Equal("support@oak-estates.example", help.Email);
                int started = AndroidHost.StartedIntents.Count;

                app.Do(() => help.PlaceCall.Execute(null));

                Assert.True(app.WaitFor(() => AndroidHost.StartedIntents.Count > started));
                Assert.Equal("tel:5550209000", AndroidHost.StartedIntents.Skip(started).Single(i => i.Action == Intent.ActionDial).Data.ToString());
            }
        }

        [Fact]
        public void AboutFromTheAccountChecksTheVersionAndShowsThePrivacyPolicy()
        {
            using (var app = new AppHarness())
            {
                var home = SignInLoaded(app, "bob@oak.example", "5550100002");
                var about = (AboutViewModel)Open<AboutPage>(app, Account(app, home).NavigateToAbout).BindingContext;
                int shown = UserDialogs.Shown.Count;

                app.Do(() => about.CheckVersion.Execute(null));
                Assert.Contains(ConstantMessages.DRATETIXUptodate, AppHarness.ShownSince(shown));

                var policy = (PrivacyPolicyViewModel)Open<PrivacyPolicyPage>(app, about.PrivacyPolicyClicked).BindingContext;
                Assert.Contains("Privacy Policy", policy.WebViewSource.Html);
            }
        }

        static VendorStaffViewModel OpenStaffVendor(AppHarness app)
        {
            SignInLoaded(app, "paula@harbor.example", "5550100003", "Harbor Point");
            app.Do(() => App.NavPage.PushAsync(new AddVendorStaff()));
            return (VendorStaffViewModel)app.WaitForPage<AddVendorStaff>().BindingContext;
        }

        [Fact]
        public void AStaffMemberIsAddedWithTheCompanysAccessProfilesAndAPhoto()
        {
            using (var app = new AppHarness())
            {
                var vm = OpenStaffVendor(app);
                Assert.Equal(new[] { "All Doors", "All Doors", "Main Entrance Only", "Gate" }, vm.AccessProfilePermission.Select(p => p.Name));

                app.Do(() =>
                {
                    vm.SelectedCategory = StaffVendor.Staff;
                    vm.FirstName = "Sam";
                    vm.LastName = "Ortiz";
                    vm.PrimaryWorkNumber = "5550107000";
                    vm.EmailAddress = "sam@harbor.example";
                    vm.SelectedTitle = "Mr.";
                    vm.Department = "Maintenance";
                });
                app.Do(() => vm.OpenAcessProfilePopup.Execute(null));
                app.Do(() =>
                {
                    vm.multiPage.WrappedItems.First(w => w.Item.Name == "Main Entrance Only").IsSelected = true;
                    ((Button)((StackLayout)vm.multiPage.Content).Children.Last()).SendClicked();
                });
                Assert.Equal("Main Entrance Only", vm.AssignedAccessPermission);
                app.Do(() => vm.TakePictureFromCamera.Execute(null));
                // The first tap only asks for the camera; once it is allowed, the user taps again.
                app.Do(() => vm.TakePictureFromCamera.Execute(null));
                Assert.True(app.WaitFor(() => vm.IsImageCapture));
                int shown = UserDialogs.Shown.Count;

                app.Do(() => vm.Save.Execute(null));

                Assert.True(app.WaitFor(() => AppHarness.ShownSince(shown).Contains(ConstantMessages.RecordSaveSuccessfully)));
                var saved = AppHarness.State.StaffVendors.Single().Request;
                Assert.Equal(("Sam", "Ortiz", "5550107000", "Mr.", StaffVendor.Staff, 100), (saved.FirstName, saved.LastName, saved.PrimaryNumber, saved.Title, saved.Category, saved.InstId));
                Assert.Equal(new[] { 12 }, saved.AccessProfileIdList);
                Assert.False(string.IsNullOrEmpty(saved.ImageBase64String));
                Assert.Equal(string.Empty, vm.FirstName);

                // The next one, with no photo taken, is saved without the last one's photo.
                app.Do(() =>
                {
                    vm.SelectedCategory = StaffVendor.Staff;
                    vm.FirstName = "Lee";
                    vm.LastName = "Park";
                    vm.PrimaryWorkNumber = "5550107001";
                    vm.EmailAddress = "lee@harbor.example";
                    vm.SelectedTitle = "Mr.";
                    vm.Department = "Maintenance";
                });
                app.Do(() => vm.Save.Execute(null));
                Assert.True(app.WaitFor(() => AppHarness.State.StaffVendors.Count == 2));
                Assert.True(string.IsNullOrEmpty(AppHarness.State.StaffVendors.Last().Request.ImageBase64String));
            }
        }

        [Fact]
        public void AStaffMemberNeedsNamesAndAValidEmailBeforeAnythingIsSent()
        {
            using (var app = new AppHarness())
            {
                var vm = OpenStaffVendor(app);
                app.Do(() => { vm.SelectedCategory = StaffVendor.Vendor; vm.FirstName = "Vic"; });
                foreach (var (set, message) in new (System.Action, string)[]
                {
                    (() => { }, ConstantMessages.PleaseEnter + ConstantMessages.LastName),
                    (() => vm.LastName = "Lane", ConstantMessages.PleaseEnter + ConstantMessages.EmailAddress),
                    (() => vm.EmailAddress = "vic@", ConstantMessages.PleaseEnter + " Valid " + ConstantMessages.EmailAddress),
                })
                {
                    app.Do(set);
                    int shown = UserDialogs.Shown.Count;
                    app.Do(() => vm.Save.Execute(null));
                    Assert.Contains(message, AppHarness.ShownSince(shown));
                }
                Assert.Empty(AppHarness.State.StaffVendors);
            }
        }

        [Fact]
        public void ResidentsOfTheManagersCompanyAreListedSearchedAndShownInDetail()
        {
            using (var app = new AppHarness())
            {
                SignInLoaded(app, "paula@harbor.example", "5550100003", "Harbor Point");
                app.Do(() => App.NavPage.PushAsync(new ResidentLandingPage()));
                var landing = app.WaitForPage<ResidentLandingPage>();
                var list = app.Run(() => (ListView)landing.FindByName("ResidentsListView"));
                var count = app.Run(() => (Label)landing.FindByName("ResidentCount"));
                Assert.Equal("Residents(3)", app.Run(() => count.Text));

                app.Do(() => ((SearchBar)landing.FindByName("ResidentSearchBar")).Text = "carol");
                var found = app.Run(() => ((IEnumerable<ResidentDetailModel>)list.ItemsSource).ToList());
                Assert.Equal(new[] { "Carol Rivera" }, found.Select(r => r.UserName));
                Assert.Equal("Residents(1)", app.Run(() => count.Text));

                app.Do(() => list.NotifyRowTapped(0, null));
                var detail = (ResidentDetailModel)app.WaitForPage<ResidentDetailPage>().BindingContext;
                Assert.Equal(("Carol Rivera", "A-101", "carol@harbor.example", "Pets (1)"), (detail.UserName, detail.ApartmentName, detail.EmailID, detail.PetsCount));
            }
        }
    }
}
