using System;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using DRATETIX.Api;
using DRATETIX.Portable;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using Xunit;

namespace DRATETIX.Tests
{
    /// <summary>
    /// Bob (one apartment, O-12, Oak) raises a service request with a camera photo from the
    /// REQUEST SERVICE tile, finds it in the history and its detail, edits it and deletes it.
    /// </summary>
    public class ServiceRequestTests
    {
        static AddRequestServiceViewModel OpenRequestForm(AppHarness app)
        {
            var home = app.SignIn("bob@oak.example", "5550100002");
            // Home starts the door scan on a worker thread, and the tile stops it; a user taps once Home has settled.
            System.Threading.Thread.Sleep(300);
            var tile = (View)home.FindByName("cvServicerquest");
            Assert.True(app.WaitFor(() => tile.IsVisible));
            var tap = (TapGestureRecognizer)((Layout<View>)((ContentView)tile).Content).GestureRecognizers.Single();
            app.Do(() => tap.Command.Execute(null));
            return (AddRequestServiceViewModel)app.WaitForPage<AddRequestServicePage>().BindingContext;
        }

        static void Submit(AppHarness app, AddRequestServiceViewModel form, string subject, string description, int photos)
        {
            for (int i = 0; i < photos; i++)
            {
                app.Do(() => form.ImageCaptureCommand.Execute(null));
                // The first photo is taken once the camera prompt is answered.
                Assert.True(app.WaitFor(() => i == 0 ? form.FirstImageVisible : form.SecondImageVisible));
            }
            app.Do(() => { form.Subject = subject; form.Request = description; });
            app.Do(() => form.SaveCommand.Execute(null));
        }

        /// <summary>Submits a request with one photo and opens the form's "History".</summary>
        static ServiceHistoryViewModel SubmitAndOpenHistory(AppHarness app, string subject, string description, int photos = 1)
        {
            var form = OpenRequestForm(app);
            Submit(app, form, subject, description, photos);
            Assert.True(app.WaitFor(() => form.Error == ConstantMessages.RequestSuccessful));
            var formPage = app.Page;
            app.Do(() => formPage.ToolbarItems.Single(t => t.Text == "History").Command.Execute(null));
            var history = (ServiceHistoryViewModel)app.WaitForPage<ServiceHistoryPage>().BindingContext;
            Assert.True(app.WaitFor(() => history.InfoText != null));
            return history;
        }

        static ServiceDetailPage OpenDetail(AppHarness app, ServiceHistoryViewModel history)
        {
            var list = (ListView)app.Page.FindByName("lstServiceHistory");
            app.Do(() => list.SelectedItem = history.ServiceList.Single());
            return app.WaitForPage<ServiceDetailPage>();
        }

        static AddRequestServiceViewModel OpenEdit(AppHarness app, ServiceDetailPage detail)
        {
            app.Do(() => detail.ToolbarItems.Single(t => t.Text == "Edit").Command.Execute(null));
            return (AddRequestServiceViewModel)app.WaitForPage<AddRequestServicePage>().BindingContext;
        }

        static ServiceRequestRecord Stored(string title)
        {
            lock (AppHarness.State.Sync)
            {
                return AppHarness.State.ServiceRequests.SingleOrDefault(r => r.Request.Title == title);
            }
        }

        [Fact]
        public void ARequestWithACameraPhotoIsSubmittedAndTheFormCleared()
        {
            using (var app = new AppHarness())
            {
                var form = OpenRequestForm(app);

                Submit(app, form, "Leaking tap", "The kitchen tap drips.", 1);

                Assert.True(app.WaitFor(() => form.Error == ConstantMessages.RequestSuccessful));
                Assert.Equal(string.Empty, form.Subject);
                Assert.False(form.FirstImageVisible);
                var stored = Stored("Leaking tap").Request;
                Assert.Equal("The kitchen tap drips.", stored.Description);
                Assert.Single(stored.ImageUrl);
            }
        }

        [Fact]
        public void TheHistoryListsTheRequestAndItsDetailShowsThePhoto()
        {
            using (var app = new AppHarness())
            {
                var history = SubmitAndOpenHistory(app, "Broken light", "The hall light is out.");

                Assert.Equal("All Service Requests ( 1 )", history.InfoText);
                Assert.Equal("Broken light", history.ServiceList.Single().Title);
                Assert.Single(App.appData.ServiceHistoryList);
                var detail = (ServiceDetailViewModel)OpenDetail(app, history).BindingContext;
                Assert.Equal("The hall light is out.", detail.ServiceDetail);
                Assert.Equal(Stored("Broken light").Request.ImageUrl[0], detail.FirstImageName);
            }
        }

        [Fact]
        public void AHistoryWhoseNewestRequestIsOverAMonthOldShowsTheMonthUpToIt()
        {
            using (var app = new AppHarness())
            {
                OpenRequestForm(app);
                var formPage = app.Page;
                lock (AppHarness.State.Sync)
                {
                    foreach (int days in new[] { 40, 50, 80 })
                    {
                        AppHarness.State.ServiceRequests.Add(new ServiceRequestRecord
                        {
                            OwnerCardHolderId = App.appData.UserData.CardHolderId,
                            UpdatedUtc = DateTime.UtcNow,
                            Request = new DRATETIX.Entities.RequestService { RequestId = AppHarness.State.NextId(), Title = days + " days ago", Description = "Old.", ServiceRequestStatus = "Open",
                                DateTime = DateTime.Now.AddDays(-days).ToString("yyyy-MM-ddTHH:mm:ss"), ImageUrl = new System.Collections.Generic.List<string>() }
                        });
                    }
                }
                app.Do(() => formPage.ToolbarItems.Single(t => t.Text == "History").Command.Execute(null));
                var history = (ServiceHistoryViewModel)app.WaitForPage<ServiceHistoryPage>().BindingContext;
                Assert.True(app.WaitFor(() => history.InfoText != null));

                Assert.Equal(new[] { "40 days ago", "50 days ago" }, history.ServiceList.Select(r => r.Title));
            }
        }

        [Fact]
        public void AnEditSendsThePhotoDownloadedAgainAndTheHistoryShowsTheNewText()
        {
            using (var app = new AppHarness())
            {
                var history = SubmitAndOpenHistory(app, "Door squeaks", "The front door squeaks.");
                string oldUrl = Stored("Door squeaks").Request.ImageUrl.Single();
                byte[] photo = new System.Net.Http.HttpClient().GetByteArrayAsync(oldUrl).Result;
                var edit = OpenEdit(app, OpenDetail(app, history));
                Assert.Equal("Door squeaks", edit.Subject);

                app.Do(() => edit.Request = "The front door squeaks loudly.");
                app.Do(() => edit.SaveCommand.Execute(null));

                Assert.Same(history, app.WaitForPage<ServiceHistoryPage>().BindingContext);
                Assert.True(app.WaitFor(() => history.ServiceList.SingleOrDefault()?.Description == "The front door squeaks loudly."));
                var stored = Stored("Door squeaks").Request;
                Assert.Equal("The front door squeaks loudly.", stored.Description);
                string newUrl = Assert.Single(stored.ImageUrl);
                Assert.NotEqual(oldUrl, newUrl);
                Assert.Equal(newUrl, history.ServiceList.Single().ImageUrl.Single());
                Assert.Equal(photo, new System.Net.Http.HttpClient().GetByteArrayAsync(newUrl).Result);
            }
        }

        [Fact]
        public void ADeleteAfterTheConfirmLeavesTheHistoryAndMarksTheRequestDeleted()
        {
            using (var app = new AppHarness())
            {
                var history = SubmitAndOpenHistory(app, "Noisy fan", "The bathroom fan rattles.", 0);
                var page = (ServiceHistoryPage)app.Page;
                UserDialogs.ConfirmAnswer = true;
                try
                {
                    app.Do(() => page.OnDelete(new MenuItem { CommandParameter = history.ServiceList.Single() }, EventArgs.Empty));

                    Assert.True(app.WaitFor(() => history.ServiceList.Count == 0));
                    Assert.Equal("All Service Requests ( 0 )", history.InfoText);
                    Assert.Equal("Deleted", Stored("Noisy fan").Request.ServiceRequestStatus);
                    Assert.Empty(App.appData.ServiceHistoryList);
                }
                finally
                {
                    UserDialogs.ConfirmAnswer = false;
                }
            }
        }

        [Fact]
        public void ASubjectAndADescriptionAreRequiredBeforeAnythingIsSent()
        {
            using (var app = new AppHarness())
            {
                var form = OpenRequestForm(app);

                Submit(app, form, " ", "The kitchen tap drips.", 0);
                Assert.Equal("Please enter a subject heading.", form.Error);

                Submit(app, form, "Leaking tap", "", 0);
                Assert.Equal("Please enter a description.", form.Error);

                Assert.Null(Stored("Leaking tap"));
            }
        }

        [Fact]
        public void AtMostTwoPhotosAreHeldAndARemovedOneIsNotSent()
        {
            using (var app = new AppHarness())
            {
                var form = OpenRequestForm(app);
                app.Do(() => form.ImageCaptureCommand.Execute(null));
                Assert.True(app.WaitFor(() => form.FirstImageVisible));
                app.Do(() => form.ImageCaptureCommand.Execute(null));
                Assert.True(form.SecondImageVisible);
                Assert.False(form.CanAddImage);

                app.Do(() => form.DeleteImageCommand.Execute("first"));
                Assert.False(form.SecondImageVisible);
                Assert.True(form.CanAddImage);

                Submit(app, form, "Two photos", "One of them removed.", 0);
                Assert.True(app.WaitFor(() => form.Error == ConstantMessages.RequestSuccessful));
                Assert.Single(Stored("Two photos").Request.ImageUrl);
            }
        }

        [Fact]
        public void WithTheCameraRefusedNoPhotoIsTaken()
        {
            using (var app = new AppHarness())
            {
                var form = OpenRequestForm(app);
                AndroidHost.DeniedPermissions.Add(Android.Manifest.Permission.Camera);
                try
                {
                    int asked = AndroidHost.PermissionRequests.Count;

                    app.Do(() => form.ImageCaptureCommand.Execute(null));

                    Assert.Contains(AndroidHost.PermissionRequests.Skip(asked), p => p.SequenceEqual(new[] { Android.Manifest.Permission.Camera }));
                    Assert.False(form.FirstImageVisible);
                }
                finally
                {
                    AndroidHost.DeniedPermissions.Remove(Android.Manifest.Permission.Camera);
                }
            }
        }

        [Fact]
        public void AnEditOrDeleteOfARequestGoneFromTheServerShowsTheServersMessage()
        {
            using (var app = new AppHarness())
            {
                var history = SubmitAndOpenHistory(app, "Gone", "Removed at the office.", 0);
                var page = (ServiceHistoryPage)app.Page;
                var item = history.ServiceList.Single();
                var edit = OpenEdit(app, OpenDetail(app, history));
                lock (AppHarness.State.Sync)
                {
                    Stored("Gone").Request.ServiceRequestStatus = "Deleted";
                }

                app.Do(() => edit.SaveCommand.Execute(null));
                Assert.True(app.WaitFor(() => edit.Error == "This service request was not found."));

                int shown = UserDialogs.Shown.Count;
                UserDialogs.ConfirmAnswer = true;
                try
                {
                    app.Do(() => page.OnDelete(new MenuItem { CommandParameter = item }, EventArgs.Empty));
                    Assert.True(app.WaitFor(() => AppHarness.ShownSince(shown).Any(m => m.Contains("This service request was not found."))));
                }
                finally
                {
                    UserDialogs.ConfirmAnswer = false;
                }
            }
        }

        [Fact]
        public void ALostTokenOnSubmitSendsTheUserBackToSignIn()
        {
            using (var app = new AppHarness())
            {
                var form = OpenRequestForm(app);
                AppHarness.State.Revoke(App.appData.SecurityToken);

                Submit(app, form, "Lost token", "Sent after the revoke.", 0);

                Assert.IsType<LoginPage>(app.WaitForPage<LoginPage>());
                Assert.Null(App.appData);
                Assert.Null(Stored("Lost token"));
            }
        }
    }
}
