/*
 * Backs the manage-people screen. Its titles and headers switch wording on whether the current
 * user is a property manager, read from App.appData each time they are requested. Its commands
 * push the visitor, friends-and-family and add pages onto the main page's navigation stack. On
 * Android the visitors entry opens a tabbed page of upcoming and past visitors, while other
 * platforms open the upcoming-visitors page alone.
 */
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Views;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    public class ManagePeopleViewModel : BaseViewModel
    {
        public ManagePeopleViewModel(BaseContentPage page) : base(page)
        {
            // Any exception during setup is written to the console, and every command not yet
            // assigned stays null.
            try
            {
                ManagePeopleRowSpacing = 10;
                if(Device.RuntimePlatform == Device.iOS)
                {
                    // iOS uses a row spacing of 1; every other platform keeps 10.
                    ManagePeopleRowSpacing = 1;
                }
                
                // Requires App.appData and its UserData to be set before this view model is built.
                Title = App.appData.UserData.IsPropertyManager ? "MANAGE PEOPLE" : "My Visitors";
                // iOS and the default case push the landing page directly.
                FirstHeaderCommmand = new Command(async () =>
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            await Application.Current.MainPage.Navigation.PushAsync(new VisitorsLandingPage());
                            break;
                        case Device.Android:
                            // Android gets a tabbed page with the upcoming and past visitor lists,
                            // both on a light grey background, under a dark bar with white text.
                            var tabbedPage = new TabbedPage
                            {
                                Title = "Visitors",
                                Children = {
                                new VisitorsLandingPage {Title = "UPCOMING VISITOR",BackgroundColor=Color.FromHex("#f2f2f2")},
                                new PastVisitors() {Title = "PAST VISITOR",BackgroundColor=Color.FromHex("#f2f2f2")}
                            },
                                BarBackgroundColor = Color.FromRgb(65, 65, 65),
                                BackgroundColor = Color.FromRgb(38, 38, 38),
                                BarTextColor = Color.White
                            };
                            await Application.Current.MainPage.Navigation.PushAsync(tabbedPage);
                            break;
                        default:
                            await Application.Current.MainPage.Navigation.PushAsync(new VisitorsLandingPage());
                            break;
                    }
                });
                SecondHeaderCommand = new Command(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new FriendsFamilyPage());
                });
                FirstAddCommmand = new Command(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new ManageVisitorPage());
                });
                SecondAddCommand = new Command(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new AddFriendsFamilyPage());
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception is:-{ex}");
            }
        }

        /// <summary>
        /// Plain auto-property that raises no change notification, so only the value set in the
        /// constructor reaches the binding.
        /// </summary>
        public double ManagePeopleRowSpacing { get; set; }

        /// <summary>
        /// Get-only, so these can be assigned only in the constructor.
        /// </summary>
        public ICommand FirstHeaderCommmand { get; }
        public ICommand SecondHeaderCommand { get; }
        public ICommand ThirdHeaderCommmand { get; }
        public ICommand FirstAddCommmand { get; }
        public ICommand SecondAddCommand { get; }
        public ICommand ThirdAddCommmand { get; }

        public string ArrowIcon { get { return "DRATETIX.Portable.Images.ic_arrow.svg"; } }

        /// <summary>
        /// Read live from App.appData, so it reflects whichever user data is current when the
        /// binding asks.
        /// </summary>
        public bool IsPropertyManager
        {
            get
            {
                return App.appData.UserData.IsPropertyManager;
            }
        }
        public string FirstHeader
        {
            get
            {
                // Property managers see "RESIDENTS"; other users see "VISITORS".
                return App.appData.UserData.IsPropertyManager ? "RESIDENTS" : "VISITORS";
            }
        }
        public string SecondHeader
        {
            get
            {
                // Property managers see "STAFF & VENDORS"; other users see "FRIENDS & FAMILY".
                return App.appData.UserData.IsPropertyManager ? "STAFF & VENDORS" : "FRIENDS & FAMILY";
            }
        }
        public string ThirdHeader
        {
            get
            {
                return "VISITORS";
            }
        }
        public string FirstSubHeader
        {
            get
            {
                return "Create, register and manage your one-time and recurring visitors";
            }
        }
        public string SecondSubHeader
        {
            get
            {
                // Fixed text for every user, including property managers.
                return "You can designate up to 10 individuals per apartment to always be welcome to visit";
            }
        }
        public string ThirdSubHeader
        {
            get
            {
                return "Lorem ispum is simply dummy\ntext of the printing";
            }
        }
    }
}
