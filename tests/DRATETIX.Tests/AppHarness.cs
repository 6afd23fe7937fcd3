using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using DRATETIX.Api;
using DRATETIX.Portable;
using DRATETIX.Portable.Droid;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Newtonsoft.Json;
using Xamarin.Forms;

// The app keeps static state, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DRATETIX.Tests
{
    /// <summary>
    /// Runs the app as the program joins it: the backend stand-in on 127.0.0.1 with a free port,
    /// DRATETIX_API_URL pointed at it, a clean local storage folder, and the app started through
    /// SplashScreen as Android (and the example) starts it.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        public BackendHost Backend { get; }
        public string Storage { get; }

        public AppHarness()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Backend = DRATETIX.Api.Backend.Start($"http://127.0.0.1:{port}");
            Environment.SetEnvironmentVariable("DRATETIX_API_URL", Backend.Url);
            Storage = Path.Combine(Path.GetTempPath(), "dratetix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Storage);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Storage);
            Environment.SetEnvironmentVariable("HOME", Storage);
            // A new process starts with no settings in memory and the tutorial unseen.
            App.appData = null;
            App.CoachStatus = false;
            // The head keeps audit files in the personal folder, which exists on a phone.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
        }

        public static State State => DRATETIX.Api.Backend.State;

        /// <summary>Starts the app as the launcher does and waits until it settles.</summary>
        public Page Launch()
        {
            // A restart begins once a write the app left running in the background is whole, as a
            // new process would find the file.
            WaitFor(() => !File.Exists(StoredPath) || Stored() != null);
            AndroidHost.Launch<SplashScreen>();
            AndroidHost.WaitIdle();
            return Page;
        }

        /// <summary>The page the app shows: the top popup, else the top of the navigation stack.</summary>
        public Page Page => AndroidHost.Run(PageNow);

        public T Run<T>(Func<T> func) => AndroidHost.Run(func);

        public void Run(Action action) => AndroidHost.Run(action);

        /// <summary>Runs an action on the main thread, then waits until the app is idle again.</summary>
        public void Do(Action action)
        {
            AndroidHost.Run(action);
            AndroidHost.WaitIdle();
        }

        /// <summary>Waits until the condition, read on the main thread, holds.</summary>
        public bool WaitFor(Func<bool> condition, int timeoutMillis = 15000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
            while (DateTime.UtcNow < until)
            {
                if (AndroidHost.Run(condition))
                    return true;
                Thread.Sleep(50);
            }
            return AndroidHost.Run(condition);
        }

        /// <summary>Waits until a page of the given type shows.</summary>
        public T WaitForPage<T>(int timeoutMillis = 15000) where T : Page
        {
            WaitFor(() => PageNow() is T, timeoutMillis);
            return Page as T;
        }

        Page PageNow()
        {
            var popup = Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.LastOrDefault();
            if (popup != null)
                return popup;
            var main = Xamarin.Forms.Application.Current?.MainPage;
            return (Page)(main as NavigationPage)?.CurrentPage ?? main;
        }

        /// <summary>
        /// Signs a seeded user in as a new user does (sign-in, PIN, tutorial, and the selection page
        /// where the user has several apartments or communities, picking the one named) and returns
        /// once HomePage shows.
        /// </summary>
        public HomePage SignIn(string email, string mobile, string pin = "1234", string pick = null)
        {
            Launch();
            var login = (LoginViewModel)Page.BindingContext;
            Do(() => { login.Email = email; login.PhoneNo = mobile; });
            Do(() => login.ContinueClicked.Execute(null));
            var setPin = (SetPinViewModel)WaitForPage<SetPinPage>().BindingContext;
            string tempPin = State.UserByEmail(email).TempPin;
            Do(() => { setPin.TempPinText = tempPin; setPin.NewPinText = pin; setPin.ConfirmPinText = pin; });
            Do(() => setPin.ContinueBtnClicked.Execute(null));
            var coach = (CoachMarkViewModel)WaitForPage<CoachMarksPage>().BindingContext;
            WaitFor(() => App.appData.ApartmentList != null || App.appData.CommunityList != null);
            Do(() => coach.SkipClicked.Execute(null));
            WaitFor(() => PageNow() is HomePage || PageNow() is SelectCommunitiesPage);
            if (Page is SelectCommunitiesPage select)
            {
                var vm = (SelectCommunityViewModel)select.BindingContext;
                WaitFor(() => vm.CommunityList?.Count > 0 || vm.ApartmentList?.Count > 0);
                if (vm.IsCommunity)
                    Do(() => vm.SelectCommunity.Execute(vm.CommunityList.First(x => pick == null || x.CommunityAddress == pick)));
                else
                    Do(() => vm.SelectApartment.Execute(vm.ApartmentList.First(x => pick == null || x.ApartmentName == pick)));
            }
            return WaitForPage<HomePage>();
        }

        string StoredPath => Path.Combine(Storage, "DRATETIX", "T");

        /// <summary>
        /// The app data as stored, read as the next start would; null while a write the app left
        /// running in the background has the file half-written.
        /// </summary>
        public AppProperties Stored()
        {
            try
            {
                return JsonConvert.DeserializeObject<AppProperties>(File.ReadAllText(StoredPath));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>The messages dialogs showed since the given count.</summary>
        public static string[] ShownSince(int count) => Acr.UserDialogs.UserDialogs.Shown.Skip(count).ToArray();

        public void Dispose()
        {
            AndroidHost.WaitIdle();
            // Work the app left running off the main thread ends before the next test's setting.
            Thread.Sleep(300);
            Backend.Dispose();
        }
    }
}
