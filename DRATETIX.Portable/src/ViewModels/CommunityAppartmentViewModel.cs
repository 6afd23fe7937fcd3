/*
 * Shows the two entry choices, community or apartment, and moves the user on to the home page or
 * to a selection page. Both commands run NavigateToHome: a user not yet registered who has exactly
 * one entry of the chosen kind gets it selected directly by SetCommunity or SetApartment, and
 * every other case opens SelectCommunitiesPage. A selection rewrites the shared
 * App.appData.UserData, security token, virtual card and registered flag. It also clears the
 * service history and reader lists, persists everything with StorageHelper.Write and only then
 * pushes HomePage. An apartment not yet cached in RegisterApartments is registered through the
 * service, and the result is added to that cache for later selections.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Portable.Extensions;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using System.Collections.Generic;
using DRATETIX.Entities.Request;
using DRATETIX.Entities;
using System.Linq;
using static DRATETIX.Portable.Helpers.Utilities;
using DRATETIX.Entities.Response;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Page view model that reads and mutates the global App.appData, so its effects outlive the
    /// page.
    /// </summary>
    public class CommunityAppartmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved once from the Autofac container in the constructor; here it is used only for
        /// apartment registration.
        /// </summary>
        private readonly ICommunitySelectionManager _CommunityRequest;

        /// <summary>
        /// Plain property with no change notification, so the view sees only the value set in the
        /// constructor: 10 by default and 1 on iOS.
        /// </summary>
        public double CommunityApartmentRowSpacing { get; set; }
        public CommunityAppartmentViewModel(BaseContentPage page) : base(page)
        {
            Title = "Community & Apartment";
            _CommunityRequest = App.ApplicationContainer.Resolve<ICommunitySelectionManager>();
            CommunityApartmentRowSpacing = 10;
            if (Device.RuntimePlatform == Device.iOS)
            {
                CommunityApartmentRowSpacing = 1;
            }
        }


        /// <summary>
        /// Embedded resource path of the arrow image; the description texts below carry explicit
        /// line breaks.
        /// </summary>
        public string ArrowIcon => "DRATETIX.Portable.Images.ic_arrow.svg";

        public string CommTxtHeader => "COMMUNITY";

        public string CommTxtDesc => "See access activity for your\napartment";

        public string AppartTxtHeader => "APARTMENT";

        public string AppartTxtDesc => "Review list of active keys associated\nwith your apartment";


        /// <summary>
        /// A new BlockingCommand is built on every read of the property; true selects the community
        /// path.
        /// </summary>
        public ICommand CommunityCommand => new BlockingCommand(this, async () =>
        {
            await NavigateToHome(true);
        });

        /// <summary>
        /// false selects the apartment path.
        /// </summary>
        public ICommand ApartmentCommand => new BlockingCommand(this, async () =>
        {
            await NavigateToHome(false);
        });

        /// <summary>
        /// Example: an unregistered user with one community who taps Community goes straight to
        /// SetCommunity, and with two communities gets the selection page; a registered user always
        /// gets the selection page.
        /// </summary>
        private async Task NavigateToHome(bool isCommunity)
        {
            if (!App.appData.IsCommuniytyOrApartmentRegistered)
            {
                // The loading mask stays up across the awaited selection or navigation and is
                // hidden once it completes; an exception inside is logged and hides it too.
                UserDialogs.Instance.ShowLoading(string.Empty, MaskType.Black);
                try
                {
                    // Only a count of exactly one takes the shortcut; zero or several entries fall
                    // through to the selection page.
                    if (isCommunity && App.appData.CommunityList.Count == 1)
                    {
                        await SetCommunity();
                    }
                    else if (!isCommunity && App.appData.ApartmentList.Count == 1)
                    {
                        await SetApartment();
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new SelectCommunitiesPage(isCommunity));
                    }
                }
                catch (Exception ex)
                {
                    // The exception is only logged: no dialog is shown, the user stays on this
                    // page, and the mask is still hidden below because that call sits after the
                    // catch.
                    LogWriter.WriteLog(LogType.Error, nameof(NavigateToHome), "Error while selecting the community or apartment", ex);
                }
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                // Registered users skip the loading mask entirely.
                await Application.Current.MainPage.Navigation.PushAsync(new SelectCommunitiesPage(isCommunity));
            }
        }

        /// <summary>
        /// Switches the user into the property manager role for the only listed community, copying
        /// identity from PropertyManagerDetails.
        /// </summary>
        private async Task SetCommunity()
        {
            var selectedCommunity = App.appData.CommunityList[0];
            var user = App.appData.UserData;
            var propertyManager = App.appData.PropertyManagerDetails;
            // Returns without navigating when either record is missing; the caller still hides the
            // mask.
            if (user == null || propertyManager == null)
            {
                return;
            }
            // Selecting the community already active changes nothing stored and just opens
            // HomePage.
            if (user.CommunityId == selectedCommunity.CommunityID)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                return;
            }

            // user is the same object as App.appData.UserData, so these writes change the shared
            // record directly.
            user.EnterpriseId = propertyManager.EnterpriseId;
            user.ExternalNumber = propertyManager.ExternalNumber;
            user.CommunityNumber = propertyManager.CommunityNumber;
            user.CardId = propertyManager.CardId;
            user.ProfileImageUrl = propertyManager.ProfileImageUrl;
            user.CardHolderId = propertyManager.CardHolderId;
            user.FirstName = propertyManager.FirstName;
            user.LastName = propertyManager.LastName;
            // Reads the names through App.appData.UserData, which is this same object, so it joins
            // the names assigned just above.
            user.UserName = $"{App.appData.UserData.FirstName} {App.appData.UserData.LastName}";
            user.CommunityId = selectedCommunity.CommunityID;
            user.CommunityName = selectedCommunity.CommunityAddress;
            // Overwrites the CommunityNumber copied from the property manager with the selected
            // community's number.
            user.CommunityNumber = selectedCommunity.CommunityNumber;
            // Community mode clears the apartment, using an empty name and id 0, and flags the
            // user as property manager.
            user.ApartmentName = string.Empty;
            user.ApartmentId = 0;
            user.IsPropertyManager = true;
            user.UserAddress = selectedCommunity.CommunityAddress;
            // Service history and glimpse permission belong to the previous selection, so they are
            // reset before saving.
            App.appData.ServiceHistoryList = new List<RequestServiceEx>();
            App.appData.IsGlimpsePermission = false;
            App.appData.UserData = user;
            App.appData.VirtualCard = propertyManager.VirtualCard;
            App.appData.IsCommuniytyOrApartmentRegistered = true;
            App.appData.SecurityToken = propertyManager.SecurityToken;
            // App data is saved first; the emptied reader list is then saved separately under the
            // key "BLEReaderDetails".
            await StorageHelper.Write(App.appData);
            App.BLEReaderDetails = new List<BLEReaderDetails>();
            App.GlimpseReaderDetails = new List<GlimpseData>();
            await StorageHelper.Write(App.BLEReaderDetails, "BLEReaderDetails");
            var dService = App.ApplicationContainer.Resolve<ICommunitySelectionManager>();
            if (App.BLEReaderDetails == null || !App.BLEReaderDetails.Any())
            {
                // If the reader authorization response fails IsValidToken, the method returns
                // without navigating, although the new selection is already saved.
                var authorizeReaderResponse = await dService.GetAuthorizeReader();
                if (!GenericUtilities<AuthorizeReaderResponse>.IsValidToken(authorizeReaderResponse))
                {
                    return;
                }
            }
            await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
        }

        /// <summary>
        /// Three paths: the same apartment just opens HomePage, an apartment found in
        /// RegisterApartments is restored from that cache without network, and any other apartment
        /// is registered with the server.
        /// </summary>
        private async Task SetApartment()
        {
            var selectedApartment = App.appData.ApartmentList[0];
            // UserData is null-checked only here; both later branches dereference it.
            if (App.appData.UserData != null && App.appData.UserData.ApartmentId == selectedApartment.ApartmentId)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                return;
            }

            if (App.appData.RegisterApartments != null && App.appData.RegisterApartments.Any(x => x.ApartmentId == selectedApartment.ApartmentId))
            {
                // The first cached registration with the matching ApartmentId is used.
                var selectedRegisterApartment = App.appData.RegisterApartments.FirstOrDefault(x => x.ApartmentId == selectedApartment.ApartmentId);
                if (selectedRegisterApartment != null)
                {
                    if (selectedRegisterApartment == null || selectedRegisterApartment.CardholderDetails == null)
                    {
                        return;
                    }
                    var user = App.appData.UserData;
                    var cardHolder = selectedRegisterApartment.CardholderDetails;
                    // When CardDetails is null, ExternalNumber and CardId keep the values from the
                    // previous selection.
                    var cardDetails = selectedRegisterApartment.CardDetails;
                    user.EnterpriseId = cardHolder.EnterpriseId;
                    user.CommunityNumber = cardHolder.CommunityNumber;
                    user.ProfileImageUrl = cardHolder.ProfileImageUrl;
                    user.CardHolderId = cardHolder.CardHolderId;
                    user.FirstName = cardHolder.FirstName;
                    user.LastName = cardHolder.LastName;
                    user.ResidentType = cardHolder.ResidentType;
                    user.UserName = $"{user.FirstName} {user.LastName}";
                    if (cardDetails != null)
                    {
                        user.ExternalNumber = cardDetails.ExternalNumber;
                        user.CardId = cardDetails.CardId;
                    }
                    // Community fields come from the selected list entry; the apartment id comes
                    // from the cached registration, which equals it by the match above.
                    user.CommunityId = selectedApartment.CommunityId;
                    user.CommunityName = selectedApartment.CommunityName;
                    user.ApartmentId = selectedRegisterApartment.ApartmentId;
                    user.ApartmentName = selectedApartment.ApartmentName;
                    user.IsPropertyManager = false;
                    // Example: community "Oak Park" and apartment "12B" give "Oak Park(12B)".
                    user.UserAddress = $"{selectedApartment.CommunityName}({selectedApartment.ApartmentName})";
                    App.appData.UserData = user;

                    App.appData.IsCommuniytyOrApartmentRegistered = true;
                    // Token and virtual card are restored from the cached registration, so no
                    // request is needed.
                    App.appData.SecurityToken = selectedRegisterApartment.SecurityToken;
                    App.appData.VirtualCard = selectedRegisterApartment.VirtualCard;
                    App.appData.ServiceHistoryList = new List<RequestServiceEx>();
                    App.appData.IsGlimpsePermission = false;
                    await StorageHelper.Write(App.appData);
                    App.BLEReaderDetails = new List<BLEReaderDetails>();
                    App.GlimpseReaderDetails = new List<GlimpseData>();
                    await StorageHelper.Write(App.BLEReaderDetails, "BLEReaderDetails");
                    await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                }
            }
            else
            {
                // Device info is collected through DependencyService only the first time and saved
                // at once, so later registrations reuse it.
                var deviceInfo = App.appData.DeviceInfo;
                if (deviceInfo == null)
                {
                    deviceInfo = DependencyService.Get<DRATETIX.Portable.Interfaces.IDeviceInfo>().GetDeviceInfo();
                    App.appData.DeviceInfo = deviceInfo;
                    await StorageHelper.Write(App.appData);
                }
                // Both DeviceBuildId and DeviceOs are filled from DeviceOSVersion; the PIN and
                // user type are sent as strings.
                var registerUserRequest = new RegisterUserRequest()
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


                var request = new RegisterNewApartmentRequest()
                {
                    ApartmentCardHolderId = selectedApartment.CardHolderId,
                    UserDetails = registerUserRequest
                };
                // While offline nothing happens: no message and no navigation, and the caller
                // hides the mask.
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    // Item1 is the success flag and Item3 the registration payload; Item2 is not
                    // read here.
                    var response = await _CommunityRequest.RegisterNewApartment(request);
                    // A failed call or a null payload ends the method silently.
                    if (response.Item1 && response.Item3 != null)
                    {


                        var user = App.appData.UserData;
                        var cardHolder = response.Item3.CardholderDetails;
                        var cardDetails = response.Item3.CardDetails;
                        user.EnterpriseId = cardHolder.EnterpriseId;
                        user.CommunityNumber = cardHolder.CommunityNumber;
                        // As in the cached path, a missing CardDetails leaves the old card values
                        // on the user.
                        if (cardDetails != null)
                        {
                            user.ExternalNumber = response.Item3.CardDetails.ExternalNumber;
                            user.CardId = response.Item3.CardDetails.CardId;
                        }
                        user.ProfileImageUrl = cardHolder.ProfileImageUrl;
                        user.CardHolderId = cardHolder.CardHolderId;
                        user.FirstName = cardHolder.FirstName;
                        user.LastName = cardHolder.LastName;
                        user.UserName = $"{user.FirstName} {user.LastName}";
                        user.CommunityId = selectedApartment.CommunityId;
                        user.CommunityName = selectedApartment.CommunityName;
                        user.ApartmentId = selectedApartment.ApartmentId;
                        user.ApartmentName = selectedApartment.ApartmentName;
                        user.IsPropertyManager = false;
                        user.UserAddress = $"{selectedApartment.CommunityName}({selectedApartment.ApartmentName})";
                        user.ResidentType = cardHolder.ResidentType;
                        // DeviceOSVersion is stored on appData only on this path.
                        App.appData.DeviceOSVersion = deviceInfo.DeviceOSVersion;
                        App.appData.UserData = user;

                        App.appData.VirtualCard = response.Item3.VirtualCard;
                        App.appData.IsCommuniytyOrApartmentRegistered = true;
                        App.appData.SecurityToken = response.Item3.SecurityToken;

                        // The cache list is created on first use.
                        if (App.appData.RegisterApartments == null)
                        {
                            App.appData.RegisterApartments = new List<RegisterApartments>();
                        }

                        // Caching a copy of the registration lets the next selection of this
                        // apartment take the offline cached path; missing card details are stored
                        // as an empty string and 0.
                        App.appData.RegisterApartments.Add(new RegisterApartments
                        {
                            CardholderDetails = new CardholderDetails
                            {
                                EnterpriseId = cardHolder.EnterpriseId,
                                CommunityNumber = cardHolder.CommunityNumber,
                                ProfileImageUrl = cardHolder.ProfileImageUrl,
                                CardHolderId = cardHolder.CardHolderId,
                                FirstName = cardHolder.FirstName,
                                LastName = cardHolder.LastName,
                                ResidentType = cardHolder.ResidentType,
                            },
                            CardDetails = new CardDetails
                            {
                                ExternalNumber = cardDetails != null ? cardDetails.ExternalNumber : string.Empty,
                                CardId = cardDetails != null ? cardDetails.CardId : 0
                            },
                            VirtualCard = response.Item3.VirtualCard,
                            CommunityId = selectedApartment.CommunityId,
                            CommunityName = selectedApartment.CommunityName,
                            ApartmentId = selectedApartment.ApartmentId,
                            ApartmentName = selectedApartment.ApartmentName,
                            SecurityToken = response.Item3.SecurityToken
                        });
                        App.appData.IsGlimpsePermission = false;
                        App.appData.ServiceHistoryList = new List<RequestServiceEx>();
                        // Same save order as the other paths: app data first, then the emptied
                        // reader list, then navigation.
                        await StorageHelper.Write(App.appData);
                        App.BLEReaderDetails = new List<BLEReaderDetails>();
                        App.GlimpseReaderDetails = new List<GlimpseData>();
                        await StorageHelper.Write(App.BLEReaderDetails, "BLEReaderDetails");
                        await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
                    }
                }
            }
        }
    }
}
