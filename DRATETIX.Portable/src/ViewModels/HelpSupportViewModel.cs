/*
 * Backs a help and support page that shows a contact email, a phone number and the community name,
 * and offers commands to call, send email or open a quick guide. The constructor fills the contact
 * fields from values cached on App.appData and falls back to the default fields when they are
 * blank. Each time the page appears while the device is online, fresh contact details come from
 * the enterprise configuration service. They are applied to the bindable properties and written
 * back to the cache through StorageHelper. On Android the call and email commands first go through
 * a permission popup, which shares one hasPermission flag, before handing off to platform services
 * from DependencyService.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Autofac;
using Plugin.Connectivity;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Common;
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.ViewModels
{
    public class HelpSupportViewModel : BaseViewModel
    {
        #region instance
        private readonly IEnterpriseConfig EnterpriseConfigManager;
        #endregion
        #region Public Propertyies

        /// <summary>
        /// Passed by reference to ShowPermissionPopup so the popup can record the result. The call
        /// and email commands share this single field.
        /// </summary>
        bool hasPermission;

        string phoneNo;
        public string PhoneNo
        {
            get
            {
                return phoneNo;
            }
            set
            {
                SetProperty(ref phoneNo, value);
                // Keeps the phone row's visibility in step with the number, so a null, empty or
                // whitespace value hides it.
                this.IsVisiblePhoneNumber = !string.IsNullOrWhiteSpace(value);
            }
        }

        bool isVisiblePhoneNumber;
        public bool IsVisiblePhoneNumber
        {
            get
            {
                return isVisiblePhoneNumber;
            }
            set
            {
                SetProperty(ref isVisiblePhoneNumber, value);
            }
        }


        string email;
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                SetProperty(ref email, value);
                // Uses the same rule as PhoneNo: the email row shows only when a non-blank address
                // is set.
                this.IsVisibleEmail = !string.IsNullOrWhiteSpace(value);
            }
        }

        bool isVisibleEmail;
        public bool IsVisibleEmail
        {
            get
            {
                return isVisibleEmail;
            }
            set
            {
                SetProperty(ref isVisibleEmail, value);
            }
        }

        string communityName;
        public string CommunityName
        {
            get
            {
                return communityName;
            }
            set
            {
                SetProperty(ref communityName, value);
            }
        }
        #endregion

        #region Commands

        public ICommand PlaceCall { get; protected set; }

        public ICommand NavigateToCoach { get; protected set; }

        public ICommand SendEmail { get; protected set; }

        #endregion

        public HelpSupportViewModel(BaseContentPage page) : base(page)
        {
            Title = "Help & Support";
            // Resolved once from the Autofac container and used each time the page appears.
            EnterpriseConfigManager = App.ApplicationContainer.Resolve<IEnterpriseConfig>();
            CommunityName = App.appData.UserData.CommunityName.ToUpper();
            PlaceCall = new Command(PlacePhoneCall);
            SendEmail = new Command(SendEmailManager);
            // Cached manager details take priority. The default fields are declared below, but
            // field initializers run before the constructor body, so they are already set here.
            Email = string.IsNullOrWhiteSpace(App.appData.PropertyManagerEmail) ? defaultEmail : App.appData.PropertyManagerEmail;
            PhoneNo = string.IsNullOrWhiteSpace(App.appData.PropertyManagerNo) ? defaultPhone : App.appData.PropertyManagerNo;
            
            NavigateToCoach = new Command(NavigateCoach);
        }

        /// <summary>
        /// These are the fallbacks used both by the constructor and by CurrentPageOnAppearing when
        /// the cache or the configuration has no entry.
        /// </summary>
        string defaultEmail = string.Empty, defaultPhone = string.Empty;
        /// <summary>
        /// This handler is async void, so any exception thrown after an await cannot reach the
        /// caller. The catch below keeps such failures in the log.
        /// </summary>
        protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var configResponse = await EnterpriseConfigManager.PropertyManagerDetails(this);
                    // A missing or failed response returns early, leaving the values the
                    // constructor set.
                    if (configResponse == null || !configResponse.IsSuccess)
                        return;
                    if (configResponse.Data != null && configResponse.Data.EnterpriseConfigurations != null)
                    {
                        // Entries are matched by property name, ignoring case. When several
                        // entries share a name, the first match is used.
                        var email = configResponse.Data.EnterpriseConfigurations.Where(x => x.PropertyName.Equals("DefaultDratetixHelp_Email", StringComparison.OrdinalIgnoreCase)).ToList();
                        Email = email != null && email.Any() ? email[0].Value : defaultEmail;
                        var phone = configResponse.Data.EnterpriseConfigurations.Where(x => x.PropertyName.Equals("DefaultDratetixHelp_Phone", StringComparison.OrdinalIgnoreCase)).ToList();
                        PhoneNo = phone != null && phone.Any() ? phone[0].Value : defaultPhone;
                        App.appData.PropertyManagerEmail = email[0].Value;
                        App.appData.PropertyManagerNo = phone[0].Value;
                        // Persists the updated cache so that the next constructor run starts from
                        // these values, even when offline.
                        await StorageHelper.Write<AppProperties>(App.appData);
                    }
                }
                else
                {
                    // When offline, the alert appears only if no email has ever been cached.
                    // Otherwise the cached values from the constructor stay on screen.
                    if (App.appData.PropertyManagerEmail == null)
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(this.CurrentPageOnAppearing), "Error on appearing of help and support.", ex);
            }
        }

        #region Private Methods


        private void PlacePhoneCall()
        {
            try
            {
                // Only Android goes through the runtime permission popup. Other platforms dial
                // straight away.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var permissions = DependencyService.Get<IPermission>().DRATETIXDialerPermission();

                    DependencyService.Get<IPermission>().ShowPermissionPopup(PermissionRequestCode.HelpSupportPhone, permissions, ref hasPermission, this);
                    // Without permission the command stops here and nothing is dialled.
                    if (!hasPermission)
                        return;
                }
                OpenDialer();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(this.PlacePhoneCall), ex.Message);
            }
        }

        /// <summary>
        /// Dials the current PhoneNo through the platform IDialer. If no dialer is registered,
        /// nothing happens.
        /// </summary>
        public void OpenDialer()
        {
            var dialer = DependencyService.Get<IDialer>();
            if (dialer != null)
                dialer.Dial(PhoneNo);
        }

        public async void NavigateCoach()
        {
            App.CoachStatus = true;
            // iOS pushes the guide page onto the navigation stack. Other platforms open a PDF
            // through the ISendEmail service instead.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new QuickGuideForIOS()).ConfigureAwait(true);
            }
            else
            {
                DependencyService.Get<ISendEmail>().OpenPdfFile();
            }
        }

        void SendEmailManager()
        {
            try
            {
                // Android asks for the storage permission set before composing mail to the current
                // Email value.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var permissions = DependencyService.Get<IPermission>().DRATETIXStoragePermission();

                    DependencyService.Get<IPermission>().ShowPermissionPopup(PermissionRequestCode.HelpSupportEmail, permissions, ref hasPermission, this);
                    if (!hasPermission)
                        return;
                }
                // Runs only after the Android permission check above succeeds, or directly on
                // other platforms.
                DependencyService.Get<ISendEmail>().SendEmail(Email);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "sendEmailManager", ex.Message);
            }
        }
        #endregion
    }
}
