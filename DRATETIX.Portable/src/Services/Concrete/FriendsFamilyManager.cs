/*
 * Lists, adds, edits and deletes guest records, each with one call through a rest client resolved
 * from the app container. The constructor sets the client's BaseUrl, so each method passes only an
 * endpoint name, and every call sends the security token from App.appData. GetFriendsFamilyList
 * and Save turn a null reply or an exception into a failed ServiceResponse. Edit and Delete hand
 * back the server reply directly and return null when an exception is thrown, so callers of those
 * two must check for null.
 */
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.RestClient;
using Autofac;
using DRATETIX.Portable.Models;
using DRATETIX.Entities.Request;
using DRATETIX.Portable.Common;

namespace DRATETIX.Portable.Services.Concrete
{
    public class FriendsFamilyManager : IFriendsFamilyManager
    {
        IRestClient restClient;
        AppProperties localData;
        public FriendsFamilyManager()
        {
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            // The endpoint names used below, such as GuestList, AddGuest and DeleteGuestRecords,
            // are relative to this base.
            restClient.BaseUrl = "https://www.community-portal.example/DratetixAppApi/api/";
        }

        public async Task<ServiceResponse<GuestResponse>> GetFriendsFamilyList()
        {
            try
            {
                string api = $"GuestList";
                var response = await restClient.GetAsync<ServiceResponse<GuestResponse>>(api, App.appData.SecurityToken);

                if (response == null)
                {
                    response = new ServiceResponse<GuestResponse>();
                    response.IsSuccess = false;
                    response.Message = ConstantMessages.ExceptionMsg;
                }

                return response;
            }//end try
            catch (Exception)
            {
                var response = new ServiceResponse<GuestResponse>();
                response.IsSuccess = false;
                response.Message = ConstantMessages.ExceptionMsg;
                return response;
            }
        }//Ends

        public async Task<ServiceResponse<string>> Save(AddGuestRequest addGuestRequest)
        {
            try
            {
                var response = await restClient.PostAsync<AddGuestRequest, ServiceResponse<string>>("AddGuest", addGuestRequest, App.appData.SecurityToken);

                // A null reply is replaced with a failed response, so Save gives back a non-null
                // result on every path.
                if (response == null)
                {
                    response = new ServiceResponse<string>();
                    response.IsSuccess = false;
                    response.Message = ConstantMessages.ExceptionMsg;
                }

                return response;
            }//end try
            catch (Exception)
            {
                var response = new ServiceResponse<string>();
                response.IsSuccess = false;
                response.Message = ConstantMessages.ExceptionMsg;
                return response;
            }
        }//Ends Save

        public async Task<ServiceResponse<string>> Edit(EditGuestRequest editGuestRequest)
        {
            try
            {
                // The reply is not checked, so a null from PostAsync reaches the caller unchanged.
                return await restClient.PostAsync<EditGuestRequest, ServiceResponse<string>>("EditGuestRecords", editGuestRequest, App.appData.SecurityToken);
            }//end try
            catch (Exception)
            {
                return null;
            }
        }//Ends

        public async Task<ServiceResponse<string>> Delete(int id)
        {
            try
            {
                // The id is wrapped so that the body carries it as RequestData; for example, id 15
                // is posted as RequestData 15.
                SoloRequest<int> DeleteGuestRequest = new SoloRequest<int>()
                {
                    RequestData = id
                };

                return await restClient.PostAsync<SoloRequest<int>, ServiceResponse<string>>("DeleteGuestRecords", DeleteGuestRequest, App.appData.SecurityToken);
            }//end try
            catch (Exception)
            {
                // When the post throws, callers see null instead of a failed ServiceResponse.
                return null;
            }
        }//Ends
    }
}
