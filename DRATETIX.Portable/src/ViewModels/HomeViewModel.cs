/*
 * Runs the home screen. The constructor builds the navigation commands, the door-open command, the
 * double-press exit on back and, on iOS, the toolbar badge and profile icon. Each time the page
 * appears, it first checks that the user's community or apartment still exists. If it does not,
 * the user is sent to a selection page. Otherwise it subscribes BleScanner_OnReaderChange to the
 * shared scanner, refreshes the subscription-dependent tile layout, starts the door-unlock scan
 * and, when needed, runs Initialize. Leaving the page, or any navigation command, calls StopScan,
 * which unsubscribes the handler. The next appearing must subscribe it again before scanning
 * restarts.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Extensions;
using DRATETIX.Entities.Response;
using DRATETIX.Entities;
using Newtonsoft.Json;
using DRATETIX.Portable.Helpers;
using static DRATETIX.Portable.Helpers.Utilities;
using DRATETIX.Entities.Request;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Models;
using DRATETIX;
using System.Timers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Views;
using FFImageLoading.Forms;
using System.Linq;
using FFImageLoading;
using System.IO;
using PCLStorage;
using Autofac;
using DRATETIX.Portable.CustomControls;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Each instance is bound to one page. The constructor casts that page to HomePage and
    /// dereferences it without a check, so a page of any other type makes the constructor fail
    /// partway. The failure is caught and logged.
    /// </summary>
    public class HomeViewModel : BaseViewModel
    {
        private HomePage homePage;
        /// <summary>
        /// Taken from App.DeviceScanner when that is set, otherwise resolved through
        /// DependencyService. Later methods use both this field and App.DeviceScanner directly.
        /// </summary>
        private IBleDeviceScanner bleScanner;
        /// <summary>
        /// False until the first appearing finishes. While it is false, appearing always runs the
        /// full initialization.
        /// </summary>
        private bool isInitialized = false;
        private BadgeToolbarItem badge;
        /// <summary>
        /// Time of the last back press that showed the exit toast. It starts at DateTime.MinValue,
        /// so the first press always shows the toast.
        /// </summary>
        private DateTime backTime;
        private IAppHelper appHelper;
        #region ILocation
        private ILocation locationdetails = null;
        /// <summary>
        /// Copy of the App.LstEnterpriseSubscription reference, taken at each appearing before
        /// Initialize runs. Initialize compares it with the list afterwards to decide whether the
        /// tile layout must be rebuilt.
        /// </summary>
        private List<EnterpriseSubscription> previousSubscription;
        /// <summary>
        /// checkSubs sets this and strRemote to a non-empty marker when the matching module is
        /// subscribed. GetUserSubsType only tests whether each one is empty.
        /// </summary>
        public string strService = string.Empty;
        public string strRemote;
        #endregion

        #region Commands

        public ICommand ManagePeoplePageCommand { get; }

        public ICommand AddRequestServiceCommand { get; }

        public ICommand ResidentUnlockDoorsCommand { get; }

        public ICommand ReportsCommand { get; }

        public ICommand AuditTourButtonCommand { get; }

        public ICommand AuditingButtonCommand { get; }

        public ICommand ChangeCommunity { get; }

        public ICommand NavigateToAccountCommand { get; }

        public ICommand NotificationCommand { get; }

        /// <summary>
        /// Takes the reader id as its parameter, converted with Convert.ToInt32. A value of zero
        /// means no reader is ready to open.
        /// </summary>
        public ICommand DoorOpenCommand { get; set; }

        #endregion

        #region Title Name
        /// <summary>
        /// MessagingCenter key under which the ProfileImageUrl setter sends the new image path on
        /// Android.
        /// </summary>
        public const string ProfileChangeMessageForAndroid = "ProfileChangeMessageForAndroid";

        #endregion

        public HomeViewModel(BaseContentPage page) : base(page)
        {
            try
            {
                bleScanner = App.DeviceScanner ?? DependencyService.Get<IBleDeviceScanner>();
                appHelper = DependencyService.Get<IAppHelper>();
                Title = "Home";
                homePage = CurrentPage as HomePage;
                // The back button is hidden; the hardware back press is instead handled by the
                // double-press handler wired below.
                NavigationPage.SetHasBackButton(page, false);
                // A stored local image name wins; without one, the bundled placeholder avatar is
                // shown.
                ProfileImageUrl = string.IsNullOrEmpty(App.appData.UserData.ProfileImageName) ? "ic_avatar_placeholder.png" : App.appData.UserData.ProfileImageName;

                // Every navigation command calls StopScan before pushing, so the scanner is
                // stopped, disconnected and unsubscribed while another page is on top.
                // CurrentPageOnAppearing subscribes and starts it again on return.
                ManagePeoplePageCommand = new BlockingCommand(this, async () =>
                {
                    StopScan();
                    await Application.Current.MainPage.Navigation.PushAsync(new ManagePeoplePage());
                });

                AddRequestServiceCommand = new BlockingCommand(this, async () =>
                {
                    StopScan();
                    await Application.Current.MainPage.Navigation.PushAsync(new AddRequestServicePage(null));
                });

                ResidentUnlockDoorsCommand = new BlockingCommand(this, async () =>
                {
                    StopScan();
                    await Application.Current.MainPage.Navigation.PushAsync(new ResidentUnlockDoorsPage());
                });

                ReportsCommand = new BlockingCommand(this, async () =>
                {
                    StopScan();
                    await Application.Current.MainPage.Navigation.PushAsync(new ReportsPage());
                });

                AuditTourButtonCommand = new BlockingCommand(this, async () =>
                {
                    StopScan();
                    await Application.Current.MainPage.Navigation.PushAsync(new AuditTourPage());
                });

                // BleScanner_OnReaderChange sets ReaderId to a nonzero value only in the FastScan
                // state. A parameter taken from ReaderId is therefore zero in every other state,
                // and the tap returns early.
                DoorOpenCommand = new BlockingCommand(this, (rid) =>
                {
                    int readerId = Convert.ToInt32(rid);
                    if (readerId == 0)
                        return;
                    // Offline, the network alert is shown and Connect is never called.
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        Xamarin.Forms.Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                        return;
                    }

                    bleScanner.Connect(readerId);

                    // Clearing ReaderId right after Connect means a parameter taken from ReaderId
                    // is zero on the next tap until the scanner reports FastScan again. Example:
                    // FastScan with Id 17, tap passes 17, Connect(17) runs, ReaderId becomes 0.
                    ReaderId = 0;

                });

                // Initial tile look before any reader event: grey, fully opaque, locked icon.
                DoorColor = (Color)Application.Current.Resources["GreyishBrown"];
                ColorOpacity = 1;
                LockImage = "DRATETIX.Portable.Images.ic_lock.svg";

                ChangeCommunity = new BlockingCommand(this, async () =>
                {
                    StopScan();
                    // Property managers pick among communities (true), residents among apartments (false).
                    // Any other user type leaves the value null and goes to the combined community
                    // and apartment page. The same mapping is used when the registered community
                    // no longer exists.
                    bool? isProperty = null;
                    switch (App.appData.UserData.UserType)
                    {
                        case UserType.PropertyManager:
                            isProperty = true;
                            break;
                        case UserType.Resident:
                            isProperty = false;
                            break;
                        default:
                            break;
                    }

                    // A null value means a user type other than manager or resident, which goes to
                    // the combined page. Otherwise Convert.ToBoolean unwraps the chosen flag.
                    if (isProperty == null)
                        await Application.Current.MainPage.Navigation.PushAsync(new CommunityAppartmentPage());
                    else
                        await Application.Current.MainPage.Navigation.PushAsync(new SelectCommunitiesPage(Convert.ToBoolean(isProperty)));
                });

                NavigateToAccountCommand = new BlockingCommand(this, async () =>
                {
                    StopScan();
                    await Application.Current.MainPage.Navigation.PushAsync(new AccountPage());
                });
                // The push is posted to the main thread and not awaited here, so the command
                // returns before navigation completes.
                NotificationCommand = new BlockingCommand(this, () =>
                {
                    StopScan();
                    Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.Navigation.PushAsync(new NotificationPage()));
                });

                // Two back presses within 3000 ms close the app. Example: a press at t=0 shows the
                // toast and records 0. A press at t=2.5 s finds 0+3 s not earlier than now, so
                // CloseApp runs. A press at t=4 s would instead show the toast again and restart
                // the window.
                this.homePage.objBackButton.BackButtonPressed += (object sender, EventArgs e) =>
                {
                    if (backTime.AddMilliseconds(3000) < DateTime.Now)
                    {
                        backTime = DateTime.Now;
                        appHelper.ShowToastMessage(ConstantMessages.CloseMessage, 3000);
                    }
                    else
                    {
                        appHelper.CloseApp();
                    }
                };


                // A badge object exists on every platform, so the Android MessagingCenter send in
                // NotificationCount always has a sender. On iOS it is replaced by a configured
                // item.
                badge = new BadgeToolbarItem();
                if (Device.RuntimePlatform == Device.iOS)
                {
                    badge = new BadgeToolbarItem
                    {
                        Icon = "icNotification"
                    };
                    // The badge value follows NotificationCount through binding, and tapping it
                    // runs NotificationCommand.
                    badge.BindingContext = this;
                    badge.SetBinding(BadgeToolbarItem.BadgeValueProperty, "NotificationCount");
                    badge.Command = NotificationCommand;

                    // The icon's image and corner radius are bound to ProfileImageUrl and
                    // ProfileRadius, so SaveProfileImage's updates reach the toolbar without
                    // rebuilding it.
                    var profileIcon = new CircleIconToolbarItem()
                    {
                        Width = 24,
                        Height = 24,
                        Icon = ProfileImageUrl
                    };
                    profileIcon.BindingContext = this;
                    profileIcon.Command = NavigateToAccountCommand;
                    profileIcon.SetBinding(CircleIconToolbarItem.CornerRadiusProperty, "ProfileRadius");
                    profileIcon.SetBinding(CircleIconToolbarItem.IconProperty, "ProfileImageUrl");

                    homePage.ToolbarItems.Add(badge);
                    homePage.ToolbarItems.Add(profileIcon);
                }

                // Managers see the community name at once. Other users are marked as residents.
                // Initialize may later overwrite ApartmentName for either.
                if (App.appData.UserData.IsPropertyManager)
                {
                    ApartmentName = App.appData.UserData.CommunityName;
                }
                else
                {
                    isResident = true;
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Geofence monitoring over the assigned reader communities starts only when
                    // the platform service is present.
                    if (App.GetGeoFence != null)
                        App.GetGeoFence.MoniterGeoFenceEntryExit(App.AssignedReadersCommunities);
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    // The platform service supplies the permission list and shows the request
                    // popup under the Main request code.
                    List<string> lstRequestPermissions = DependencyService.Get<IPermission>().DRATETIXPermission();
                    bool isAllPermissionsGranted = false;
                    DependencyService.Get<IPermission>().ShowPermissionPopup(PermissionRequestCode.Main, lstRequestPermissions, ref isAllPermissionsGranted, null);
                }

            }
            catch (Exception Ex)
            {
                // Any exception stops the remaining constructor setup. It is only logged, so the
                // view model exists with whatever was wired before the failure.
                LogWriter.WriteLog(LogType.Error, "HomeViewModel", "Error while loading HomePage", Ex);
            }
        }

        #region Properties

        private int profileRadius;
        /// <summary>
        /// Corner radius for the iOS profile icon. It is set to 10 on initialization and to 9 after
        /// a profile image is downloaded.
        /// </summary>
        public int ProfileRadius
        {
            get { return profileRadius; }
            set { SetProperty(ref profileRadius, value); }
        }

        private int notificationCount;
        public int NotificationCount
        {
            get { return notificationCount; }
            set
            {
                // On Android the badge is not bound here. The new count is sent through
                // MessagingCenter with the badge item as sender instead.
                SetProperty(ref notificationCount, value);
                if (Device.RuntimePlatform == Device.Android)
                {
                    MessagingCenter.Send(this.badge, "MenuItemBadgeValueChanged", this.notificationCount);
                }
            }

        }

        private bool headerVisible;
        public bool HeaderVisible
        {
            get { return headerVisible; }
            set { SetProperty(ref headerVisible, value); }
        }

        private int readerId;
        /// <summary>
        /// Nonzero only while the scanner reports FastScan, holding that reader's id. Every other
        /// state, and a door-open tap, reset it to 0.
        /// </summary>
        public int ReaderId
        {
            get { return readerId; }
            set { SetProperty(ref readerId, value); }
        }
        private bool doorEnable;
        /// <summary>
        /// True in the Presence and FastScan states, false otherwise.
        /// </summary>
        public bool DoorEnable
        {
            get { return doorEnable; }
            set { SetProperty(ref doorEnable, value); }
        }

        private double colorOpacity;
        public double ColorOpacity
        {
            get { return colorOpacity; }
            set { SetProperty(ref colorOpacity, value); }
        }

        private Color doorColor;
        public Color DoorColor
        {
            get { return doorColor; }
            set { SetProperty(ref doorColor, value); }
        }
        private bool lockVisible;
        public bool LockVisible
        {
            get { return lockVisible; }
            set { SetProperty(ref lockVisible, value); }
        }
        private bool pgBarVisible;
        public bool PGBarVisible
        {
            get { return pgBarVisible; }
            set { SetProperty(ref pgBarVisible, value); }
        }
        private double progressValue;
        public double ProgressValue
        {
            get { return progressValue; }
            set { SetProperty(ref progressValue, value); }
        }

        private string profileImageUrl;
        public string ProfileImageUrl
        {
            get
            {
                return profileImageUrl;
            }
            set
            {
                // On Android the new path is also broadcast under ProfileChangeMessageForAndroid,
                // because the toolbar binding is set up only on iOS.
                SetProperty(ref profileImageUrl, value);
                if (Device.RuntimePlatform == Device.Android)
                {
                    MessagingCenter.Send(this, ProfileChangeMessageForAndroid, this.profileImageUrl);
                }
            }
        }

        private string apartmentName;
        public string ApartmentName
        {
            get
            {
                return apartmentName;
            }
            set
            {
                SetProperty(ref apartmentName, value);
            }
        }

        private string readerDescription;
        public string ReaderDescription
        {
            get
            {
                return readerDescription;
            }
            set
            {
                SetProperty(ref readerDescription, value);
            }
        }

        private string errorDescription;
        public string ErrorDescription
        {
            get
            {
                return errorDescription;
            }
            set
            {
                SetProperty(ref errorDescription, value);
            }
        }

        public string NotificationImage
        {
            get
            {
                return "DRATETIX.Portable.Images.ic_notification.svg";
            }
        }

        string lockImage;
        public string LockImage
        {
            get { return lockImage; }
            set { SetProperty(ref lockImage, value); }
        }

        /// <summary>
        /// Set through binding only; nothing in this class assigns it.
        /// </summary>
        BLEReaderDetails readerToDisplayOnTile;
        public BLEReaderDetails ReaderToDisplayOnTile
        {
            get { return readerToDisplayOnTile; }
            set { SetProperty(ref readerToDisplayOnTile, value); }
        }

        /// <summary>
        /// Reads the live user data on each get and raises no change notification, so bindings see
        /// a new value only when re-evaluated.
        /// </summary>
        public bool IsPropertyManager
        {
            get { return App.appData.UserData.IsPropertyManager; }
        }

        bool isResident;
        public bool IsResident
        {
            get { return isResident; }
            set { SetProperty(ref isResident, value); }
        }

        private int rowNo;
        public int RowNo
        {
            get { return rowNo; }
            set { SetProperty(ref rowNo, value); }
        }

        /// <summary>
        /// Fixed tile captions; the tiles themselves are shown or hidden by
        /// HomePage.UiAccordingToSubscription.
        /// </summary>
        public string FirstTileText
        {
            get
            {
                return "MY VISITORS";
            }
        }

        public string SecondTileText
        {
            get
            {
                return "REQUEST SERVICE";
            }
        }

        public string ThirdTileText
        {
            get
            {
                return "REMOTE UNLOCK";
            }
        }

        public string AuditTourTileText
        {
            get
            {
                return "CONFIGURE LOCK";
            }
        }

        public string ForthTileText
        {
            get
            {
                return "VIEW REPORTS";
            }
        }

        public string FirstTileIcon
        {
            get
            {
                return "DRATETIX.Portable.Images.ic_myvisitors.svg";
            }
        }

        /// <summary>
        /// Residents see the service icon on the second tile, and property managers the
        /// door-management icon.
        /// </summary>
        public string SecondTileIcon
        {
            get
            {
                if (!App.appData.UserData.IsPropertyManager)
                {
                    return "DRATETIX.Portable.Images.ic_services.svg";
                }

                return "DRATETIX.Portable.Images.ic_manage_door.svg";
            }
        }

        public string ThirdTileIcon
        {
            get
            {
                return "DRATETIX.Portable.Images.ic_door.svg";
            }
        }

        public string TourAuditTileIcon
        {
            get
            {
                return "DRATETIX.Portable.Images.ic_audit_tour.svg";
            }
        }

        public string ForthTileIcon
        {
            get
            {
                return "DRATETIX.Portable.Images.ic_report.svg";
            }
        }

        public string DropDownIcon
        {
            get
            {
                return "DRATETIX.Portable.Images.ic_dropdown.svg";
            }
        }

        private bool isServReqEnabled;

        public bool IsServReqEnabled
        {
            get { return isServReqEnabled; }
            set { SetProperty(ref isServReqEnabled, value); }
        }

        private bool isRemoteEnabled;

        public bool IsRemoteEnabled
        {
            get { return isRemoteEnabled; }
            set { SetProperty(ref isRemoteEnabled, value); }
        }

        private int colspanMP;

        public int ColspanMP
        {
            get { return colspanMP; }
            set { SetProperty(ref colspanMP, value); }
        }

        private int colspanRemUnlock;

        public int ColspanRemUnlock
        {
            get { return colspanRemUnlock; }
            set { SetProperty(ref colspanRemUnlock, value); }
        }

        private int rowReports;

        public int RowReports
        {
            get { return rowReports; }
            set { SetProperty(ref rowReports, value); }
        }

        private int colReports;

        public int ColReports
        {
            get { return colReports; }
            set { SetProperty(ref colReports, value); }
        }

        private int colspanReports;

        public int ColspanReports
        {
            get { return colspanReports; }
            set { SetProperty(ref colspanReports, value); }
        }

        /// <summary>
        /// Shown while the tile layout is being computed. UpdateUI keeps it equal to the negation
        /// of IsDataLoaded.
        /// </summary>
        private bool isRingVisible;
        public bool IsRingVisible
        {
            get { return isRingVisible; }
            set { SetProperty(ref isRingVisible, value); }
        }
        private bool isDataLoaded;
        public bool IsDataLoaded
        {
            get { return isDataLoaded; }
            set { SetProperty(ref isDataLoaded, value); }
        }

        /// <summary>
        /// Order matters. The handler is subscribed before the synthetic reader event and before
        /// StartScan, so the first real scanner event already reaches this view model.
        /// Initialization runs after scanning starts.
        /// </summary>
        protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            try
            {
                // Removing the stored delegate before storing and adding this one keeps the stored
                // delegate subscribed only once across repeated appearings. It also covers another
                // view model that used the same scanner.
                if (bleScanner != null)
                {
                    if (bleScanner.ReaderChangedDelegate != null)
                        bleScanner.OnReaderChange -= bleScanner.ReaderChangedDelegate;
                    bleScanner.ReaderChangedDelegate = BleScanner_OnReaderChange;
                    bleScanner.OnReaderChange += bleScanner.ReaderChangedDelegate;
                }

                // When the registered community or apartment no longer exists, the alert names
                // "Appartment" if ApartmentId > 0 and "Community" otherwise. The user then goes to
                // the same selection page ChangeCommunity would pick, and scanning is never
                // started.
                if(!App.appData.IsCommuniytyOrApartmentRegistered)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, string.Format(ConstantMessages.YourCommunityOrApartmentNotExist, (App.appData.UserData.ApartmentId > 0 ? "Appartment" : "Community")), ConstantMessages.Ok);
                  
                    bool? isProperty = null;
                    switch (App.appData.UserData.UserType)
                    {
                        case UserType.PropertyManager:
                            isProperty = true;
                            break;
                        case UserType.Resident:
                            isProperty = false;
                            break;
                        default:
                            break;
                    }


                    // The stack is copied into a new list first, because RemovePage changes
                    // NavigationStack while it is being enumerated.
                    foreach (Page item in new List<Page>(Application.Current.MainPage.Navigation.NavigationStack))
                    {
                        if (item is HomePage == false)
                            Application.Current.MainPage.Navigation.RemovePage(item);
                    }

                    if (isProperty == null)
                        await Application.Current.MainPage.Navigation.PushAsync(new CommunityAppartmentPage());
                    else
                        await Application.Current.MainPage.Navigation.PushAsync(new SelectCommunitiesPage(Convert.ToBoolean(isProperty)));

                    // Removing this page after the push leaves the selection page alone on the
                    // stack. Example: [Home, Account] becomes [Home], then [Home, Select], then
                    // [Select].
                    Application.Current.MainPage.Navigation.RemovePage(CurrentPage);
                    return;
                }

                // A synthetic event with status None paints the tile as Bluetooth-off or
                // out-of-range before the scanner reports anything.
                BleScanner_OnReaderChange(new DoorDetails() { IsBluetoothOn = bleScanner.BluetoothStatus(), Status = ActionType.None });
                // Snapshot taken before Initialize can refresh the list, so a module change made
                // during initialization is detected there.
                previousSubscription = App.LstEnterpriseSubscription;
                this.UpdateUI();

                App.appData.SelectedReaderId = 0;

                // The scanner is switched to door-unlock mode and enabled before StartScan runs on
                // a thread-pool task.
                App.DeviceScanner.BleModule = BleModule.DoorUnlock;
                App.DeviceScanner.IsEnabled = true;

                Task.Run(async () =>
               {
                   App.DeviceScanner.StartScan();
               });

                var devInfo = DependencyService.Get<IDeviceInfo>().GetDeviceInfo();
                var res = DependencyService.Get<IAppVersion>().CompareVersion(devInfo.AppVersion, App.appData?.UserData?.CurrentAppVersion);

                // Full initialization runs on the first appearing, when the whitelist was last
                // updated more than 24 hours ago, or when CompareVersion returns true. Example:
                // WhiteListUpdateDate 08:00 one day plus 24 hours is 08:00 the next day, so an
                // appearing at 09:00 that day initializes.
                if ((!isInitialized || App.appData.WhiteListUpdateDate.AddHours(24) < DateTime.Now) || res == true)
                {
                    // Initialize's Task is not awaited by UpdateUIwithIntialization, so the
                    // profile image and notification count steps below run while readers are still
                    // being fetched.
                    UpdateUIwithIntialization();
                }
                await SaveProfileImage();
                // Assigning the count triggers the Android badge message through the property
                // setter.
                NotificationCount = App.appData.NotificationCount;
                isInitialized = true;

                GetCommunity();
            }
            catch (Exception Ex)
            {
                LogWriter.WriteLog(LogType.Error, "CurrentPageOnAppearing", "Error while loading HomePage", Ex);
            }
        }

        /// <summary>
        /// Sets the profile radius and starts Initialize, discarding its Task.
        /// </summary>
        private void UpdateUIwithIntialization()
        {
            ProfileRadius = 10;
            Initialize();
        }

        /// <summary>
        /// Computes the subscription type and hands it, with the manager flag, to HomePage, which
        /// shows or hides the tiles. Every step is synchronous, so the loading ring is switched on
        /// and off within this one call.
        /// </summary>
        private void UpdateUI()
        {
            IsDataLoaded = false;
            IsRingVisible = !IsDataLoaded;
            int type = GetUserSubsType();
            homePage.UiAccordingToSubscription(App.appData.UserData.IsPropertyManager, type);
            IsDataLoaded = true;
            IsRingVisible = !IsDataLoaded;



        }

        /// <summary>
        /// Returns null when no assigned community list exists or none matches the user's
        /// CommunityId.
        /// </summary>
        private Community GetCommunity()
        {
            List<Community> lstAssignedCommunity = App.AssignedReadersCommunities;

            if (lstAssignedCommunity == null)
                return null;

            return lstAssignedCommunity.FirstOrDefault(x => x.CommunityID == App.appData?.UserData.CommunityId);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Builds the header name, refreshes authorized readers, then rebuilds the tile layout only
        /// if the subscribed modules changed since the snapshot taken on appearing.
        /// </summary>
        private async Task Initialize()
        {

            // Example: community "Oak" and apartment "12B" give "Oak(12B)". If both are blank,
            // ApartmentName keeps its previous value.
            if (!string.IsNullOrWhiteSpace(App.appData.UserData.CommunityName) && !string.IsNullOrWhiteSpace(App.appData.UserData.ApartmentName))
            {
                ApartmentName = $"{App.appData.UserData.CommunityName}({App.appData.UserData.ApartmentName})";
            }
            else if (!string.IsNullOrWhiteSpace(App.appData.UserData.CommunityName))
            {
                ApartmentName = App.appData.UserData.CommunityName;
            }
            else if (!string.IsNullOrWhiteSpace(App.appData.UserData.ApartmentName))
            {
                ApartmentName = App.appData.UserData.ApartmentName;
            }
            await GetAuthorizedReader();

            // Both lists null means nothing to compare and no rebuild. Exactly one null counts as
            // a change and falls to the final UpdateUI.
            if (previousSubscription == null && App.LstEnterpriseSubscription == null)
                return;
            else if (previousSubscription != null && App.LstEnterpriseSubscription != null)
            {
                // Except compares module ids as sets, so order and duplicates are ignored.
                // Example: {1,2} against {2,1} is unchanged, while {1,2} against {1,3} rebuilds.
                var previousIDs = previousSubscription.Select(x => x.ModuleId);
                var currentIDs = App.LstEnterpriseSubscription.Select(x => x.ModuleId);
                var subscriptionsChanged = previousIDs.Except(currentIDs).Any() || currentIDs.Except(previousIDs).Any();
                if (subscriptionsChanged)
                {
                    UpdateUI();
                }
            }
            else
                UpdateUI();

        }

        /// <summary>
        /// Maps one scanner report onto the door tile's color, lock icon, progress bar, texts and
        /// ReaderId. Bluetooth being off overrides any status. A status not listed in the switch
        /// leaves every property as it was.
        /// </summary>
        private async void BleScanner_OnReaderChange(DoorDetails doorDetails)
        {
            try
            {
                if (bleScanner == null) return;
                // With Bluetooth off, the tile shows the Bluetooth icon with a prompt, and tapping
                // is disabled.
                if (!doorDetails.IsBluetoothOn)
                {
                    DoorEnable = false;
                    LockVisible = true;
                    PGBarVisible = false;
                    DoorColor = (Color)Application.Current.Resources["TileBluetooth"];
                    ErrorDescription = ConstantMessages.TurnOnBluetooth;
                    LockImage = "DRATETIX.Portable.Images.ic_bluetooth.svg";
                    ReaderId = 0;
                    ReaderDescription = ConstantMessages.BluetoothOff;
                }
                else
                {
                    switch (doorDetails.Status)
                    {
                        // Out of range: the tile is disabled and its icon hidden, with no reader
                        // id.
                        case ActionType.None:
                            // Door is out of range

                            DoorColor = (Color)Application.Current.Resources["TileBluetooth"];
                            ColorOpacity = 1;
                            LockVisible = DoorEnable = PGBarVisible = false;
                            ErrorDescription = string.Empty;
                            ReaderId = 0;
                            ReaderDescription = ConstantMessages.DoorOutOfRange;

                            break;
                        // A reader is present but not yet ready. The tile is enabled with the lock
                        // icon, but ReaderId stays 0, so a door-open tap using it returns early.
                        case ActionType.Presence:

                            ReaderDescription = doorDetails.Description;
                            LockVisible = DoorEnable = true;
                            DoorColor = (Color)Application.Current.Resources["GreyishBrown"];
                            ColorOpacity = 1;
                            PGBarVisible = false;
                            ErrorDescription = string.Empty;
                            ReaderId = 0;
                            LockImage = "DRATETIX.Portable.Images.ic_lock.svg";

                            break;
                        // The only state that exposes a reader id, which makes a door-open tap
                        // actually connect.
                        case ActionType.FastScan:

                            // Door is open for opening

                            DoorColor = (Color)Application.Current.Resources["BlueDoor"];
                            LockVisible = DoorEnable = true;
                            ColorOpacity = 1;
                            PGBarVisible = false;
                            ReaderDescription = doorDetails.Description;
                            LockImage = "DRATETIX.Portable.Images.ic_lock.svg";
                            ErrorDescription = string.Empty;
                            ReaderId = doorDetails.Id;
                            break;
                        // Both the opened and characteristics-written reports show the green
                        // unlocked tile, disabled so it cannot be tapped again.
                        case ActionType.DoorOpened:
                        case ActionType.CharacteristicsWritten:

                            // Door is Open
                            DoorColor = (Color)Application.Current.Resources["GreenDoor"];
                            DoorEnable = false;
                            LockVisible = true;
                            PGBarVisible = false;
                            ColorOpacity = 1;
                            ReaderDescription = doorDetails.Description;
                            ErrorDescription = string.Empty;
                            ReaderId = 0;
                            LockImage = "DRATETIX.Portable.Images.ic_unlock.svg";
                            break;

                        // While unlocking is in progress, the lock icon is swapped for a progress
                        // bar fed from doorDetails.ProgressValue, and tapping is disabled.
                        case ActionType.DoorProcessing:

                            // Door is Processing
                            DoorColor = (Color)Application.Current.Resources["BlueDoor"];
                            DoorEnable = false;
                            LockVisible = false;
                            PGBarVisible = true;
                            ColorOpacity = 1;
                            ReaderDescription = doorDetails.Description;
                            ProgressValue = doorDetails.ProgressValue;
                            LockImage = "DRATETIX.Portable.Images.ic_lock.svg";
                            ErrorDescription = string.Empty;
                            ReaderId = 0;
                            break;
                    }
                }
            }
            catch (Exception Ex)
            {
                LogWriter.WriteLog(LogType.Error, "BleScanner_OnReaderChange", "Error on reader change", Ex);
            }
        }

        /// <summary>
        /// Stops scanning and location updates before the base class handles disappearing, so no
        /// reader events arrive while another page is shown.
        /// </summary>
        protected override void CurrentPageOnDisappearing(object sender, EventArgs eventArgs)
        {
            StopScan();

            if (locationdetails != null)
                locationdetails.StopLocationUpdate();
            base.CurrentPageOnDisappearing(sender, eventArgs);
        }

        /// <summary>
        /// Does nothing unless the field's scanner is enabled. It clears
        /// App.DeviceScanner.IsEnabled, stops, disconnects and detaches the stored delegate. When
        /// both references are the same scanner, a second call is a no-op.
        /// </summary>
        private void StopScan()
        {
            if (bleScanner != null && bleScanner.IsEnabled)
            {
                App.DeviceScanner.IsEnabled = false;
                bleScanner.StopScan();
                bleScanner.Disconnect();
                if (bleScanner.ReaderChangedDelegate != null) bleScanner.OnReaderChange -= bleScanner.ReaderChangedDelegate;
            }
        }

        /// <summary>
        /// Downloads the profile image only when online, with no local image name stored but a
        /// remote URL present. The bytes go to profileImage.png in local storage, the app data is
        /// persisted with the new path, and the bound image and radius are updated.
        /// </summary>
        private async Task SaveProfileImage()
        {
            try
            {
                //Profile image download and assigning path to use in container
                if (CrossConnectivity.Current.IsConnected && string.IsNullOrEmpty(App.appData.UserData.ProfileImageName) && !string.IsNullOrEmpty(App.appData.UserData.ProfileImageUrl))
                {
                    byte[] imageData = await ImageUtility.DownloadImageAsync(new Uri(App.appData.UserData.ProfileImageUrl));
                    // A null download changes nothing, so the next appearing tries again.
                    if (imageData != null)
                    {
                        IFolder rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
                        // save file
                        App.appData.UserData.ProfileImageName = Path.Combine(rootFolder.Path, "profileImage.png");
                        File.WriteAllBytes(App.appData.UserData.ProfileImageName, imageData);
                        await StorageHelper.Write(App.appData, "");
                        ProfileImageUrl = App.appData.UserData.ProfileImageName;
                        ProfileRadius = 9;
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    ProfileImageUrl = string.IsNullOrEmpty(App.appData.UserData.ProfileImageName) ? "ic_avatar_placeholder.png" : App.appData.UserData.ProfileImageName;
                }
            }
            catch (Exception Ex)
            {
                // Failures in download, file write or persistence are only logged, and the
                // previous image stays.
                LogWriter.WriteLog(LogType.Error, "SaveProfileImage", "Error while saving profile image", Ex);
            }
        }

        /// <summary>
        /// Fetches authorized readers through ICommunitySelectionManager resolved from the Autofac
        /// container. It returns early when offline, and also after the token check, whatever its
        /// result. The response is not stored here.
        /// </summary>
        private async Task GetAuthorizedReader()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                    return;

                var authorizeReaders = await App.ApplicationContainer.Resolve<ICommunitySelectionManager>().GetAuthorizeReader();

                if (!GenericUtilities<AuthorizeReaderResponse>.IsValidToken(authorizeReaders))
                    return;
            }
            catch (Exception Ex)
            {
                // On failure the loading ring is hidden before logging.
                IsRingVisible = false;
                LogWriter.WriteLog(LogType.Error, "GetAuthorizedReader", "Error while getting authorize reader", Ex);
            }
        }
        /// <summary>
        /// Encodes the subscriptions as 0 for neither module, 1 for remote unlock only, 2 for
        /// service request only and 3 for both. The four branches cover every combination, so -1 is
        /// never returned.
        /// </summary>
        private int GetUserSubsType()
        {
            checkSubs();

            if ((string.IsNullOrEmpty(strRemote) && string.IsNullOrEmpty(strService)))
            {
                return 0;

            }
            else if (!string.IsNullOrEmpty(strRemote) && string.IsNullOrEmpty(strService))
            {
                return 1;

            }
            else if (string.IsNullOrEmpty(strRemote) && !string.IsNullOrEmpty(strService))
            {
                return 2;

            }
            else if (!string.IsNullOrEmpty(strRemote) && !string.IsNullOrEmpty(strService))
            {
                return 3;

            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Resets both markers, then sets strRemote when either remote-unlock module name is
        /// present and strService when the resident service request module is present. Names are
        /// compared case-insensitively. A null subscription list leaves both empty, which gives
        /// type 0.
        /// </summary>
        private void checkSubs()
        {
            strRemote = string.Empty;
            strService = string.Empty;
            if (App.LstEnterpriseSubscription != null)
            {
                if (App.LstEnterpriseSubscription.Exists(x => x.ModuleName.Equals("Remote Unlock (geo-fence)", StringComparison.OrdinalIgnoreCase)) ||
                    App.LstEnterpriseSubscription.Exists(x => x.ModuleName.Equals("Remote Unlock (no geo-fence)", StringComparison.OrdinalIgnoreCase)))
                {
                    strRemote = "remote";
                }
            }

            if (App.LstEnterpriseSubscription != null)
            {
                if (App.LstEnterpriseSubscription.Exists(x => x.ModuleName.Equals("Resident Service Request", StringComparison.OrdinalIgnoreCase)))
                {
                    strService = "service";
                }
            }
        }
        #endregion
    }
}
