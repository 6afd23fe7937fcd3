/*
 * Builds the list of doors a resident can unlock remotely, optionally limited to doors near the
 * user's current location, and filters that list by a search text. `Initialization` turns location
 * filtering on from the user's remote-geofence flag. On Android it then asks for location
 * permission and subscribes to location changes. Each time the page appears, `FetchLocationChange`
 * shows a loading dialog and then does one of three things: opens the location prompt, starts
 * location updates, or builds the list directly. Location fixes update the nearby building list
 * and rebuild the doors only when the set of nearby communities changes. `GetRemoteDoors` filters
 * `App.BLEReaderDetails`, turns the readers into `ResidentUnlockDoors` items, caches them on
 * `App.appData` as the source for searches, and persists that data in the background. The second
 * class is the bindable item for each door.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Views;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Class responsible for providing Binding context for view.
    /// </summary>
    public class ResidentUnlockDoorsViewModel : BaseViewModel
    {
        /// <summary>
        /// Location service from `DependencyService`. It is started when the page appears and
        /// stopped when it disappears, but only in geofence mode.
        /// </summary>
        private ILocation locationdetails;
        ICommunityLocation communityLocation;
        /// <summary>
        /// True only when the user's data enables remote geofencing. It decides both the flow in
        /// `FetchLocationChange` and the filter in `GetRemoteDoors`.
        /// </summary>
        private bool IsGeofence;
        /// <summary>
        /// Building or community numbers near the last location fix, refreshed on every fix. In
        /// geofence mode, `GetRemoteDoors` keeps only readers whose `CommunityNumber` appears here.
        /// </summary>
        public List<string> lstCommunityNumber;
        public List<BLEReaderDetails> bleReaderDetails;
        private bool hasPermission;
        /// <summary>
        /// The list the view shows. It is replaced as a whole by `GetRemoteDoors` and refilled in
        /// place by searches.
        /// </summary>
        public ObservableRangeCollection<ResidentUnlockDoors> residentUnlockDoors;
        public ObservableRangeCollection<ResidentUnlockDoors> ResidentUnlockDoors
        {
            get { return residentUnlockDoors; }
            set
            {
                SetProperty(ref residentUnlockDoors, value);
            }
        }

        string searchedText;
        /// <summary>
        /// Two-way search text. Every assignment runs the filter immediately, so typing re-filters
        /// on each change.
        /// </summary>
        public string SearchedText
        {
            get { return searchedText; }

            set
            {
                SetProperty(ref searchedText, value);
                SearchCommandExecute();
            }
        }

        /// <summary>
        /// Filters the cached full list in `App.appData.ResidentUnlockDoors`, not the currently
        /// shown list, so narrowing and widening a search both work from the complete set.
        /// </summary>
        public void SearchCommandExecute()
        {
            // Only null or empty counts as "no search". Whitespace-only text is searched
            // literally, so "  " matches only door names that contain two spaces.
            if (SearchedText == "" || SearchedText == null)
            {
                // Restores every cached door. With `?.`, nothing happens while the displayed
                // collection does not exist yet, before the first `GetRemoteDoors`.
                ResidentUnlockDoors?.ReplaceRange(App.appData.ResidentUnlockDoors);
                return;
            }
            // Both sides are upper-cased, so the match ignores case: "lob" matches "Main Lobby".
            // Doors without a name never match. If no cache exists, the list is emptied instead of
            // left unchanged.
            ResidentUnlockDoors?.ReplaceRange((App.appData?.ResidentUnlockDoors?.Where(a => a.DoorName != null && a.DoorName.ToUpper().Contains(SearchedText.ToUpper()))?.ToList()) ?? new List<ResidentUnlockDoors>());
        }

        /// <summary>
        /// Community numbers found near the previous location fix. It starts empty, so a first fix
        /// that finds no nearby community counts as unchanged and does not build the list.
        /// </summary>
        private List<int> communityNearUser = new List<int>();

        /// <summary>
        /// `Initialization` runs here, before the page appears. `Initialization` sets `IsGeofence`,
        /// which `FetchLocationChange` depends on.
        /// </summary>
        public ResidentUnlockDoorsViewModel(BaseContentPage page) : base(page)
        {
            Initialization();
        }

        /// <summary>
        /// Runs the same initialization without passing a page to the base class.
        /// </summary>
        public ResidentUnlockDoorsViewModel()
        {
            Initialization();
        }
        /// <summary>
        /// Every time the page appears, the door list is refreshed, either from location or
        /// directly.
        /// </summary>
        protected override void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            base.CurrentPageOnAppearing(sender, eventArgs);
            FetchLocationChange();
        }

        protected override void CurrentPageOnDisappearing(object sender, EventArgs eventArgs)
        {
            base.CurrentPageOnDisappearing(sender, eventArgs);
            // Stops location updates while the page is hidden, so no fixes rebuild the list off
            // screen. They restart on the next appearing. In non-geofence mode, or when
            // initialization ended early, the service is null or was never started.
            locationdetails?.StopLocationUpdate();
        }

        /// <summary>
        /// Decides how the door list is produced for this appearance of the page. It also owns the
        /// loading dialog that the other paths later hide.
        /// </summary>
        public void FetchLocationChange()
        {
            // Any exception is swallowed without logging.
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The loading dialog is hidden when the first location fix arrives, when the
                    // location prompt is opened, or inside GetRemoteDoors for non-geofenced users.
                    UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
                });
                // In geofence mode without location access, no list can be filtered, so the
                // loading dialog is hidden and the location prompt opens instead. Nothing is built
                // until the page appears again.
                if (!DependencyService.Get<IDeviceInfo>().CheckLocationAccess() && IsGeofence)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.HideLoading();
                    });
                    Utilities.OpenLocationPopUp();
                }
                else if (App.appData != null && IsGeofence)
                {
                    // Results arrive asynchronously through `Locationdetails_OnLocationChange`,
                    // which hides the loading dialog and may rebuild the list.
                    locationdetails?.StartLocationUpdate();
                }
                else if (App.appData != null)
                {
                    // Without geofencing the location is not needed, so the full list of assigned
                    // online doors is built straight away.
                    GetRemoteDoors();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Check whether location has been changed
        /// </summary>
        /// <param name="userLat">User latitude.</param>
        /// <param name="userLong">User longitude.</param>
        private bool IsLocationChanged(double userLat, double userLong)
        {
            // Asks the location helper which assigned reader communities are near the given
            // coordinates.
            List<int> communityFound = BleUtilities.GetCommunityIsnearUserCurrentLocaton(userLat, userLong, App.AssignedReadersCommunities, communityLocation);
            // `SequenceEqual` compares order as well as contents, so the same communities returned
            // in a different order count as a change and cause a rebuild.
            if (communityNearUser.SequenceEqual(communityFound))
                return false;
            // Remembered only when it differs, so repeated fixes inside the same area skip the
            // rebuild.
            communityNearUser = communityFound;
            return true;
        }
        /// <summary>
        /// Locationdetails the on location change.
        /// </summary>
        /// <param name="locationDetails">Location details.</param>
        private void Locationdetails_OnLocationChange(GeoFenceLocation locationDetails)
        {
            // Checks the location service field, not the incoming fix. The event only fires while
            // that service exists.
            if (locationdetails != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The first fix ends the loading state whether or not the list is rebuilt.
                    UserDialogs.Instance.HideLoading();

                });
                // Updated on every fix, before the change check, so `GetRemoteDoors` always
                // filters by the latest nearby buildings. The rebuild itself is triggered by the
                // community comparison below, which uses a different helper.
                lstCommunityNumber = BleUtilities.GetBldgIsnearUserCurrentLocaton(locationDetails.Latitude, locationDetails.Longitude, App.AssignedReadersCommunities, communityLocation);
                if (!IsLocationChanged(locationDetails.Latitude, locationDetails.Longitude))
                    return;
                // Runs on the location callback's thread. The UI work inside `GetRemoteDoors` is
                // limited to the marshalled `HideLoading` call and to replacing the bound
                // collection.
                GetRemoteDoors();
            }
        }
        /// <summary>
        /// Must run before the page appears. It sets the mode, permission state and services that
        /// `FetchLocationChange` and the location handler rely on.
        /// </summary>
        private void Initialization()
        {
            // `IsGeofence` is only ever set to true here. Otherwise it keeps its default of false.
            if (App.appData.UserData.IsRemoteGeoence)
                IsGeofence = true;
            if (Device.RuntimePlatform == Device.Android && IsGeofence)
            {
                // Request Permission for Fine Loaction Access
                List<string> permissionList = DependencyService.Get<IPermission>().DRATETIXLocationPermission();
                // The popup reports the result by writing `hasPermission` through `ref`. This view
                // model is passed in as the popup's last argument.
                DependencyService.Get<IPermission>().ShowPermissionPopup(PermissionRequestCode.RemoteUnlock, permissionList, ref hasPermission, this);
                // Without permission, initialization stops here. The location service, community
                // lookup, title, info icon and `lstCommunityNumber` are all left unset.
                if (!hasPermission)
                    return;
            }
            bleReaderDetails = new List<BLEReaderDetails>();
            // `DependencyService.Get` returns a shared instance by default, so every view model of
            // this type works with the same location service.
            locationdetails = DependencyService.Get<ILocation>();
            if (locationdetails != null && IsGeofence)
            {
                // Removing the handler before adding it keeps this instance subscribed at most
                // once, even if this code runs again.
                locationdetails.OnLocationChange -= Locationdetails_OnLocationChange;
                locationdetails.OnLocationChange += Locationdetails_OnLocationChange;
            }
            communityLocation = DependencyService.Get<ICommunityLocation>();

            Title = "Doors";
            InfoImageSource = "DRATETIX.Portable.Images.ic_info.svg";
            lstCommunityNumber = new List<string>();
        }

        /// <summary>
        /// Rebuilds the displayed list from the reader data that `App` holds. It then replaces the
        /// search cache and saves `App.appData`.
        /// </summary>
        private void GetRemoteDoors()
        {
            // Both modes keep only readers that are assigned and not offline. Geofence mode also
            // requires the reader's community number to be in the latest nearby list. For example,
            // with nearby list {"12"}, an assigned online reader in community "14" is dropped.
            bleReaderDetails = IsGeofence == false ? App.BLEReaderDetails?.Where(a => a.IsAssigned == true && a.IsOfflineReader == false)?.ToList() : App.BLEReaderDetails?.Where(a => lstCommunityNumber.Contains(a.CommunityNumber) && a.IsAssigned == true && a.IsOfflineReader == false)?.ToList();
            // Only the non-geofence path hides the loading dialog here. In geofence mode it was
            // already hidden when the location fix arrived.
            if(IsGeofence == false){
				Device.BeginInvokeOnMainThread(() =>
				{
					UserDialogs.Instance.HideLoading();
				});
            }

            // When `App` has no reader data, `?.` gives null, and both the shown list and the
            // cache are left as they were.
            if (bleReaderDetails == null)
                return;
            // A fresh collection is assigned through the property, which raises the change
            // notification so the view rebinds. Later searches refill this new instance.
            ResidentUnlockDoors = new ObservableRangeCollection<ResidentUnlockDoors>();
            foreach (var item in bleReaderDetails)
            {
                // Every door starts in the same locked appearance, whatever its actual state. Only
                // the name, reader id and designator come from the reader.
                ResidentUnlockDoors door = new ResidentUnlockDoors
                {
                    DoorName = item.Description,
                    DoorImage = "DRATETIX.Portable.Images.ic_lock.svg",
                    DoorLockUnlockMessage = "Locked",
                    DoorLockBackgroundColor = "#00aaef",
                    ReaderId = item.ReaderId,
                    ReaderDesignator = item.ReaderDesignator
                };
                ResidentUnlockDoors.Add(door);

            }

            // Copies the list into `App.appData`, where it becomes the unfiltered source that
            // `SearchCommandExecute` filters.
            App.appData.ResidentUnlockDoors = ResidentUnlockDoors.ToList();
            #pragma warning disable CS4014
            Task.Run(async () => await StorageHelper.Write(App.appData));
            #pragma warning restore CS4014
        }

        public string infoImageSource;
        /// <summary>
        /// Path of the embedded info icon, set once in `Initialization`.
        /// </summary>
        public string InfoImageSource
        {
            get { return infoImageSource; }
            set
            {
                SetProperty(ref infoImageSource, value);
            }
        }
        public ResidentUnlockDoors residentUnlockDoorsItem;
        public ResidentUnlockDoors ResidentUnlockDoorsItem
        {
            get
            {
                return residentUnlockDoorsItem = new ResidentUnlockDoors();
            }
            set
            {
                SetProperty(ref residentUnlockDoorsItem, value);
            }
        }
       
    }

    /// <summary>
    /// Class responsible for providing Binding context for view.
    /// </summary>
    public class ResidentUnlockDoors : BaseViewModel
    {
        /// <summary>
        /// Copied from the reader so an action on this row can identify the reader it targets.
        /// </summary>
        public string ReaderDesignator { get; set; }
        public int ReaderId { get; set; }
        /// <summary>
        /// The backing fields are public, but assigning them directly skips `SetProperty` and so
        /// raises no change notification. Updates must go through the properties.
        /// </summary>
        public string doorName;
        public string DoorName
        {
            get { return doorName; }
            set
            {
                SetProperty(ref doorName, value);
            }
        }
        /// <summary>
        /// The default status text shown before any unlock.
        /// </summary>
        public string doorLockUnlockMessage = "Locked";
        public string DoorLockUnlockMessage
        {
            get { return doorLockUnlockMessage; }
            set
            {
                SetProperty(ref doorLockUnlockMessage, value);
            }
        }
        /// <summary>
        /// False by default. Nothing in this view model sets it.
        /// </summary>
        public bool isDoorUnlocked;
        public bool IsDoorUnlocked
        {
            get { return isDoorUnlocked; }
            set
            {
                SetProperty(ref isDoorUnlocked, value);
            }
        }
        /// <summary>
        /// The default background colour, the same value `GetRemoteDoors` assigns.
        /// </summary>
        public string doorLockBackgroundColor = "#00aaef";
        public string DoorLockBackgroundColor
        {
            get { return doorLockBackgroundColor; }
            set
            {
                SetProperty(ref doorLockBackgroundColor, value);
            }
        }
        /// <summary>
        /// Embedded lock icon path, the same default `GetRemoteDoors` assigns.
        /// </summary>
        public string doorImage = "DRATETIX.Portable.Images.ic_lock.svg";
        public string DoorImage
        {
            get { return doorImage; }
            set
            {
                SetProperty(ref doorImage, value);
            }
        }
    }
}
