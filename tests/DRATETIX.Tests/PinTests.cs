using System.Collections.Generic;
using System.Linq;
using Android.App;
using DRATETIX.Portable;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using Xunit;

namespace DRATETIX.Tests
{
    /// <summary>
    /// Forgot PIN and change PIN, as Bob (one apartment in Oak Gardens, remote unlock
    /// without geofence) reaches them after signing in with PIN 1234.
    /// </summary>
    public class PinTests
    {
        const string Bob = "bob@oak.example";

        /// <summary>
        /// Signs Bob in with PIN 1234.
        /// </summary>
        static HomePage SignInBob(AppHarness app)
        {
            return app.SignIn(Bob, "5550100002");
        }

        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(x => new[] { x }.Concat(Descendants(x)));

        /// <summary>REMOTE UNLOCK, then a tap on the first door: the PIN prompt.</summary>
        static PinConfirmationPage OpenPinPrompt(AppHarness app, HomePage home)
        {
            app.Do(() => ((HomeViewModel)home.BindingContext).ResidentUnlockDoorsCommand.Execute(null));
            var doors = app.WaitForPage<ResidentUnlockDoorsPage>();
            var list = doors.FindByName<ListView>("DoorsListView");
            app.WaitFor(() => list.ItemsSource?.Cast<object>().Any() == true);
            app.Do(() => list.NotifyRowTapped(0));
            return app.WaitForPage<PinConfirmationPage>();
        }

        /// <summary>The avatar, then Settings, then Change PIN.</summary>
        static ChangePINViewModel OpenChangePin(AppHarness app, HomePage home)
        {
            app.Do(() => ((HomeViewModel)home.BindingContext).NavigateToAccountCommand.Execute(null));
            var account = (AccountViewModel)app.WaitForPage<AccountPage>().BindingContext;
            app.Do(() => account.NavigateToSettings.Execute(null));
            var settings = (SettingViewModel)app.WaitForPage<SettingPage>().BindingContext;
            app.Do(() => settings.NavigateToChangePin.Execute(null));
            return (ChangePINViewModel)app.WaitForPage<ChangePinPage>().BindingContext;
        }

        static void Enter(AppHarness app, ChangePINViewModel vm, string old, string pin, string confirm) =>
            app.Do(() => { vm.OldPin = old; vm.NewPinText = pin; vm.ConfirmPinText = confirm; });

        /// <summary>Starts the app again from what it stored and returns the PIN it then holds.</summary>
        static string PinOnNextStart(AppHarness app)
        {
            Assert.IsType<HomePage>(app.Launch());
            return App.appData.UserData.UserPIN;
        }

        [Fact]
        public void ForgotPinFromThePinPromptSetsTheNewPinForTheServerAndTheNextStart()
        {
            using (var app = new AppHarness())
            {
                var prompt = OpenPinPrompt(app, SignInBob(app));
                var forgot = Descendants(prompt).OfType<Label>().Single(x => x.Text == "Forgot Pin");
                app.Do(() => ((TapGestureRecognizer)forgot.GestureRecognizers[0]).SendTapped(forgot));
                var vm = (ChangePINViewModel)app.WaitForPage<ChangePinPage>().BindingContext;
                int shown = UserDialogsCount();

                Enter(app, vm, AppHarness.State.UserByEmail(Bob).TempPin, "5678", "5678");
                app.Do(() => vm.ChangePIN.Execute(null));

                Assert.IsType<ResidentUnlockDoorsPage>(app.WaitForPage<ResidentUnlockDoorsPage>());
                Assert.Contains("PIN successfully changed", AppHarness.ShownSince(shown));
                Assert.Equal("5678", AppHarness.State.UserByEmail(Bob).Pin);
                Assert.Equal("5678", PinOnNextStart(app));
            }
        }

        [Fact]
        public void ChangePinFromSettingsSetsTheNewPinForTheServerAndTheNextStart()
        {
            using (var app = new AppHarness())
            {
                var vm = OpenChangePin(app, SignInBob(app));
                int shown = UserDialogsCount();

                Enter(app, vm, "1234", "4321", "4321");
                app.Do(() => vm.ChangePIN.Execute(null));

                Assert.IsType<SettingPage>(app.WaitForPage<SettingPage>());
                Assert.Contains("PIN successfully changed", AppHarness.ShownSince(shown));
                Assert.Equal("4321", AppHarness.State.UserByEmail(Bob).Pin);
                Assert.Equal("4321", PinOnNextStart(app));
            }
        }

        [Fact]
        public void ANewPinPushSetsThePinForTheNextStart()
        {
            using (var app = new AppHarness())
            {
                SignInBob(app);
                // The device's push token is stored on the next start of a registered user.
                app.Launch();
                Assert.True(app.WaitFor(() => !string.IsNullOrEmpty(App.appData.DeviceRegistrationId)));

                AndroidHost.DeliverPush(new Dictionary<string, string> { ["badge"] = ((int)MessageCode.NewPinReceived).ToString(), ["Pin"] = "2468" });

                Assert.True(app.WaitFor(() => App.appData.UserData.UserPIN == "2468"));
                Assert.Equal("2468", PinOnNextStart(app));
            }
        }

        [Fact]
        public void ChangePinRefusesAWrongOldPinAMismatchADotAndAShortPin()
        {
            using (var app = new AppHarness())
            {
                var vm = OpenChangePin(app, SignInBob(app));

                Enter(app, vm, "9999", "4321", "4321");
                app.Do(() => vm.ChangePIN.Execute(null));
                Assert.Equal(ConstantMessages.OldPINMisMatch, vm.OldPINError);

                Enter(app, vm, "1234", "4321", "4322");
                app.Do(() => vm.ChangePIN.Execute(null));
                Assert.Equal(ConstantMessages.PinMisMatch, vm.ConfirmPINError);

                Enter(app, vm, "1234", "43.1", "43.1");
                app.Do(() => vm.ChangePIN.Execute(null));
                Assert.Equal(ConstantMessages.IncorrectFormat, vm.ConfirmPINError);

                Enter(app, vm, "1234", "432", "432");
                Assert.False(vm.ButtonEnabled);

                Assert.IsType<ChangePinPage>(app.Page);
                Assert.Equal("1234", AppHarness.State.UserByEmail(Bob).Pin);
                Assert.Equal("1234", App.appData.UserData.UserPIN);
            }
        }

        [Fact]
        public void ForgotPinShowsTheServersRefusalOfAWrongTemporaryPin()
        {
            using (var app = new AppHarness())
            {
                SignInBob(app);
                app.Do(() => App.NavPage.PushAsync(new ChangePinPage(true)));
                var vm = (ChangePINViewModel)app.WaitForPage<ChangePinPage>().BindingContext;

                Enter(app, vm, "000000", "5678", "5678");
                app.Do(() => vm.ChangePIN.Execute(null));

                Assert.True(app.WaitFor(() => vm.ConfirmPINError != null));
                Assert.Equal("Please enter correct PIN.", vm.ConfirmPINError);
                Assert.Equal("1234", AppHarness.State.UserByEmail(Bob).Pin);
                Assert.Equal("1234", App.appData.UserData.UserPIN);
            }
        }

        static int UserDialogsCount() => Acr.UserDialogs.UserDialogs.Shown.Count;
    }
}
