/*
 * Drives a picker that lists communities or apartments, lets the user filter them by text, and
 * switches the app's active identity to the chosen entry. Each time the page appears,
 * LoadCommunities fetches both lists from the server when no community or apartment is registered
 * or a refresh is forced. It caches them in App.appData and persists that object; otherwise it
 * shows the cached lists. Every change to SearchedText re-filters the cached lists.
 * SelectCommunity and SelectApartment rewrite App.appData's user record, token and virtual card,
 * empty the reader caches, request reader authorization when no BLE readers are cached, and then
 * push HomePage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using Xamarin.Forms;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Extensions;
using DRATETIX.Portable.Helpers;
using static DRATETIX.Portable.Helpers.Utilities;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Plugin.Connectivity;
using DRATETIX.Portable.Interfaces;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// The constructor's flag fixes which list the search and the page work on; IsCommunity and
    /// IsApartment are set as opposites and no other code in this class changes them.
    /// </summary>
    public class SelectCommunityViewModel : BaseViewModel
    {
        /// <summary>
        /// Runs from the SearchedText setter on every change. An empty or null query restores the
        /// full cached lists. Otherwise only the list for the current mode is replaced by a
        /// substring match in which both sides are upper-cased, so "oak" matches "12 Oak Street".
        /// Entries with a null address are dropped from the result.
        /// </summary>
        public void SearchCommandExecute()
        {
            if (SearchedText == "" || SearchedText == null)
            {
                ListFromLocal();
                return;
            }

            if (isCommunity)
            {
                // Filtering starts from the cached list each time, so deleting characters widens
                // the list again.
                CommunityList = App.appData.CommunityList.Where(x => x.CommunityAddress != null && x.CommunityAddress.ToUpper().Contains(SearchedText.ToUpper())).ToList();
            }
            else if (isApartment)
            {
                // Apartment mode matches on ApartmentName with the same upper-case comparison and
                // leaves the community list as it was.
                ApartmentList = App.appData.ApartmentList.Where(x => x.ApartmentName != null && x.ApartmentName.ToUpper().Contains(SearchedText.ToUpper())).ToList();
            }
        }

        public string ArrowIcon
        {
            get
            {
                return "DRATETIX.Portable.Images.ic_arrow.svg";
            }
        }

        public string SearchedText
        {
            get
            {
                return searchedText;
            }
            set
            {
                // The field is stored before filtering because SearchCommandExecute reads
                // SearchedText; the filter therefore always sees the new text.
                SetProperty(ref searchedText, value);
                SearchCommandExecute();
            }
        }
        public IList<Community> CommunityList
        {
            get
            {
                return communityList;
            }
            set
            {
                // A null assignment keeps the previous list but still raises the change
                // notification, so a null cache entry never blanks what the view shows.
                if (value != null)
                {
                    SetProperty(ref communityList, value);
                }
                OnPropertyChanged(nameof(CommunityList));
            }
        }
        public IList<ApartmentDetails> ApartmentList
        {
            get
            {
                return apartmentList;
            }
            set
            {
                if (value != null)
                {
                    // Same rule as CommunityList: null is ignored and the notification is raised
                    // either way.
                    SetProperty(ref apartmentList, value);
                }
                OnPropertyChanged(nameof(ApartmentList));
            }
        }
        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                SetProperty(ref isRefreshing, value);
                // Notification is raised explicitly after SetProperty; IsCommunity and IsApartment
                // follow the same pattern.
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        public bool IsCommunity
        {
            get
            {
                return isCommunity;
            }
            set
            {
                SetProperty(ref isCommunity, value);
                OnPropertyChanged(nameof(IsCommunity));
            }
        }
        public bool IsApartment
        {
            get
            {
                return isApartment;
            }
            set
            {
                SetProperty(ref isApartment, value);
                OnPropertyChanged(nameof(IsApartment));
            }
        }
        /// <summary>
        /// Resolves the selection manager from the Autofac container once, for loading and
        /// apartment registration. It then sets the two mode flags as opposites and picks the title
        /// from the mode.
        /// </summary>
        public SelectCommunityViewModel(BaseContentPage page, bool isCommunity) : base(page)
        {
            _CommunityRequest = App.ApplicationContainer.Resolve<ICommunitySelectionManager>();
            this.IsCommunity = isCommunity;
            this.IsApartment = !isCommunity;
            Title = (isCommunity ? "Select Community" : "Select Apartment");
        }
        /// <summary>
        /// Loads without forcing a refresh each time the page appears, so a registered user sees
        /// cached lists and no server call is made. LoadCommunities catches its own exceptions, so
        /// none escape this async void handler.
        /// </summary>
        protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            base.CurrentPageOnAppearing(sender, eventArgs);
            await LoadCommunities(false);
        }
        /// <summary>
        /// Fills both lists from the server when the app has no registered community or apartment
        /// or isRefresh is true, and from App.appData otherwise. Offline, it shows a network alert
        /// and leaves the lists untouched. A failed or empty response also leaves the lists and the
        /// cache unchanged. Any exception is dropped after the loading overlay is hidden.
        /// </summary>
        async Task LoadCommunities(bool isRefresh)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(string.Empty, MaskType.Black);
                if (CrossConnectivity.Current.IsConnected)
                {
                    // For example, a registered user opening the page gets the cached lists, while
                    // pull-to-refresh passes true and fetches anyway.
                    if ((!App.appData.IsCommuniytyOrApartmentRegistered) || isRefresh)
                    {
                        // A refresh keeps the untitled overlay; RefreshListCommand has already set
                        // IsRefreshing.
                        if (isRefresh == false)
                        {
                            UserDialogs.Instance.ShowLoading("Loading");
                        }

                        var propertyManagerDetails = App.appData.PropertyManagerDetails;

                        // The property manager's security token authenticates the fetch. If
                        // PropertyManagerDetails is null here, the resulting exception ends the
                        // load in the catch block.
                        var response = await _CommunityRequest.GetCommunityAppartments(propertyManagerDetails.SecurityToken);
                        if (response.IsSuccess && response.getApartmentsCommunityResponse != null)
                        {
                            // The same list instances go into App.appData and the bound
                            // properties, so later filtering works on the fresh server data.
                            CommunityList = App.appData.CommunityList = response.getApartmentsCommunityResponse.CommunityList;
                            ApartmentList = App.appData.ApartmentList = response.getApartmentsCommunityResponse.ApartmentList;

                            // Looks up the apartment whose id equals the property manager's
                            // InstId. When that apartment is also in the saved registrations, its
                            // current names and community id are copied into the saved record, so
                            // the record follows renames on the server.
                            var apartment = App.appData.ApartmentList.FirstOrDefault(x => x.ApartmentId == propertyManagerDetails.InstId);
                            var registeredApartment = App.appData.RegisterApartments?.FirstOrDefault(x => x.ApartmentId == propertyManagerDetails.InstId);
                            if (apartment != null && registeredApartment != null)
                            {
                                registeredApartment.ApartmentName = apartment.ApartmentName;
                                registeredApartment.CommunityId = apartment.CommunityId;
                                registeredApartment.CommunityName = apartment.CommunityName;
                            }

                            // Only profile fields from the response overwrite the cached property
                            // manager record; its security token, card and virtual card are kept.
                            var propertyMgr = response.getApartmentsCommunityResponse.PropertyManagerDetails;
                            if (response.getApartmentsCommunityResponse.PropertyManagerDetails != null)
                            {
                                propertyManagerDetails.CardHolderId = propertyMgr.CardHolderId;
                                propertyManagerDetails.EmailId = propertyMgr.EmailId;
                                propertyManagerDetails.FirstName = propertyMgr.FirstName;
                                propertyManagerDetails.LastName = propertyMgr.LastName;
                                propertyManagerDetails.MobileNumber = propertyMgr.MobileNumber;
                                propertyManagerDetails.ProfileImageUrl = propertyMgr.ProfileImageUrl;
                            }

                            // Persists the lists and updated records before the membership check,
                            // so they stay saved whatever that check finds.
                            await StorageHelper.Write(App.appData);


                            // Checks that the user's current selection still exists on the server:
                            // the apartment when ApartmentId is positive, otherwise the community.
                            // If it is gone, the registered flag is cleared and saved, so the next
                            // appearance fetches again instead of reading the cache.
                            if (App.appData.UserData.ApartmentId > 0)
                            {
                                var isMemberPresentInApartmentList = App.appData.ApartmentList.Exists(x => x.ApartmentId == App.appData.UserData.ApartmentId);
                                if (!isMemberPresentInApartmentList)
                                {
                                    App.appData.IsCommuniytyOrApartmentRegistered = false;
                                    await StorageHelper.Write(App.appData);
                                }
                            }
                            else
                            {
                                var isMemberPresentInCommunityList = App.appData.CommunityList.Exists(x => x.CommunityID == App.appData.UserData.CommunityId);
                                if (!isMemberPresentInCommunityList)
                                {
                                    App.appData.IsCommuniytyOrApartmentRegistered = false;
                                    await StorageHelper.Write(App.appData);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Registered and not refreshing: the cached lists are shown, and null
                        // cache entries keep the current lists because the setters skip null.
                        CommunityList = App.appData.CommunityList;
                        ApartmentList = App.appData.ApartmentList;
                    }
                }
                else
                {
                    // Offline, the alert is awaited before the overlay is hidden, and the lists
                    // keep whatever they held.
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                    UserDialogs.Instance.HideLoading();
                }
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception)
            {
                // Errors from the fetch or from storage are dropped; the overlay is hidden and the
                // lists keep their last values.
                UserDialogs.Instance.HideLoading();
            }
            UserDialogs.Instance.HideLoading();
        }

        public ICommand RefreshListCommand
        {
            get
            {
                // Each read of the property builds a new command. IsRefreshing brackets a forced
                // reload, so the list's refresh indicator stops once LoadCommunities returns,
                // including after a dropped error.
                return new BlockingCommand(this, async () =>
                {
                    IsRefreshing = true;
                    await LoadCommunities(true);
                    IsRefreshing = false;
                });
            }
        }
        /// <summary>
        /// Makes the chosen community the active identity, with the user acting as its property
        /// manager. The command parameter must be a Community. The command returns without any
        /// change when either the user record or the property manager record is missing.
        /// </summary>
        public ICommand SelectCommunity
        {
            get
            {
                return new BlockingCommand(this, async (object obj) =>
                {
                    Community selectedCommunity = (Community)obj;
                    ICommunitySelectionManager communityRequest = App.ApplicationContainer.Resolve<ICommunitySelectionManager>();
                    var userData = App.appData.UserData;
                    var propertyManagerDetails = App.appData.PropertyManagerDetails;
                    if (userData == null || propertyManagerDetails == null)
                    {
                        return;
                    }
                    // Re-selecting the current community as property manager only drops any
                    // apartment choice and skips rebuilding the user from the property manager record.
                    if (userData.CommunityId == selectedCommunity.CommunityID && userData.IsPropertyManager)
                    {
                        userData.ApartmentName = string.Empty;
                        userData.ApartmentId = 0;
                        userData.IsPropertyManager = true;
                        // Saved before the reader check, so the cleared apartment persists even if
                        // authorization fails and navigation is skipped.
                        await StorageHelper.Write(App.appData);
                       

                        if (App.BLEReaderDetails == null || !App.BLEReaderDetails.Any()) //Checks for BLE readers
                        {
                            // With no cached BLE readers, reader authorization is requested; an
                            // invalid token stops the command here and the page stays open.
                            if (!GenericUtilities<AuthorizeReaderResponse>.IsValidToken(await communityRequest.GetAuthorizeReader()))
                            {
                                return;
                            }
                        }
                        await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                        return;
                    }
                    // A different community, or the current one left from a resident apartment: the
                    // user record is rebuilt from the property manager's card and identity data, and
                    // the apartment fields are cleared.
                    userData.EnterpriseId = propertyManagerDetails.EnterpriseId;
                    userData.ExternalNumber = propertyManagerDetails.ExternalNumber;
                    userData.CardId = propertyManagerDetails.CardId;
                    userData.ProfileImageUrl = propertyManagerDetails.ProfileImageUrl;
                    userData.CardHolderId = propertyManagerDetails.CardHolderId;
                    userData.FirstName = propertyManagerDetails.FirstName;
                    userData.LastName = propertyManagerDetails.LastName;
                    // UserName reads the first and last names just copied, because userData is the
                    // same object as App.appData.UserData; "Ann" and "Lee" give "Ann Lee".
                    userData.UserName = string.Format("{0} {1}", App.appData.UserData.FirstName, App.appData.UserData.LastName);
                    userData.CommunityId = selectedCommunity.CommunityID;
                    // The community address serves as both the community name and the user's
                    // address.
                    userData.CommunityName = selectedCommunity.CommunityAddress;
                    userData.CommunityNumber = selectedCommunity.CommunityNumber;
                    userData.ApartmentName = string.Empty;
                    userData.ApartmentId = 0;
                    userData.IsPropertyManager = true;
                    userData.UserAddress = selectedCommunity.CommunityAddress;
                    // The cached service history is emptied whenever the identity is rebuilt here.
                    App.appData.ServiceHistoryList = new List<RequestServiceEx>();

                    App.appData.UserData = userData;
                    // The active virtual card and SecurityToken are switched to the property
                    // manager's, and the registered flag is set so later appearances use the
                    // cache.
                    App.appData.VirtualCard = propertyManagerDetails.VirtualCard;
                    App.appData.IsCommuniytyOrApartmentRegistered = true;
                    App.appData.SecurityToken = propertyManagerDetails.SecurityToken;

                    await StorageHelper.Write(App.appData);

                    // Reader caches from the previous identity are replaced by empty lists. The
                    // empty BLE list is saved under the "BLEReaderDetails" key, while the Glimpse
                    // list is only reset in memory.
                    App.BLEReaderDetails = new List<BLEReaderDetails>();
                    App.GlimpseReaderDetails = new List<GlimpseData>();
                    await StorageHelper.Write(App.BLEReaderDetails, "BLEReaderDetails");
                    

                    // With the BLE cache just emptied, this leads to a new reader authorization
                    // request before HomePage is pushed.
                    if (App.BLEReaderDetails == null || !App.BLEReaderDetails.Any()) //Checks for BLE readers
                    {
                        if (!GenericUtilities<AuthorizeReaderResponse>.IsValidToken(await communityRequest.GetAuthorizeReader()))
                        {
                            return;
                        }
                    }
                    await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                });
            }
        }
        /// <summary>
        /// Switches the active identity to a resident of the chosen apartment; the command
        /// parameter must be an ApartmentDetails. Re-selecting the current apartment only checks
        /// reader authorization and navigates. An apartment not yet in RegisterApartments is
        /// registered on the server. One already there is restored from its saved record without a
        /// server call.
        /// </summary>
        public ICommand SelectApartment
        {
            get
            {
                return new BlockingCommand(this, async (object obj) =>
                {
                    ApartmentDetails selectedApartment = (ApartmentDetails)obj;
                    ICommunitySelectionManager communityRequest = App.ApplicationContainer.Resolve<ICommunitySelectionManager>();
                    var userData = App.appData.UserData;
                    if (userData.ApartmentId == selectedApartment.ApartmentId)
                    {
                        if (App.BLEReaderDetails == null || !App.BLEReaderDetails.Any()) //Checks for BLE readers
                        {
                            if (!GenericUtilities<AuthorizeReaderResponse>.IsValidToken(await communityRequest.GetAuthorizeReader()))
                            {
                                return;
                            }
                        }
                        await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                        return;
                    }
                    // The overlay stays up through registration or restoration and is hidden at
                    // the end or before each early return.
                    UserDialogs.Instance.ShowLoading("Loading", MaskType.Black);
                    // Registration is needed when no apartments are saved yet or none of them has
                    // this ApartmentId.
                    if (App.appData.RegisterApartments == null || !App.appData.RegisterApartments.Any(x => x.ApartmentId == selectedApartment.ApartmentId))
                    {
                        var deviceInfo = App.appData.DeviceInfo;
                        // Device details are taken from the platform service only when none are
                        // cached, then persisted, so later registrations reuse
                        // App.appData.DeviceInfo.
                        if (deviceInfo == null)
                        {
                           
                            deviceInfo = DependencyService.Get<IDeviceInfo>().GetDeviceInfo();
                            App.appData.DeviceInfo = deviceInfo;
                            await StorageHelper.Write(App.appData);
                        }

                        // DeviceOSVersion fills both the build id and the OS field, and the user
                        // type and PIN are sent as strings.
                        var registerUserRequest = new RegisterUserRequest
                        {
                            AppVersion = deviceInfo.AppVersion,
                            DeviceBuildId = deviceInfo.DeviceOSVersion,
                            DeviceManufacturer = deviceInfo.Manufacturer,
                            DeviceModel = deviceInfo.Model,
                            DeviceRegistrationID = App.appData.DeviceRegistrationId,
                            DeviceOs = deviceInfo.DeviceOSVersion,
                            IsAppStoreBuild = deviceInfo.IsPrductionBuild,
                            EmailId = App.appData.UserData.Email,
                            MobileNumber = App.appData.UserData.UserPhoneNo,
                            UserType = App.appData.UserData.UserType.ToString(),
                            NewPin = App.appData.UserData.UserPIN.ToString()
                        };

                        // The server identifies the apartment by its card holder id; the user and
                        // device details are attached.
                        var registerApartmentRequest = new RegisterNewApartmentRequest
                        {
                            ApartmentCardHolderId = selectedApartment.CardHolderId,
                            UserDetails = registerUserRequest
                        };

                        // Offline, nothing is registered and no alert is shown; the command only
                        // hides the overlay at the end.
                        if (CrossConnectivity.Current.IsConnected)
                        {
                            var (isSuccess, message, registerResponse) = await _CommunityRequest.RegisterNewApartment(registerApartmentRequest);

                            // On failure, the user record is left unchanged and no navigation
                            // happens.
                            if (isSuccess && registerResponse != null)
                            {
                                var cardholderInfo = registerResponse.CardholderDetails;
                                var cardInformation = registerResponse.CardDetails;
                                userData.EnterpriseId = cardholderInfo.EnterpriseId;
                                userData.CommunityNumber = cardholderInfo.CommunityNumber;
                                // Without card details, the user keeps the previous ExternalNumber
                                // and CardId, while the saved record below stores an empty string
                                // and 0.
                                if (cardInformation != null)
                                {
                                    userData.ExternalNumber = registerResponse.CardDetails.ExternalNumber;
                                    userData.CardId = registerResponse.CardDetails.CardId;
                                }
                                userData.ProfileImageUrl = cardholderInfo.ProfileImageUrl;
                                userData.CardHolderId = cardholderInfo.CardHolderId;
                                userData.FirstName = cardholderInfo.FirstName;
                                userData.LastName = cardholderInfo.LastName;
                                userData.UserName = string.Format("{0} {1}", userData.FirstName, userData.LastName); ;
                                userData.CommunityId = selectedApartment.CommunityId;
                                userData.CommunityName = selectedApartment.CommunityName;
                                userData.ApartmentId = selectedApartment.ApartmentId;
                                userData.ApartmentName = selectedApartment.ApartmentName;
                                userData.IsPropertyManager = false;
                                // The address is the community followed by the apartment in
                                // parentheses: "Maple Court" and "4B" give "Maple Court(4B)".
                                userData.UserAddress = string.Format("{0}({1})", selectedApartment.CommunityName, selectedApartment.ApartmentName);
                                userData.ResidentType = cardholderInfo.ResidentType;

                                App.appData.DeviceOSVersion = deviceInfo.DeviceOSVersion;
                                App.appData.UserData = userData;
                                App.appData.VirtualCard = registerResponse.VirtualCard;
                                App.appData.IsCommuniytyOrApartmentRegistered = true;
                                // The apartment's token and virtual card from the response become
                                // the active ones.
                                App.appData.SecurityToken = registerResponse.SecurityToken;

                                if (App.appData.RegisterApartments == null)
                                {
                                    App.appData.RegisterApartments = new List<RegisterApartments>();
                                }
                                // Saving the registration lets the else branch restore this
                                // apartment later without calling the server.
                                App.appData.RegisterApartments.Add(new RegisterApartments
                                {
                                    CardholderDetails = new CardholderDetails
                                    {
                                        EnterpriseId = cardholderInfo.EnterpriseId,
                                        CommunityNumber = cardholderInfo.CommunityNumber,
                                        ProfileImageUrl = cardholderInfo.ProfileImageUrl,
                                        CardHolderId = cardholderInfo.CardHolderId,
                                        FirstName = cardholderInfo.FirstName,
                                        LastName = cardholderInfo.LastName,
                                        ResidentType = cardholderInfo.ResidentType
                                    },
                                    CardDetails = new CardDetails
                                    {
                                        ExternalNumber = (cardInformation != null) ? registerResponse.CardDetails.ExternalNumber : string.Empty,
                                        CardId = (cardInformation != null) ? registerResponse.CardDetails.CardId : 0
                                    },
                                    VirtualCard = registerResponse.VirtualCard,
                                    CommunityId = selectedApartment.CommunityId,
                                    CommunityName = selectedApartment.CommunityName,
                                    ApartmentId = selectedApartment.ApartmentId,
                                    ApartmentName = selectedApartment.ApartmentName,
                                    SecurityToken = registerResponse.SecurityToken
                                });
                                App.appData.ServiceHistoryList = new List<RequestServiceEx>();

                                await StorageHelper.Write(App.appData);

                                App.BLEReaderDetails = new List<BLEReaderDetails>();
                                App.GlimpseReaderDetails = new List<GlimpseData>();
                                await StorageHelper.Write(App.BLEReaderDetails, "BLEReaderDetails");
                                

                                if (App.BLEReaderDetails == null || !App.BLEReaderDetails.Any()) //Checks for BLE readers
                                {
                                    if (!GenericUtilities<AuthorizeReaderResponse>.IsValidToken(await communityRequest.GetAuthorizeReader()))
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        return;
                                    }
                                }
                                await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                            }
                        }
                    }
                    else
                    {
                        // Restores the identity from this apartment's saved registration; a record
                        // without cardholder details ends the command with only the overlay
                        // hidden.
                        var registeredApartment = App.appData.RegisterApartments.FirstOrDefault(x => x.ApartmentId == selectedApartment.ApartmentId);
                        if (registeredApartment != null)
                        {
                            if (registeredApartment == null || registeredApartment.CardholderDetails == null)
                            {
                                UserDialogs.Instance.HideLoading();
                                return;
                            }
                            var cardholderInfo = registeredApartment.CardholderDetails;
                            var cardInformation = registeredApartment.CardDetails;
                            userData.EnterpriseId = cardholderInfo.EnterpriseId;
                            userData.CommunityNumber = cardholderInfo.CommunityNumber;
                            userData.ProfileImageUrl = cardholderInfo.ProfileImageUrl;
                            userData.CardHolderId = cardholderInfo.CardHolderId;
                            userData.FirstName = cardholderInfo.FirstName;
                            userData.LastName = cardholderInfo.LastName;
                            userData.ResidentType = cardholderInfo.ResidentType;
                            userData.UserName = string.Format("{0} {1}", userData.FirstName, userData.LastName);
                            // Card fields are overwritten only when the saved record has card
                            // details; otherwise the user keeps the previous ones.
                            if (cardInformation != null)
                            {
                                userData.ExternalNumber = cardInformation.ExternalNumber;
                                userData.CardId = cardInformation.CardId;
                            }
                            userData.CommunityId = registeredApartment.CommunityId;
                            userData.CommunityName = registeredApartment.CommunityName;
                            userData.ApartmentId = registeredApartment.ApartmentId;
                            userData.ApartmentName = registeredApartment.ApartmentName;
                            userData.IsPropertyManager = false;
                            userData.UserAddress = string.Format("{0}({1})", registeredApartment.CommunityName, registeredApartment.ApartmentName);
                            App.appData.UserData = userData;
                            App.appData.IsCommuniytyOrApartmentRegistered = true;
                            // The token and virtual card saved at registration time become active
                            // again.
                            App.appData.SecurityToken = registeredApartment.SecurityToken;
                            App.appData.VirtualCard = registeredApartment.VirtualCard;
                            App.appData.ServiceHistoryList = new List<RequestServiceEx>();

                            await StorageHelper.Write(App.appData);

                            // As in the other paths, the reader caches are emptied and the BLE
                            // list saved, so reader authorization follows before navigation.
                            App.BLEReaderDetails = new List<BLEReaderDetails>();
                            App.GlimpseReaderDetails = new List<GlimpseData>();
                            await StorageHelper.Write(App.BLEReaderDetails, "BLEReaderDetails");
                            

                            if (App.BLEReaderDetails == null || !App.BLEReaderDetails.Any()) //Checks for BLE readers
                            {
                                if (!GenericUtilities<AuthorizeReaderResponse>.IsValidToken(await communityRequest.GetAuthorizeReader()))
                                {
                                    UserDialogs.Instance.HideLoading();
                                    return;
                                }
                            }
                            await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                        }
                    }
                    // Early returns hide the loading overlay themselves before leaving.
                    UserDialogs.Instance.HideLoading();
                });
            }
        }
        /// <summary>
        /// Puts back the unfiltered cached lists for an empty query; null cache entries leave the
        /// shown lists as they are.
        /// </summary>
        void ListFromLocal()
        {
            ApartmentList = App.appData.ApartmentList;
            CommunityList = App.appData.CommunityList;
        }

        string searchedText;
        IList<Community> communityList;
        IList<ApartmentDetails> apartmentList;
        bool isRefreshing;
        bool isCommunity;
        bool isApartment;
        /// <summary>
        /// Resolved once in the constructor and used for loading and registration; the commands
        /// resolve their own instance for reader authorization.
        /// </summary>
        readonly ICommunitySelectionManager _CommunityRequest;
    }
}
