using System;
using System.Linq;
using Acr.UserDialogs;
using DRATETIX.Entities;
using DRATETIX.Portable;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Xunit;

namespace DRATETIX.Tests
{
    /// <summary>
    /// Sign in with email and mobile, set the PIN from the emailed temporary PIN, the
    /// tutorial's single pick, the community/apartment page and the selection page, and where a
    /// restart lands at each stage.
    /// </summary>
    public class SignInTests
    {
        /// <summary>Sign-in as the user does it: fields, Continue; returns the PIN page's view model.</summary>
        static SetPinViewModel Validate(AppHarness app, string email, string mobile)
        {
            var login = (LoginViewModel)app.Launch().BindingContext;
            app.Do(() => { login.Email = email; login.PhoneNo = mobile; });
            app.Do(() => login.ContinueClicked.Execute(null));
            return (SetPinViewModel)app.WaitForPage<SetPinPage>().BindingContext;
        }

        static void EnterPins(AppHarness app, SetPinViewModel setPin, string tempPin, string newPin, string confirmPin)
        {
            app.Do(() => { setPin.TempPinText = tempPin; setPin.NewPinText = newPin; setPin.ConfirmPinText = confirmPin; });
        }

        /// <summary>The PIN set with the emailed temporary PIN; returns the tutorial's view model once its lists loaded.</summary>
        static CoachMarkViewModel SetPin(AppHarness app, SetPinViewModel setPin, string email)
        {
            EnterPins(app, setPin, AppHarness.State.UserByEmail(email).TempPin, "1234", "1234");
            app.Do(() => setPin.ContinueBtnClicked.Execute(null));
            var coach = (CoachMarkViewModel)app.WaitForPage<CoachMarksPage>().BindingContext;
            Until(app, () => App.appData.ApartmentList != null && App.appData.CommunityList != null);
            return coach;
        }

        static SelectCommunityViewModel Selection(AppHarness app, bool isCommunity)
        {
            var vm = (SelectCommunityViewModel)app.WaitForPage<SelectCommunitiesPage>().BindingContext;
            Assert.Equal(isCommunity, vm.IsCommunity);
            Until(app, () => (isCommunity ? vm.CommunityList?.Count : vm.ApartmentList?.Count) > 0);
            return vm;
        }

        static void ChangeCommunity(AppHarness app)
        {
            var home = (HomeViewModel)app.WaitForPage<HomePage>().BindingContext;
            app.Do(() => home.ChangeCommunity.Execute(null));
        }

        /// <summary>Backend calls run off the main thread, so a result is waited for, not only idleness.</summary>
        static void Until(AppHarness app, Func<bool> condition) => Assert.True(app.WaitFor(condition));

        static int TokenCardHolder() => AppHarness.State.Token(App.appData.SecurityToken).CardHolderId;

        [Fact]
        public void ANewResidentSignsInSetsAPinAndTheTutorialTakesHimHome()
        {
            using (var app = new AppHarness())
            {
                var setPin = Validate(app, "bob@oak.example", "5550100002");
                Assert.True(App.appData.IsValidated);
                Assert.Equal(UserType.Resident, App.appData.UserData.UserType);
                Assert.Equal("bob@oak.example", App.appData.UserData.Email);

                var coach = SetPin(app, setPin, "bob@oak.example");
                Assert.Equal("1234", AppHarness.State.UserByEmail("bob@oak.example").Pin);
                Assert.True(App.appData.IsRegistered);
                Assert.Equal("1234", App.appData.UserData.UserPIN);
                Assert.Single(App.appData.ApartmentList);

                app.Do(() => coach.SkipClicked.Execute(null));
                Assert.NotNull(app.WaitForPage<HomePage>());
                Assert.Equal("O-12", App.appData.UserData.ApartmentName);
                Assert.Equal(3003, TokenCardHolder());
                Assert.NotEmpty(App.BLEReaderDetails);

                Assert.IsType<HomePage>(app.Launch());
                Assert.Equal("O-12", App.appData.UserData.ApartmentName);
            }
        }

        [Fact]
        public void SignInChecksEmailMobileAndTermsAndShowsTheServersRefusal()
        {
            using (var app = new AppHarness())
            {
                var login = (LoginViewModel)app.Launch().BindingContext;
                app.Do(() => { login.Email = "alice@harbor"; login.PhoneNo = "5550100001"; });
                Assert.False(login.IsEnable);
                Assert.Equal(ConstantMessages.ValidEmailidMsg, login.ErrorText);

                app.Do(() => { login.Email = "alice@harbor.example"; login.PhoneNo = "555010000"; });
                Assert.False(login.IsEnable);
                app.Do(() => login.PhoneNo = "5550100001");
                Assert.True(login.IsEnable);
                app.Do(() => login.CheckBoxClicked.Execute(null));
                Assert.False(login.IsEnable);
                app.Do(() => login.CheckBoxClicked.Execute(null));
                Assert.True(login.IsEnable);

                app.Do(() => login.PhoneNo = "5550109999");
                app.Do(() => login.ContinueClicked.Execute(null));
                Until(app, () => !string.IsNullOrEmpty(login.ErrorText));
                Assert.Equal("We could not find a user with this email address and mobile number.", login.ErrorText);
                Assert.False(UserDialogs.IsLoading);
                Assert.IsType<LoginPage>(app.Page);
                Assert.Null(App.appData);
            }
        }

        [Fact]
        public void SetPinChecksTheNewPinAndLocksEntryAfterThreeWrongTemporaryPins()
        {
            using (var app = new AppHarness())
            {
                var setPin = Validate(app, "bob@oak.example", "5550100002");
                string tempPin = AppHarness.State.UserByEmail("bob@oak.example").TempPin;
                string wrong = tempPin == "000000" ? "111111" : "000000";

                EnterPins(app, setPin, tempPin, "1234", "1235");
                app.Do(() => setPin.ContinueBtnClicked.Execute(null));
                Assert.Equal(ConstantMessages.PinMisMatch, setPin.InfoText);
                EnterPins(app, setPin, tempPin, "12.4", "12.4");
                app.Do(() => setPin.ContinueBtnClicked.Execute(null));
                Assert.Equal(ConstantMessages.IncorrectFormat, setPin.InfoText);

                EnterPins(app, setPin, wrong, "1234", "1234");
                app.Do(() => setPin.ContinueBtnClicked.Execute(null));
                Until(app, () => setPin.InfoText == "The temporary PIN does not match our records. (2 attempts left)");

                // The count is kept: a restart shows it again.
                Assert.IsType<SetPinPage>(app.Launch());
                setPin = (SetPinViewModel)app.Page.BindingContext;
                Assert.Equal("The temporary PIN does not match our records. (2 attempts left)", setPin.InfoText);
                EnterPins(app, setPin, wrong, "1234", "1234");
                app.Do(() => setPin.ContinueBtnClicked.Execute(null));
                Until(app, () => setPin.InfoText == "The temporary PIN does not match our records. (1 attempt left)");

                // The lock's countdown ticks without pause, so the app is never idle while it runs.
                int mails = AppHarness.State.SentEmails.Count;
                app.Run(() => setPin.ContinueBtnClicked.Execute(null));
                Until(app, () => !setPin.EntryEnabled && setPin.InfoText.StartsWith("Too many incorrect attempts. Please wait 15 minutes"));
                Assert.Equal(0, App.appData.AttemptsRemaing);
                app.Run(() => setPin.ResendClicked.Execute(null));
                Until(app, () => App.appData.ResendClickCount == 1);
                Assert.Equal(mails, AppHarness.State.SentEmails.Count);
                Assert.False(setPin.EntryEnabled);
                Assert.False(AppHarness.State.UserByEmail("bob@oak.example").IsRegistered);

                // Sixteen minutes on, when the lock's own time has passed, entry opens again with three attempts.
                app.Run(() =>
                {
                    App.appData.TemporaryPinTime = DateTime.Now.AddMinutes(-16);
                    App.appData.AccountLock = App.appData.AccountLock.AddMinutes(-16);
                });
                Until(app, () => setPin.EntryEnabled);
                Assert.Equal(3, App.appData.AttemptsRemaing);

                // Attempts used up later than fifteen minutes after the temporary PIN lock entry all the same.
                for (int left = 2; left > 0; left--)
                {
                    EnterPins(app, setPin, wrong, "1234", "1234");
                    app.Do(() => setPin.ContinueBtnClicked.Execute(null));
                    Until(app, () => App.appData.AttemptsRemaing == left);
                }
                EnterPins(app, setPin, wrong, "1234", "1234");
                app.Run(() => setPin.ContinueBtnClicked.Execute(null));
                Until(app, () => App.appData.AttemptsRemaing == 0);
                Assert.False(app.WaitFor(() => setPin.EntryEnabled, 1000));
                Assert.Equal(0, App.appData.AttemptsRemaing);
                app.Run(() => App.appData.AccountLock = App.appData.AccountLock.AddMinutes(-16));
                Until(app, () => setPin.EntryEnabled);
            }
        }

        [Fact]
        public void StartOverReturnsToSignInAndResendMailsANewTemporaryPin()
        {
            using (var app = new AppHarness())
            {
                var setPin = Validate(app, "bob@oak.example", "5550100002");
                app.Do(() => setPin.StartOverClicked.Execute(null));
                Assert.NotNull(app.WaitForPage<LoginPage>());
                Assert.False(App.appData.IsValidated);
                Assert.Null(App.appData.UserData);
                Assert.IsType<LoginPage>(app.Launch());

                setPin = Validate(app, "bob@oak.example", "5550100002");
                string first = AppHarness.State.UserByEmail("bob@oak.example").TempPin;
                int mails = AppHarness.State.SentEmails.Count;
                // Inside the first email's window resend only says one was sent (its countdown
                // ticks without pause until the next attempt, so the app is not idle meanwhile).
                app.Run(() => setPin.ResendClicked.Execute(null));
                Until(app, () => setPin.InfoText.StartsWith("A temporary PIN has already been sent"));
                Assert.Equal(mails, AppHarness.State.SentEmails.Count);

                // After an attempt it mails a new one, which sets the PIN under the first session.
                app.Run(() => { setPin.TempPinText = first == "000000" ? "111111" : "000000"; setPin.NewPinText = "1234"; setPin.ConfirmPinText = "1234"; });
                app.Run(() => setPin.ContinueBtnClicked.Execute(null));
                Until(app, () => setPin.InfoText.EndsWith("(2 attempts left)"));
                app.Do(() => setPin.ResendClicked.Execute(null));
                Until(app, () => setPin.InfoText == ConstantMessages.ResendPin);
                Assert.Equal(mails + 1, AppHarness.State.SentEmails.Count);
                Assert.Equal("", setPin.TempPinText);
                SetPin(app, setPin, "bob@oak.example");
                Assert.True(AppHarness.State.UserByEmail("bob@oak.example").IsRegistered);
            }
        }

        [Fact]
        public void AResidentWithTwoApartmentsPicksOneSearchesAndSwitches()
        {
            using (var app = new AppHarness())
            {
                var coach = SetPin(app, Validate(app, "alice@harbor.example", "5550100001"), "alice@harbor.example");
                app.Do(() => coach.SkipClicked.Execute(null));
                Selection(app, false);
                // A restart before the pick lands on the same list.
                app.Launch();
                var select = Selection(app, false);
                Assert.Equal(new[] { "A-101", "A-102" }, select.ApartmentList.Select(x => x.ApartmentName).OrderBy(x => x));

                app.Do(() => select.SearchedText = "10");
                app.Do(() => select.SearchedText = "102");
                Assert.Equal("A-102", select.ApartmentList.Single().ApartmentName);
                app.Do(() => select.SearchedText = "10");
                Assert.Equal(2, select.ApartmentList.Count);
                app.Do(() => select.SearchedText = "");
                Assert.Equal(2, select.ApartmentList.Count);

                app.Do(() => select.SelectApartment.Execute(select.ApartmentList.Single(x => x.ApartmentName == "A-102")));
                Assert.NotNull(app.WaitForPage<HomePage>());
                Assert.Equal(3002, TokenCardHolder());
                Assert.IsType<HomePage>(app.Launch());
                Assert.Equal("A-102", App.appData.UserData.ApartmentName);

                // Switch: a new apartment is registered, a known one restored without a call.
                ChangeCommunity(app);
                select = Selection(app, false);
                app.Do(() => select.SelectApartment.Execute(select.ApartmentList.Single(x => x.ApartmentName == "A-101")));
                Assert.NotNull(app.WaitForPage<HomePage>());
                Assert.Equal(3001, TokenCardHolder());
                int tokens = AppHarness.State.Tokens.Count;
                ChangeCommunity(app);
                select = Selection(app, false);
                app.Do(() => select.SelectApartment.Execute(select.ApartmentList.Single(x => x.ApartmentName == "A-102")));
                Assert.NotNull(app.WaitForPage<HomePage>());
                Assert.Equal(3002, TokenCardHolder());
                Assert.Equal(tokens, AppHarness.State.Tokens.Count);
                Assert.Equal("A-102", App.appData.UserData.ApartmentName);
            }
        }

        [Fact]
        public void APropertyManagerPicksACommunityFromTheRefreshedList()
        {
            using (var app = new AppHarness())
            {
                var coach = SetPin(app, Validate(app, "paula@harbor.example", "5550100003"), "paula@harbor.example");
                Assert.Equal(UserType.PropertyManager, App.appData.UserData.UserType);
                app.Do(() => coach.SkipClicked.Execute(null));
                Selection(app, true);
                app.Launch();
                var select = Selection(app, true);

                app.Do(() => select.SearchedText = "maple");
                Assert.Single(select.CommunityList);
                app.Do(() => select.RefreshListCommand.Execute(null));
                Until(app, () => select.CommunityList.Count == 2 && !select.IsRefreshing);
                Assert.Equal(new[] { "Harbor Point", "Maple Court" }, select.CommunityList.Select(x => x.CommunityAddress).OrderBy(x => x));
                app.Do(() => select.SelectCommunity.Execute(select.CommunityList.Single(x => x.CommunityAddress == "Maple Court")));
                Assert.NotNull(app.WaitForPage<HomePage>());
                Assert.True(App.appData.UserData.IsPropertyManager);
                Assert.Equal(1002, App.appData.UserData.CommunityId);
                Assert.Contains(App.BLEReaderDetails, r => r.ReaderId == 9004);

                Assert.IsType<HomePage>(app.Launch());
                Assert.Equal("Maple Court", App.appData.UserData.CommunityName);
                ChangeCommunity(app);
                Selection(app, true);
            }
        }

        [Fact]
        public void AnEmployeeChoosesTheApartmentViewAndIsTakenHome()
        {
            using (var app = new AppHarness())
            {
                var coach = SetPin(app, Validate(app, "erin@oak.example", "5550100005"), "erin@oak.example");
                app.Do(() => coach.SkipClicked.Execute(null));
                Assert.NotNull(app.WaitForPage<CommunityAppartmentPage>());
                Assert.IsType<CommunityAppartmentPage>(app.Launch());

                var choose = (CommunityAppartmentViewModel)app.Page.BindingContext;
                app.Do(() => choose.ApartmentCommand.Execute(null));
                Assert.NotNull(app.WaitForPage<HomePage>());
                Assert.Equal(3006, TokenCardHolder());
                Assert.Equal(701, App.appData.UserData.ApartmentId);
                Assert.Equal(2001, App.appData.UserData.CommunityId);
                Assert.Equal("Oak Gardens(O-12)", App.appData.UserData.UserAddress);
                Assert.IsType<HomePage>(app.Launch());
                ChangeCommunity(app);
                Assert.NotNull(app.WaitForPage<CommunityAppartmentPage>());
            }
        }
    }
}
