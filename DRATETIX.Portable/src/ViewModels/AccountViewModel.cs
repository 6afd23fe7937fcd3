/*
 * Exposes the signed-in user's profile for an account screen by copying fields from
 * App.appData.UserData once, in the constructor. It also offers three commands that push the
 * settings, help and support, and about pages. The values are snapshots: later changes to UserData
 * are not reflected unless these properties are set again. The phone row's visibility and height
 * are derived from whether a phone number is present.
 */
using System.Windows.Input;
using DRATETIX.Portable.Views;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    public class AccountViewModel : BaseViewModel
    {
        #region Properties

        private string profileImage;
        private string emailid;
        private string mobileNo;
        private string address;
        private string userName;
        private bool phnIsVisible;
        private int phnHeight;
        #endregion

        #region Constructor
        public AccountViewModel(BaseContentPage page) : base(page)
        {
            Title = "Account";
            // A null, empty or whitespace URL falls back to a bundled avatar file; otherwise the
            // URL itself is used as the image source.
            ProfileImage = string.IsNullOrWhiteSpace(App.appData?.UserData?.ProfileImageUrl) ? "ic_avatar.svg" : App.appData?.UserData?.ProfileImageUrl;

            // With no cached user data, every text property stays null and the phone row keeps its
            // defaults: hidden, with height 0.
            if (App.appData?.UserData != null)
            {
                Emailid = App.appData.UserData.Email;
                Address = App.appData.UserData.UserAddress;
                UserName = App.appData.UserData.UserName;
                MobileNo = App.appData.UserData.UserPhoneNo;
                // Only null and empty count as missing here, so a whitespace-only number still
                // shows the row. For example, "" gives visible false and height 0, while any
                // non-empty number gives true and 17.
                PhnIsVisible = (MobileNo == null || MobileNo == string.Empty) ? false : true;
                PhnHeight = (MobileNo == null || MobileNo == string.Empty) ? 0 : 17;
            }
            NavigateToSettings = new Command(NavigateSetting);
            NavigateToHelpSupport = new Command(NavigatHelpSupport);
            NavigateToAbout = new Command(NavigateAbout);

        }

        #endregion

        #region Properties

        public string ProfileImage
        {
            get { return profileImage; }
            set { SetProperty(ref profileImage, value); }
        }
        public string Emailid
        {
            get { return emailid; }
            set { SetProperty(ref emailid, value); }
        }
        public string MobileNo
        {
            get { return mobileNo; }
            set { SetProperty(ref mobileNo, value); }
        }
        public string Address
        {
            get { return address; }
            set { SetProperty(ref address, value); }
        }
        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }
        public bool PhnIsVisible
        {
            get { return phnIsVisible; }
            set
            {
                SetProperty(ref phnIsVisible, value);
            }
        }

        public int PhnHeight
        {
            get { return phnHeight; }
            set
            {

                SetProperty(ref phnHeight, value);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// The commands are created in the constructor; the protected setters let derived view
        /// models replace them.
        /// </summary>
        public ICommand NavigateToSettings { protected set; get; }
        public ICommand NavigateToHelpSupport { protected set; get; }
        public ICommand NavigateToAbout { protected set; get; }
        #endregion

        #region Methods

        private void NavigateSetting()
        {
            // The navigation task is not awaited, so the command returns as soon as the push has
            // started.
            Application.Current.MainPage.Navigation.PushAsync(new SettingPage());
        }
        private void NavigatHelpSupport()
        {
            Application.Current.MainPage.Navigation.PushAsync(new HelpSupportPage());
        }
        private void NavigateAbout()
        {
            ((App)(Application.Current)).MainPage.Navigation.PushAsync(new AboutPage());
        }
        #endregion
    }
}
