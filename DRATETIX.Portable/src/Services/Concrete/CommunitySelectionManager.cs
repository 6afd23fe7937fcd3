/*
 * Wraps the app's REST calls for community, apartment, reader and geofence data behind
 * ICommunitySelectionManager, and sends every request through one IRestClient taken from the
 * Autofac container. Each method turns a null reply into a failed ServiceResponse carrying
 * ConstantMessages.ExceptionMsg. GetAuthorizeReader and RegisterGeofenceEntryExit return null when
 * an exception is thrown. GetAuthorizeReader copies reader, resident, subscription and device
 * attribute data from the reply into the global App state and saves it through StorageHelper.
 * RegisterGeofenceEntryExit later reads App.AssignedReadersCommunities, which GetAuthorizeReader
 * fills.
 */
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DRATETIX.Portable.Services.Concrete
{
    public class CommunitySelectionManager : ICommunitySelectionManager
    {
        /// <summary>
        /// Every method shares this client, and its BaseUrl is set once in the constructor, so each
        /// call passes only a relative endpoint name.
        /// </summary>
        IRestClient _restClient;

        public CommunitySelectionManager()
        {
            // An IRestClient must be registered in App.ApplicationContainer before this manager is
            // constructed.
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
            _restClient.BaseUrl = "https://www.accessportal.example/DratetixAppApi/api/";
        }

        /// <summary>
        /// The token comes in as a parameter here, while the other methods read
        /// App.appData.SecurityToken at call time.
        /// </summary>
        public async Task<(bool IsSuccess, string Message, GetApartmentsCommunitiesResponse getApartmentsCommunityResponse)> GetCommunityAppartments(string securityToken)
        {
            string url = "GetApartmentsCommunities";
            ServiceResponse<GetApartmentsCommunitiesResponse> response;
            try
            {
                // The identity fields come from App.appData.UserData; if UserData is null, the
                // exception lands in the catch and yields the failure tuple.
                var request = new GetApartmentsCommunitiesRequest
                {
                    EmailId = App.appData.UserData.Email,
                    UserType = App.appData.UserData.UserType,
                    MobileNumber = App.appData.UserData.UserPhoneNo
                };
                response = await _restClient.PostAsync<GetApartmentsCommunitiesRequest, ServiceResponse<GetApartmentsCommunitiesResponse>>(url, request, securityToken);
                // A null reply becomes a failure, so the return below never dereferences null.
                if (response == null)
                {
                    response = new ServiceResponse<GetApartmentsCommunitiesResponse>
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                // Data is passed through exactly as received, so on a failed reply it is whatever
                // the server sent.
                return (response.IsSuccess, response.Message, response.Data);
            }
            catch (Exception)
            {
                // Any exception, including a network failure, becomes the same generic failure,
                // with Data left unset.
                response = new ServiceResponse<GetApartmentsCommunitiesResponse>
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
                return (response.IsSuccess, response.Message, response.Data);
            }
        }


        /// <summary>
        /// This follows the same null and exception handling as GetCommunityAppartments, but it
        /// uses the stored App.appData.SecurityToken.
        /// </summary>
        public async Task<(bool IsSuccess, string Message, RegisterUserResponse registerUserResponse)> RegisterNewApartment(RegisterNewApartmentRequest request)
        {
            string url = "RegisterNewApartment";
            ServiceResponse<RegisterUserResponse> response;
            try
            {
                response = await _restClient.PostAsync<RegisterNewApartmentRequest, ServiceResponse<RegisterUserResponse>>(url, request, App.appData.SecurityToken);
                if (response == null)
                {
                    response = new ServiceResponse<RegisterUserResponse>
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return (response.IsSuccess, response.Message, response.Data);
            }
            catch (Exception)
            {
                response = new ServiceResponse<RegisterUserResponse>
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
                return (response.IsSuccess, response.Message, response.Data);
            }
        }


        /// <summary>
        /// A null result means an exception was thrown, while a failed ServiceResponse means the
        /// reply was null or unsuccessful; App state is refreshed only on a successful reply that
        /// carries Data.
        /// </summary>
        public async Task<ServiceResponse<AuthorizeReaderResponse>> GetAuthorizeReader()
        {
            var deviceInfo = DependencyService.Get<IDeviceInfo>().GetDeviceInfo();
            string url = "AuthorizeReader";
            try
            {
                // This is true when no OS version is stored yet or the stored one differs,
                // ignoring case, from the current one. For example, stored "14.2" and current
                // "14.3" give true. The stored value is updated further down only on success, so a
                // failed call reports the change again next time.
                var isAppUpdates = string.IsNullOrEmpty(App.appData.DeviceOSVersion) || !App.appData.DeviceOSVersion.ToLower().Equals(deviceInfo.DeviceOSVersion.ToLower());

                var request = new AuthorizeReaderRequest
                {
                    DeviceModel = deviceInfo?.Model,
                    AppVersion = deviceInfo?.AppVersion,
                    DeviceManufacturer = deviceInfo?.Manufacturer,
                    DeviceOs = deviceInfo?.DeviceOSVersion,
                    IsPm = App.appData.UserData.IsPropertyManager,
                    IsAppUpdated = isAppUpdates
                };

                var response = await _restClient.PostAsync<AuthorizeReaderRequest, ServiceResponse<AuthorizeReaderResponse>>(url, request, App.appData.SecurityToken);

                if (response == null)
                {
                    response = new ServiceResponse<AuthorizeReaderResponse>
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                    return response;
                }

                // A revoked token clears the registration, token, card and reader state, and the
                // cleared appData is also written to storage before returning.
                if (response.TokenStatus == TokenStatus.Revoked)
                {
                    App.appData.GetReaderIsSuccess = false;
                    App.appData.SecurityToken = null;
                    App.appData.IsRegistered = false;
                    App.appData.IsValidated = false;
                    App.appData.VirtualCard = string.Empty;
                    App.BLEReaderDetails = null;
                    await StorageHelper.Write(App.appData, "");
                    return response;
                }

                // An unsuccessful reply, or one with no Data, leaves App state untouched.
                if (!response.IsSuccess || response.Data == null)
                {
                    return response;
                }
                App.appData.ReaderServiceUUID = response.Data.ServiceUuId;
                App.appData.GetReaderIsSuccess = true;
                // Resident details overwrite the cached profile. UserName is rebuilt from the new
                // names, so "First" and "Last" give "First Last", and CompanyId is taken from
                // ParentInstID.
                if (response.Data?.ResidentDetails != null && App.appData.UserData != null)
                {
                    var residentUser = response.Data?.ResidentDetails;
                    
                    App.appData.UserData.ProfileImageUrl = residentUser.ProfileImageUrl;
                    App.appData.UserData.FirstName = residentUser.FirstName;
                    App.appData.UserData.LastName = residentUser.LastName;
                    App.appData.UserData.ResidentType = residentUser.ResidentType;
                    App.appData.UserData.AppLatestVersion = residentUser.AppLatestVersion;
                    App.appData.UserData.CurrentAppVersion = deviceInfo.AppVersion;
                    App.appData.UserData.UserName = $"{App.appData.UserData.FirstName} {App.appData.UserData.LastName}";
                    App.appData.UserData.CompanyId = residentUser.ParentInstID;
                }
                // A property manager's company is the parent institution of the manager's card.
                if (response.Data?.PropertyManager != null && App.appData.UserData != null)
                {
                    // This runs after the resident block, so when both are present the property
                    // manager's ParentInstID wins.
                    App.appData.UserData.CompanyId = response.Data.PropertyManager.ParentInstID;
                }

                var assignedReaderCommunityList = response.Data?.CommunityList;
                // Keeping the list in App lets RegisterGeofenceEntryExit look up communities
                // without another request.
                App.AssignedReadersCommunities = assignedReaderCommunityList;
                App.appData.DeviceAttributes = response.Data.DeviceAttributeList;
                if (App.appData.DeviceAttributes != null)
                {
                    // DeviceCalibration changes only when a DeviceCalibration attribute is
                    // present; otherwise the previous value stays. A value that Convert.ToInt16
                    // cannot parse or fit throws, which sends the whole call to the catch before
                    // anything is saved.
                    if (App.appData.DeviceAttributes.Exists(x => x.AttributeID == (int)DeviceAttributes.DeviceCalibration))
                    {
                        App.appData.DeviceCalibration = Convert.ToInt16(App.appData.DeviceAttributes.FirstOrDefault(y => y.AttributeID == (int)DeviceAttributes.DeviceCalibration).AttributeValue);
                    }
                }
                // The OS version is recorded only here, after success, which makes isAppUpdates
                // false on the next call unless the OS version changes again.
                App.appData.DeviceOSVersion = deviceInfo.DeviceOSVersion;

                // The reader details and community list are combined into the structure that
                // replaces App.BLEReaderDetails.
                var bleReaderDetails = BleUtilities.SetBLEReaderDetails(response.Data.ReaderDetails, response.Data.CommunityList);

                App.BLEReaderDetails = bleReaderDetails;
                App.appData.WhiteListUpdateDate = DateTime.Now;
                // A null subscription list resets Glimpse permission to false instead of keeping
                // the old flag.
                if (response.Data.EnterpriseSubscriptionList != null)
                {
                    App.appData.IsGlimpsePermission = response.Data.EnterpriseSubscriptionList.Exists(x => x.ModuleId == (int)SubscriptionModule.Glimpse);
                }
                else
                {
                    App.appData.IsGlimpsePermission = false;
                }
                var lstEnterpriseSubscription = response.Data.EnterpriseSubscriptionList;
                App.LstEnterpriseSubscription = lstEnterpriseSubscription;
                // The RemoteUnlockWithGeofence module gets the same null-safe check, and the
                // result goes onto UserData.IsRemoteGeoence.
                App.appData.UserData.IsRemoteGeoence =
                    response.Data.EnterpriseSubscriptionList != null &&
                    response.Data.EnterpriseSubscriptionList.Exists(x => x.ModuleId == (int)SubscriptionModule.RemoteUnlockWithGeofence);

                // The three lists are saved under their own keys before appData. IsDataLoaded is
                // set only after those writes succeed, so appData is saved as loaded only when all
                // of them completed.
                await StorageHelper.Write(bleReaderDetails, "BLEReaderDetails");
                await StorageHelper.Write(assignedReaderCommunityList, "AssignedReadersCommunities");
                await StorageHelper.Write(lstEnterpriseSubscription, "LstEnterpriseSubscription");
                App.appData.IsDataLoaded = true;
                await StorageHelper.Write(App.appData, "");
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the community whose CommunityID, as a string, equals requestId; for example, "42"
        /// matches 42. It returns null when nothing matches or an exception is thrown, including
        /// when App.AssignedReadersCommunities is null.
        /// </summary>
        public async Task<ServiceResponse<bool>> RegisterGeofenceEntryExit(string requestId)
        {
            try
            {
                var communityIDs = new List<int>();
                var active = new List<string>();
                var communities = App.AssignedReadersCommunities;
                var community = communities.FirstOrDefault(x => x.CommunityID.ToString() == requestId);
                if (community == null)
                {
                    return null;
                }
                // BuildingIdList carries the ID of every assigned community, not only the matched
                // one.
                communities.ForEach(a => { communityIDs.Add(a.CommunityID); });

                // Property managers send an empty token list. Residents send the non-blank
                // security tokens of their registered apartments in the matched community.
                if (!App.appData.UserData.IsPropertyManager)
                {
                    var myRegistereApartments = App.appData.RegisterApartments.FindAll(x => x.CommunityId == community.CommunityID);
                    foreach (var apartments in myRegistereApartments)
                    {
                        if (!string.IsNullOrWhiteSpace(apartments.SecurityToken))
                        {
                            active.Add(apartments.SecurityToken);
                        }
                    }
                }

                var request = new UserInGeofenceRequest
                {
                    TokenList = active,
                    BuildingIdList = communityIDs
                };
                var response = await _restClient.PostAsync<UserInGeofenceRequest, ServiceResponse<bool>>("UserInGeofence", request, App.appData.SecurityToken);
                if (response == null)
                {
                    response = new ServiceResponse<bool>
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                    return response;
                }
                return response;
            }
            catch (Exception ex)
            {
                // This is the only method that logs its exception, and the message is written
                // before returning null.
                LogWriter.WriteLog(LogType.Error, "RegisterGeofenceEntryExit", ex.Message);
                return null;
            }
        }
    }
}
