using System;
using System.Linq;
using DRATETIX.Entities;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using Xunit;

namespace DRATETIX.Tests
{
    public class VisitorsTests
    {
        /// <summary>Alice (cardholder 3001) in apartment A-101, which Carol (cardholder 3005) shares.</summary>
        static HomePage SignInAlice(AppHarness app) => app.SignIn("alice@harbor.example", "5550100001", pick: "A-101");

        /// <summary>The MY VISITORS tile.</summary>
        static ManagePeopleViewModel ManagePeople(AppHarness app, HomePage home)
        {
            app.Do(() => ((HomeViewModel)home.BindingContext).ManagePeoplePageCommand.Execute(null));
            return (ManagePeopleViewModel)app.WaitForPage<ManagePeoplePage>().BindingContext;
        }

        static TabbedPage OpenVisitors(AppHarness app, HomePage home)
        {
            var people = ManagePeople(app, home);
            app.Do(() => people.FirstHeaderCommmand.Execute(null));
            return app.WaitForPage<TabbedPage>();
        }

        /// <summary>The page on screen, read on the main thread.</summary>
        static Page Top() => (Page)Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.LastOrDefault() ?? ((NavigationPage)Application.Current.MainPage).CurrentPage;

        static void Click(Layout<View> layout) => ((IButtonController)layout.Children.OfType<Button>().Last()).SendClicked();

        /// <summary>Picks a date and time in the open DateTimeControl popup and taps OK.</summary>
        static void PickDateTime(AppHarness app, DateTime when)
        {
            Assert.True(app.WaitFor(() => Top() is DateTimeControl));
            var picker = (DateTimeControl)app.Page;
            app.Do(() => { picker._date.Date = when.Date; picker._time.Time = when.TimeOfDay; });
            app.Do(() => Click((StackLayout)picker.Content));
        }

        /// <summary>Opens the add form from the visitors' toolbar and fills the rows, one per name.</summary>
        static ManageVisitorModel NewVisitors(AppHarness app, TabbedPage tabs, params string[] names)
        {
            app.Do(() => ((VisitorsLandingViewModel)tabs.Children[0].BindingContext).AddVisitorCommand.Execute(null));
            var vm = (ManageVisitorModel)app.WaitForPage<ManageVisitorPage>().BindingContext;
            for (int i = 0; i < names.Length; i++)
            {
                if (i > 0)
                    app.Do(() => vm.AddMoreVisitors.Execute(null));
                var row = vm.Visitors[i];
                app.Do(() => { row.FirstName = names[i]; row.LastName = "Visitor"; row.MobileNumber = "555010999" + i; });
            }
            return vm;
        }

        static void Schedule(AppHarness app, ManageVisitorModel vm, DateTime arrival, DateTime departure)
        {
            app.Do(() => vm.ShowDatePicker.Execute("IsStartDate"));
            PickDateTime(app, arrival);
            app.Do(() => vm.ShowDatePicker.Execute(null));
            PickDateTime(app, departure);
        }

        static void ChooseRecurringDay(AppHarness app, ManageVisitorModel vm, DayOfWeek day)
        {
            app.Do(() => vm.OpenRecurringPopup.Execute(null));
            Assert.True(app.WaitFor(() => Top() is SelectMultipleBasePage<RecurringDays>));
            var days = (SelectMultipleBasePage<RecurringDays>)app.Page;
            app.Do(() => days.WrappedItems.First(d => d.Item.Name == day.ToString()).IsSelected = true);
            app.Do(() => Click((StackLayout)days.Content));
        }

        /// <summary>The visitors' tabs the app shows after a save, with the upcoming list loaded.</summary>
        static VisitorsLandingViewModel ShownAfterSave(AppHarness app, Page before)
        {
            Assert.True(app.WaitFor(() => Top() is TabbedPage && Top() != before));
            var upcoming = (VisitorsLandingViewModel)((TabbedPage)app.Page).Children[0].BindingContext;
            Assert.True(app.WaitFor(() => upcoming.MyVisitors != null));
            return upcoming;
        }

        /// <summary>Runs a row's context action (Edit or Delete) as a long press and a tap on it would.</summary>
        static void RowAction(AppHarness app, Page page, string list, string firstName, string action)
        {
            app.Do(() =>
            {
                var view = page.FindByName<ListView>(list);
                var cell = view.TemplatedItems.First(c => (c.BindingContext as dynamic).FirstName == firstName);
                ((IMenuItemController)cell.ContextActions.First(m => m.Text == action)).Activate();
            });
        }

        static FriendsFamilyViewModel OpenFriends(AppHarness app, HomePage home)
        {
            var people = ManagePeople(app, home);
            app.Do(() => people.SecondHeaderCommand.Execute(null));
            return (FriendsFamilyViewModel)app.WaitForPage<FriendsFamilyPage>().BindingContext;
        }

        static AddFriendsFamilyViewModel NewFriend(AppHarness app, HomePage home)
        {
            var people = ManagePeople(app, home);
            app.Do(() => people.SecondAddCommand.Execute(null));
            return (AddFriendsFamilyViewModel)app.WaitForPage<AddFriendsFamilyPage>().BindingContext;
        }

        /// <summary>A guest as the backend keeps one that a member of the apartment added.</summary>
        static GuestInformation Stored(int addedBy, string first, bool isPrivate, int fromDays, int toDays, GuestType type = GuestType.Visitor)
        {
            var guest = new GuestInformation
            {
                FirstName = first, LastName = "Guest", Mobile = "5551112222", IsPrivate = isPrivate, GuestType = type, AddedBy = addedBy,
                ArrivalDate = DateTime.Now.AddDays(fromDays).ToString("yyyy-MM-ddTHH:mm"), DepartureDate = DateTime.Now.AddDays(toDays).ToString("yyyy-MM-ddTHH:mm")
            };
            lock (AppHarness.State.Sync)
            {
                guest.GuestId = AppHarness.State.NextId();
                AppHarness.State.Guests.Add(guest);
            }
            return guest;
        }

        [Fact]
        public void VisitorsListsMyPrivateAndSharedUpcomingGuestsAndThePastOnes()
        {
            using (var app = new AppHarness())
            {
                var home = SignInAlice(app);
                Stored(3001, "Mine", true, 1, 2);
                Stored(3001, "Ours", false, 1, 2);
                Stored(3005, "Carols", false, 1, 2);
                Stored(3005, "CarolsOwn", true, 1, 2);
                Stored(3001, "Gone", true, -3, -2);
                Stored(3001, "Friend", false, 0, 0, GuestType.FF);

                var tabs = OpenVisitors(app, home);
                var upcoming = (VisitorsLandingViewModel)tabs.Children[0].BindingContext;
                Assert.True(app.WaitFor(() => upcoming.SharedVisitors != null));
                Assert.Equal(new[] { "Mine" }, upcoming.MyVisitors.Select(v => v.FirstName));
                Assert.Equal(new[] { "Ours", "Carols" }, upcoming.SharedVisitors.Select(v => v.FirstName));
                Assert.Equal(new[] { false, true }, upcoming.SharedVisitors.Select(v => v.IsBlocked));
                var shared = app.Run(() => tabs.Children[0].FindByName<ListView>("SharedVisitorsListView").TemplatedItems.Select(c => c.ContextActions.Count).ToArray());
                Assert.Equal(new[] { 2, 0 }, shared);

                app.Do(() => tabs.CurrentPage = tabs.Children[1]);
                var past = (VisitorsLandingViewModel)tabs.Children[1].BindingContext;
                Assert.True(app.WaitFor(() => past.MyVisitors != null));
                Assert.Equal(new[] { "Gone" }, past.MyVisitors.Select(v => v.FirstName));
                Assert.Empty(past.SharedVisitors);
            }
        }

        [Fact]
        public void AddingTwoPrivateVisitorsWithARecurringDayStoresAndListsThem()
        {
            using (var app = new AppHarness())
            {
                var tabs = OpenVisitors(app, SignInAlice(app));
                var vm = NewVisitors(app, tabs, "Dana", "Eli");
                var arrival = DateTime.Today.AddDays(1).AddHours(10);
                Schedule(app, vm, arrival, arrival.AddDays(2));
                ChooseRecurringDay(app, vm, arrival.DayOfWeek);
                app.Do(() => vm.RadioButtonClicked.Execute("n"));
                int shown = Acr.UserDialogs.UserDialogs.Shown.Count;

                app.Do(() => vm.Save.Execute(null));

                var upcoming = ShownAfterSave(app, tabs);
                Assert.Contains("Your visitor has been added.", AppHarness.ShownSince(shown));
                Assert.True(app.WaitFor(() => upcoming.MyVisitors.Count == 2));
                Assert.Equal(new[] { "Dana", "Eli" }, upcoming.MyVisitors.Select(v => v.FirstName));
                var stored = AppHarness.State.Guests.Single(g => g.FirstName == "Eli");
                Assert.Equal((GuestType.Visitor, true, 3001, "5550109991"), (stored.GuestType, stored.IsPrivate, stored.AddedBy, stored.Mobile));
                Assert.Equal(arrival.ToString("yyyy-MM-ddTHH:mm"), stored.ArrivalDate);
                Assert.Equal(arrival.AddDays(2).ToString("yyyy-MM-ddTHH:mm"), stored.DepartureDate);
                Assert.Equal(new[] { (Days)Enum.Parse(typeof(Days), arrival.DayOfWeek.ToString()) }, stored.Recurring);
            }
        }

        [Fact]
        public void ARecurringDayOutsideTheVisitIsStoredAsTheOnlyDayChosen()
        {
            using (var app = new AppHarness())
            {
                var tabs = OpenVisitors(app, SignInAlice(app));
                var vm = NewVisitors(app, tabs, "Pia");
                var arrival = DateTime.Today.AddDays(1).AddHours(10);
                Schedule(app, vm, arrival, arrival.AddHours(2));
                var outside = arrival.AddDays(3).DayOfWeek;
                ChooseRecurringDay(app, vm, outside);

                app.Do(() => vm.Save.Execute(null));

                ShownAfterSave(app, tabs);
                Assert.Equal(new[] { (Days)Enum.Parse(typeof(Days), outside.ToString()) }, AppHarness.State.Guests.Single().Recurring);
            }
        }

        [Fact]
        public void AddVisitorChecksTheFieldsAndDatesBeforeItSaves()
        {
            using (var app = new AppHarness())
            {
                var tabs = OpenVisitors(app, SignInAlice(app));
                var vm = NewVisitors(app, tabs, "");
                var row = vm.Visitors[0];
                app.Do(() => { row.LastName = ""; row.MobileNumber = ""; });
                app.Do(() => vm.Save.Execute(null));
                Assert.Equal(("Please enter a first name.", "Please enter a last name.", "Please enter a mobile number."),
                    (row.FirstNameValidationMessage, row.LastNameValidationMessage, row.MobileValidationMessage));
                Assert.True(row.IsFirstNameRequired && row.IsLastNameRequired && row.IsMobileNumberRequired);

                app.Do(() => { row.FirstName = "Gil"; row.LastName = "Visitor"; row.MobileNumber = "555-0100"; });
                app.Do(() => vm.Save.Execute(null));
                Assert.Equal("Please enter a valid mobile number.", row.MobileValidationMessage);
                Assert.False(row.IsFirstNameRequired || row.IsLastNameRequired);

                app.Do(() => row.MobileNumber = "5550109990");
                app.Do(() => vm.ShowDatePicker.Execute("IsStartDate"));
                PickDateTime(app, DateTime.Today);
                Assert.True(vm.IsShowArrivalDateMsg);
                Assert.Equal("Arrival date & time should be greater than or equal to current date.", vm.ErrorMessageForArrivalDate);
                Assert.False(vm.IsSaveButtonEnable);

                var arrival = DateTime.Today.AddDays(1).AddHours(10);
                Schedule(app, vm, arrival, arrival.AddHours(-1));
                Assert.False(vm.IsShowArrivalDateMsg);
                Assert.True(vm.IsDateInCorrectMessageShow);
                Assert.StartsWith("Please reconfirm your visitor departure date", vm.ErrorMessageForDate);
                Assert.False(vm.IsSaveButtonEnable);
                Assert.Empty(AppHarness.State.Guests);
                Assert.IsType<ManageVisitorPage>(app.Page);
            }
        }

        [Fact]
        public void AVisitorTheServerNoLongerKnowsTheDeviceForSendsTheUserToSignIn()
        {
            using (var app = new AppHarness())
            {
                var tabs = OpenVisitors(app, SignInAlice(app));
                var vm = NewVisitors(app, tabs, "Hal");
                var arrival = DateTime.Today.AddDays(1).AddHours(10);
                Schedule(app, vm, arrival, arrival.AddHours(2));
                AppHarness.State.Revoke(DRATETIX.Portable.App.appData.SecurityToken);

                app.Do(() => vm.Save.Execute(null));

                Assert.NotNull(app.WaitForPage<DRATETIX.Portable.LoginPage>());
                Assert.Empty(AppHarness.State.Guests);
            }
        }

        [Fact]
        public void EditingAnUpcomingVisitorUpdatesItInPlace()
        {
            using (var app = new AppHarness())
            {
                var home = SignInAlice(app);
                var guest = Stored(3001, "Ivy", true, 1, 2);
                var tabs = OpenVisitors(app, home);
                var upcoming = (VisitorsLandingViewModel)tabs.Children[0].BindingContext;
                Assert.True(app.WaitFor(() => upcoming.MyVisitors?.Count == 1));

                RowAction(app, tabs.Children[0], "MyVisitorsListView", "Ivy", "Edit");
                var vm = (ManageVisitorModel)app.WaitForPage<ManageVisitorPage>().BindingContext;
                Assert.Equal(("Ivy", "Save"), (vm.Visitors[0].FirstName, vm.SaveButtonText));
                app.Do(() => { vm.Visitors[0].FirstName = "Ivo"; vm.RadioButtonClicked.Execute("y"); });
                int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
                app.Do(() => vm.Save.Execute(null));

                upcoming = ShownAfterSave(app, tabs);
                Assert.Contains("Your visitor update has been saved.", AppHarness.ShownSince(shown));
                Assert.True(app.WaitFor(() => upcoming.SharedVisitors?.Count == 1));
                Assert.Equal("Ivo", upcoming.SharedVisitors[0].FirstName);
                var stored = Assert.Single(AppHarness.State.Guests);
                Assert.Equal((guest.GuestId, "Ivo", false), (stored.GuestId, stored.FirstName, stored.IsPrivate));
            }
        }

        [Fact]
        public void APastVisitorIsAddedAgainOnceItsArrivalIsNotInThePast()
        {
            using (var app = new AppHarness())
            {
                var home = SignInAlice(app);
                Stored(3001, "Jo", true, -3, -2);
                var tabs = OpenVisitors(app, home);
                app.Do(() => tabs.CurrentPage = tabs.Children[1]);
                var past = (VisitorsLandingViewModel)tabs.Children[1].BindingContext;
                Assert.True(app.WaitFor(() => past.MyVisitors?.Count == 1));

                RowAction(app, tabs.Children[1], "MyVisitorsListView", "Jo", "Edit");
                var vm = (ManageVisitorModel)app.WaitForPage<ManageVisitorPage>().BindingContext;
                app.Do(() => vm.Save.Execute(null));
                Assert.Equal("Arrival date should be greater than or equal to current date.", vm.ErrorMessageForArrivalDate);
                Assert.True(vm.IsShowArrivalDateMsg);
                Assert.Single(AppHarness.State.Guests);

                var arrival = DateTime.Today.AddDays(1).AddHours(10);
                Schedule(app, vm, arrival, arrival.AddHours(2));
                app.Do(() => vm.Save.Execute(null));

                var upcoming = ShownAfterSave(app, tabs);
                Assert.True(app.WaitFor(() => upcoming.MyVisitors.Count == 1));
                Assert.Equal("Jo", upcoming.MyVisitors[0].FirstName);
                Assert.Equal(2, AppHarness.State.Guests.Count(g => g.FirstName == "Jo"));
                Assert.Contains(AppHarness.State.Guests, g => g.ArrivalDate == arrival.ToString("yyyy-MM-ddTHH:mm"));
            }
        }

        [Fact]
        public void DeletingAVisitorAfterTheConfirmRemovesItsRow()
        {
            using (var app = new AppHarness())
            {
                var home = SignInAlice(app);
                Stored(3001, "Kim", true, 1, 2);
                Stored(3001, "Lou", true, 1, 2);
                var tabs = OpenVisitors(app, home);
                var upcoming = (VisitorsLandingViewModel)tabs.Children[0].BindingContext;
                Assert.True(app.WaitFor(() => upcoming.MyVisitors?.Count == 2));
                Acr.UserDialogs.UserDialogs.ConfirmAnswer = true;
                try
                {
                    RowAction(app, tabs.Children[0], "MyVisitorsListView", "Kim", "Delete");
                    Assert.True(app.WaitFor(() => AppHarness.State.Guests.Count == 1));
                }
                finally
                {
                    Acr.UserDialogs.UserDialogs.ConfirmAnswer = false;
                }
                Assert.Equal(new[] { "Lou" }, upcoming.MyVisitors.Select(v => v.FirstName));
                Assert.Equal("Lou", AppHarness.State.Guests[0].FirstName);
            }
        }

        [Fact]
        public void ChangingTheDatesOfSeveralVisitorsStoresThemForEach()
        {
            using (var app = new AppHarness())
            {
                var home = SignInAlice(app);
                Stored(3001, "Max", true, 1, 2);
                Stored(3001, "Ned", false, 1, 2);
                Stored(3001, "Ola", false, 1, 2);
                var tabs = OpenVisitors(app, home);
                var page = tabs.Children[0];
                var upcoming = (VisitorsLandingViewModel)page.BindingContext;
                Assert.True(app.WaitFor(() => upcoming.SharedVisitors?.Count == 2));
                Assert.True(upcoming.IsEditMultipleRecords);
                int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
                app.Do(() => upcoming.ShowCheckBoxes.Execute(null));
                app.Do(() => upcoming.OnMultiEditChangeDateTimeClick.Execute(null));
                Assert.Equal(new[] { "Please select atleast one visitor !" }, AppHarness.ShownSince(shown));

                app.Do(() => page.FindByName<ListView>("MyVisitorsListView").NotifyRowTapped(0));
                app.Do(() => page.FindByName<ListView>("SharedVisitorsListView").NotifyRowTapped(1));
                app.Do(() => upcoming.OnMultiEditChangeDateTimeClick.Execute(null));
                Assert.True(app.WaitFor(() => Top() is VisitorMultipleEdit));
                var vm = ((VisitorMultipleEdit)app.Page).viewModel;
                var arrival = DateTime.Today.AddDays(3).AddHours(9);
                app.Do(() => vm.ShowDatePicker.Execute("IsStartDate"));
                PickDateTime(app, arrival);
                app.Do(() => vm.ShowDatePicker.Execute(null));
                PickDateTime(app, arrival.AddHours(8));
                // A save the backend does not answer can be tapped again once it does.
                Environment.SetEnvironmentVariable("DRATETIX_API_URL", "http://127.0.0.1:" + LockTourAuditTests.ClosedPort());
                shown = Acr.UserDialogs.UserDialogs.Shown.Count;
                app.Do(() => vm.OnSaveChanges.Execute(null));
                Assert.True(app.WaitFor(() => AppHarness.ShownSince(shown).Contains("Error while updating visitors.")));
                Environment.SetEnvironmentVariable("DRATETIX_API_URL", app.Backend.Url);
                app.Do(() => vm.OnSaveChanges.Execute(null));

                upcoming = ShownAfterSave(app, tabs);
                Assert.True(app.WaitFor(() => upcoming.SharedVisitors?.Count == 2));
                var moved = AppHarness.State.Guests.Where(g => g.ArrivalDate == arrival.ToString("yyyy-MM-ddTHH:mm") && g.DepartureDate == arrival.AddHours(8).ToString("yyyy-MM-ddTHH:mm"));
                Assert.Equal(new[] { "Max", "Ola" }, moved.Select(g => g.FirstName));
                Assert.StartsWith("Arrival     " + arrival.ToString("ddd, MMM d"), upcoming.MyVisitors[0].Arrival);
            }
        }

        [Fact]
        public void FriendsAndFamilyListsTheSavedFriendsAndNoVisitors()
        {
            using (var app = new AppHarness())
            {
                var home = SignInAlice(app);
                Stored(3001, "Fay", false, 0, 0, GuestType.FF);
                Stored(3005, "Finn", false, 0, 0, GuestType.FF);
                Stored(3001, "Vic", false, 1, 2);

                var vm = OpenFriends(app, home);

                Assert.True(app.WaitFor(() => vm.ObservablGuestList?.Count == 2));
                Assert.Equal(new[] { "Fay", "Finn" }, vm.ObservablGuestList.Select(g => g.FirstName));
                Assert.Equal(("Friends & Family (2)", true), (vm.TotalGuest, vm.IsListVisible));
            }
        }

        [Fact]
        public void FriendsAndFamilyWithNoneSavedSaysThereAreNoRecords()
        {
            using (var app = new AppHarness())
            {
                var vm = OpenFriends(app, SignInAlice(app));

                Assert.True(app.WaitFor(() => vm.TotalGuest == DRATETIX.Portable.Common.ConstantMessages.NoRecordFound));
                Assert.False(vm.IsListVisible);
            }
        }

        [Fact]
        public void AFriendIsAddedThenEditedAndTheListShowsEachChange()
        {
            using (var app = new AppHarness())
            {
                var home = SignInAlice(app);
                var add = NewFriend(app, home);
                app.Do(() => { add.FirstName = "Gus"; add.LastName = "Friend"; add.Mobile = "5550108888"; add.EmailId = "gus@mail.com"; });
                int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
                app.Do(() => add.Save.Execute(null));

                var page = app.WaitForPage<FriendsFamilyPage>();
                var list = (FriendsFamilyViewModel)page.BindingContext;
                Assert.True(app.WaitFor(() => list.ObservablGuestList?.Count == 1));
                Assert.Equal(new[] { "Record saved." }, AppHarness.ShownSince(shown));
                var stored = Assert.Single(AppHarness.State.Guests);
                Assert.Equal((GuestType.FF, "gus@mail.com", true), (stored.GuestType, stored.EmailId, stored.NotifyAtCheckIn));

                RowAction(app, page, "FriendsFamilyListView", "Gus", "Edit");
                var edit = (AddFriendsFamilyViewModel)app.WaitForPage<AddFriendsFamilyPage>().BindingContext;
                Assert.Equal(("Gus", "UPDATE"), (edit.FirstName, edit.SaveButtonText));
                app.Do(() => { edit.Mobile = "5550107777"; edit.CheckBoxClicked.Execute(null); });
                app.Do(() => edit.Save.Execute(null));

                Assert.True(app.WaitFor(() => Top() == page && list.ObservablGuestList.Single().Mobile == "5550107777"));
                stored = Assert.Single(AppHarness.State.Guests);
                Assert.Equal((GuestType.FF, "5550107777", false), (stored.GuestType, stored.Mobile, stored.NotifyAtCheckIn));
            }
        }

        [Fact]
        public void AddFriendChecksTheFieldsAndGoesBackAtTheLimitOfTen()
        {
            using (var app = new AppHarness())
            {
                var home = SignInAlice(app);
                var add = NewFriend(app, home);
                app.Do(() => add.Save.Execute(null));
                Assert.Equal(("Please enter first name.", "Please enter last name.", "Please enter a mobile number."),
                    (add.FirstNameValidationMessage, add.LastNameValidationMessage, add.MobileValidationMessage));
                app.Do(() => { add.FirstName = "Hugo"; add.LastName = "Friend"; add.Mobile = "555-0100"; add.EmailId = "hugo@"; });
                app.Do(() => add.Save.Execute(null));
                Assert.Equal(("Please enter a valid mobile number.", "Please enter a valid email address."), (add.MobileValidationMessage, add.EmailValidationMessage));
                Assert.Empty(AppHarness.State.Guests);
                app.Do(() => add.EmailId = "hugo@mail");
                Assert.Equal("Please enter a valid email address.", add.EmailValidationMessage);
                app.Do(() => add.EmailId = "hugo@mail.com");
                Assert.Equal(string.Empty, add.EmailValidationMessage);

                for (int i = 0; i < 10; i++)
                    Stored(3005, "Friend" + i, false, 0, 0, GuestType.FF);
                app.Do(() => { add.Mobile = "5550106666"; add.EmailId = ""; });
                int shown = Acr.UserDialogs.UserDialogs.Shown.Count;
                app.Do(() => add.Save.Execute(null));

                var list = (FriendsFamilyViewModel)app.WaitForPage<FriendsFamilyPage>().BindingContext;
                Assert.Equal(new[] { "You can not add more than 10 friends and family members." }, AppHarness.ShownSince(shown));
                Assert.True(app.WaitFor(() => list.ObservablGuestList?.Count == 10));
                Assert.DoesNotContain(AppHarness.State.Guests, g => g.FirstName == "Hugo");
            }
        }

        [Fact]
        public void DeletingTheLastFriendAfterTheConfirmEmptiesTheList()
        {
            using (var app = new AppHarness())
            {
                var home = SignInAlice(app);
                Stored(3001, "Ida", false, 0, 0, GuestType.FF);
                var vm = OpenFriends(app, home);
                Assert.True(app.WaitFor(() => vm.ObservablGuestList?.Count == 1));
                Acr.UserDialogs.UserDialogs.ConfirmAnswer = true;
                try
                {
                    RowAction(app, app.Page, "FriendsFamilyListView", "Ida", "Delete");
                    Assert.True(app.WaitFor(() => vm.TotalGuest == "No records found."));
                }
                finally
                {
                    Acr.UserDialogs.UserDialogs.ConfirmAnswer = false;
                }
                Assert.Empty(vm.ObservablGuestList);
                Assert.False(vm.IsListVisible);
                Assert.Empty(AppHarness.State.Guests);
            }
        }
    }
}
