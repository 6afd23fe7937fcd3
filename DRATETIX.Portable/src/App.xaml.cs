/*
 * Starts the app. It builds the Autofac container and the AutoMapper configuration, resolves the
 * platform BLE scanner and geofence services, and restores saved state through StorageHelper,
 * blocking until each read finishes. It then chooses the first page from the saved flags. The
 * static members on App hold state that is shared across the program. Both steps that build
 * configuration run before InitializeComponent and before any page is created here. The lifecycle
 * overrides start or stop scanning on iOS and set a resume flag on Android.
 */
using System;
using Xamarin.Forms;
using DRATETIX.Portable.Views;
using DRATETIX.Portable.CustomControls;
using Autofac;
using AutoMapper;
using DRATETIX.Portable.Interfaces;
using System.Threading.Tasks;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Entities;
using System.Collections.Generic;
using DRATETIX.Entities.Response;

namespace DRATETIX.Portable
{
    public partial class App : Application
    {

        /// <summary>
        /// Restored from storage in the constructor. A null value is treated like a first launch
        /// and sends the user to LoginPage.
        /// </summary>
        public static DRATETIX.Portable.Models.AppProperties appData;
        public static List<DRATETIX.Entities.Community> AssignedReadersCommunities { get; set; }
        public static List<DRATETIX.Portable.Models.BLEReaderDetails> BLEReaderDetails { get; set; }
        public static List<DRATETIX.Entities.NotificationHistory> NotificationHistoryList { get; set; }

        public static List<GlimpseData> GlimpseReaderDetails { get; set; }

        public static List<EnterpriseSubscription> LstEnterpriseSubscription { get; set; }

        /// <summary>
        /// Set to true in OnResume on Android and never cleared in this class.
        /// </summary>
        public static bool AppResumeForAndroid { get; set; } = false;

        public static bool BluetoothStatus { get; set; } = false;
        
        /// <summary>
        /// Initializing ble device scanner interface instance
        /// </summary>
        public static IBleDeviceScanner DeviceScanner { get; set; }

        public static IGeoFenceEntryExit GetGeoFence { get; set; }

        public static bool CoachStatus { get; set; } = false;

       
        public static int Width { get; set; }

        public static int Height { get; set; }
        /// <summary>
        /// Casts MainPage on every access, so it throws if MainPage is not a NavigationPage. Every
        /// MainPage assigned in this class is a CustomNavigation.
        /// </summary>
        public static NavigationPage NavPage => (NavigationPage)Application.Current.MainPage;
        /// <summary>
        /// Read only by OnResume on iOS, together with the current page being
        /// ResidentUnlockDoorsPage, to decide whether to call FetchLocationChange.
        /// </summary>
        public static bool isLocationSetting { get; internal set; } = false;

        /// <summary>
        /// Wires up services first, then restores state, then picks the root page. The static
        /// fields keep their values if the App object is created again.
        /// </summary>
        public App()
        {
            //Initializing IOC container builder
            RegisterAutoFac();
            //Initializing AutoMapper classes
            RegisterAutoMapper();

            //Initialises all Xaml component like pages and all 
            InitializeComponent();

            //Primary Instance initialization
            if (DeviceScanner == null)
            {
                DeviceScanner = DependencyService.Get<IBleDeviceScanner>();
            }
            //Location service helper interface
            if (GetGeoFence == null)
            {
                GetGeoFence = DependencyService.Get<IGeoFenceEntryExit>();
            }
            //Restore stored configuration and Preference data.
            appData = Task.Run(async () => await StorageHelper.Read<AppProperties>("")).Result;
            //assigned readers location
            AssignedReadersCommunities = Task.Run(async () => await StorageHelper.Read<List<Community>>("AssignedReadersCommunities")).Result;
            // Read on every launch no matter which page is chosen below, unlike the reader and
            // notification lists.
            LstEnterpriseSubscription = Task.Run(async () => await StorageHelper.Read<List<EnterpriseSubscription>>("LstEnterpriseSubscription")).Result;

            if (appData != null)
            {
                // Device info is refreshed on every launch and saved back, but only when stored
                // properties already exist.
                appData.DeviceInfo = DependencyService.Get<DRATETIX.Portable.Interfaces.IDeviceInfo>().GetDeviceInfo();
                // Fire-and-forget write: it is not awaited, so the constructor carries on and a
                // failure in the write is never observed here.
                Task.Run(async () =>
                {
                    await StorageHelper.Write(appData, "");
                });

            }

            // Flags are checked in order: validated, then registered, then community or apartment
            // registered. For example, IsValidated=true, IsRegistered=true,
            // IsCommuniytyOrApartmentRegistered=false and UserType Invitee lead to
            // SelectCommunitiesPage(true).
            if (appData == null || appData.IsValidated == false)
            {
                MainPage = new CustomNavigation(new LoginPage());
            }
            else if(appData.IsRegistered == false)
            {
                MainPage = new CustomNavigation(new SetPinPage());
            }
            else if(appData.IsCommuniytyOrApartmentRegistered == false)
            {
                // Three states: true for Invitee, false for ClientAdmin, and null for every other
                // user type, which goes to CommunityAppartmentPage.
                bool? IsInvitee;

                switch (appData.UserData.UserType)
                {
                    case UserType.Invitee:
                        IsInvitee = true;
                        break;
                    case UserType.ClientAdmin:
                        IsInvitee = false;
                        break;
                    default:
                        IsInvitee = null;
                        break;
                }

                // In the else branch the value is known to be non-null, so Convert.ToBoolean just
                // returns the true or false it holds.
                if (IsInvitee == null)
                    MainPage = new CustomNavigation(new CommunityAppartmentPage()){ BarTextColor = Color.White };
                else
                    MainPage = new CustomNavigation(new SelectCommunitiesPage(Convert.ToBoolean(IsInvitee))) { BarTextColor = Color.White };
            }
            else
            { 
                // These two lists are loaded only on the home path. On the other paths they keep
                // whatever value they had, which is null on a first construction.
                BLEReaderDetails = Task.Run(async () => await StorageHelper.Read<List<BLEReaderDetails>>("BLEReaderDetails")).Result;
                NotificationHistoryList = Task.Run(async () => await StorageHelper.Read<List<NotificationHistory>>("NotificationHistoryDetails")).Result;
                MainPage = new CustomNavigation(new HomePage());
            }


        }

        // Autofac IOC container builder instance
        public static IContainer ApplicationContainer { get; private set; }

        /// <summary>
        /// Method to register autofac conatiner with specific classes and interfaces.
        /// </summary>
        private void RegisterAutoFac()
        {
            // Each registration maps one interface to one concrete class. Autofac's default
            // lifetime is instance-per-dependency, so each resolve creates a new object.
            var rb = new ContainerBuilder();

            rb.RegisterType<DRATETIX.Portable.RestClient.RestClient>().As<DRATETIX.Portable.RestClient.IRestClient>();

            rb.RegisterType<DRATETIX.Portable.Services.Concrete.RegisterationManager>().As<DRATETIX.Portable.Services.Contracts.IRegisterManager>();
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.ResidentManager>().As<DRATETIX.Portable.Services.Contracts.IResidentManager>();
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.LoginManager>().As<DRATETIX.Portable.Services.Contracts.ILoginManager>();
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.StaffVendorManager>().As<DRATETIX.Portable.Services.Contracts.IStaffVendorManager>();

            rb.RegisterType<DRATETIX.Portable.Services.Concrete.CommunitySettingsManager>().As<DRATETIX.Portable.Services.Contracts.ICommunitySettingsManager>();

            rb.RegisterType<DRATETIX.Portable.Services.Concrete.CommunitySelectionManager>().As<DRATETIX.Portable.Services.Contracts.ICommunitySelectionManager>();

            rb.RegisterType<DRATETIX.Portable.Services.Concrete.SaveCommunitySetting>().As<DRATETIX.Portable.Services.Contracts.ISaveCommunitySettings>();
            //FriendsAndFamily manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.FriendsFamilyManager>().As<DRATETIX.Portable.Services.Contracts.IFriendsFamilyManager>();
            //Request service history manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.RequestServiceHistory>().As<DRATETIX.Portable.Services.Contracts.IRequestServiceHistory>();
            //Service manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.RequestServiceManager>().As<DRATETIX.Portable.Services.Contracts.IRequestService>();
            //Visitor manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.VisitorManager>().As<DRATETIX.Portable.Services.Contracts.IVisitorManager>();
            //Change Pin manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.ChangePIN>().As<DRATETIX.Portable.Services.Contracts.IChangePIN>();
            // Unsubscribe user and update user preferences
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.UserPreference>().As<DRATETIX.Portable.Services.Contracts.IUserPreference>();

            rb.RegisterType<DRATETIX.Portable.Services.Concrete.UnlatchDoors>().As<DRATETIX.Portable.Services.Contracts.IUnlatchDoors>();
            //Enterprise Configuration manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.EnterpriseConfig>().As<DRATETIX.Portable.Services.Contracts.IEnterpriseConfig>();
            // Resend PIN manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.ResendPin>().As<DRATETIX.Portable.Services.Contracts.IResendPin>();
            //Registering NotificationListManager to Autofac
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.NotificationListManager>().As<DRATETIX.Portable.Services.Contracts.INotificationList>();
            //Glimpse manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.GlimpseManager>().As<DRATETIX.Portable.Services.Contracts.IGlimpseManager>();
            //Apartment Key Reports Manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.ApartmentKeyReportsManager>().As<DRATETIX.Portable.Services.Contracts.IApartmentKeyReports>();
            // Offline Unlock Lock manager
            rb.RegisterType<DRATETIX.Portable.Services.Concrete.OfflineLockManager>().As<DRATETIX.Portable.Services.Contracts.IOfflineLockManager>();

            rb.RegisterType<DRATETIX.Portable.Services.Concrete.AuditLockDataManager>().As<DRATETIX.Portable.Services.Contracts.IAuditLockData>();

            // Building the container locks the registrations. The static property is replaced
            // every time App is constructed.
            ApplicationContainer = rb.Build();
        }

        /// <summary>
        /// Method to Register AutoMapper Instance with classes.
        /// </summary>
        private void RegisterAutoMapper()
        {
                // Mapper.Initialize sets a static configuration, once per process, so a recreated
                // activity resets it first; the access-profile Id and Name come from
                // AccessProfileId and AccessProfileName because the member names differ between
                // the two types.
                Mapper.Reset();
                Mapper.Initialize(cfg => {
                    // Members with matching names are mapped by AutoMapper's naming convention.
                    // Only Id and Name need explicit sources.
                    cfg.CreateMap<DRATETIX.Entities.AccessProfilePermission,DRATETIX.Portable.Models.AccessPermission>()
                        .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.AccessProfileId))
                        .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.AccessProfileName));
                });

        }
       
        /// <summary>
        /// The Android and iOS branches exclude each other. The ResidentUnlockDoorsPage check is
        /// separate, so on iOS it runs after the HomePage check has failed.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (Device.RuntimePlatform == Device.Android)
            {
                //Setting true when BtAdapter started scanning, this case occurs when bluetooth permission allows for the first time.
                App.AppResumeForAndroid = true;
            }
            else if (Device.RuntimePlatform == Device.iOS && App.NavPage.CurrentPage is HomePage)
            {
                //Start Scanning for iOS when launching home page and resuming the app 
                App.DeviceScanner?.StartScan();
            }
            // FetchLocationChange is called only when the user is on the unlock-doors page and
            // isLocationSetting was set elsewhere.
            if (Device.RuntimePlatform == Device.iOS && App.NavPage.CurrentPage is ResidentUnlockDoorsPage && isLocationSetting)
            {
                (App.NavPage.CurrentPage as ResidentUnlockDoorsPage).FetchLocationChange();
            }
        }

        /// <summary>
        /// Pairs with the iOS StartScan in OnResume, so scanning on the home page runs only while
        /// the app is in the foreground. The null-conditional call does nothing if no scanner was
        /// resolved.
        /// </summary>
        protected override void OnSleep()
        {
            base.OnSleep();
            //When entering inside background mode it executes.
            if (Device.RuntimePlatform == Device.iOS && App.NavPage.CurrentPage is HomePage)
            {
                //Stop Scanning for iOS when the app goes to background on home page
                App.DeviceScanner?.StopScan();
            }
        }
    }

    
}
