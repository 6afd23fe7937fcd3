/*
 * Fetches the community settings for the signed-in user's company through a rest client resolved
 * from the app container. The call is wrapped in a ServiceResponse, and this method never returns
 * null. CommunitySettings reads the company id and security token from the shared App.appData when
 * it runs, so user data must already be filled in.
 */
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;
using Autofac;
using DRATETIX.Portable.ViewModels;

namespace DRATETIX.Portable.Services.Concrete
{
    class CommunitySettingsManager : ICommunitySettingsManager
    {
        IRestClient _restClient;

        public CommunitySettingsManager()
        {
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
        }//end constructor

        /// <summary>
        /// Every failure ends as IsSuccess false with the stock exception message. This includes a
        /// null reply and an exception, such as missing UserData in App.appData.
        /// </summary>
        public async Task<ServiceResponse<CommunitySettingsResponse>> CommunitySettings()
        {
            try
            { 
                // The full address is built here instead of through BaseUrl; a CompanyId of 42
                // gives a query ending in companyId=42.
                string vUrl = $"https://www.community-portal.example/DratetixAppApi/api/CommunitySettings?companyId={ App.appData.UserData.CompanyId }";

                ServiceResponse<CommunitySettingsResponse> serviceResponse = await _restClient.GetAsync<ServiceResponse<CommunitySettingsResponse>>(vUrl, App.appData.SecurityToken);

                if (serviceResponse == null)
                { 
                    serviceResponse = new ServiceResponse<CommunitySettingsResponse>();
                    serviceResponse.IsSuccess = false;
                    serviceResponse.Message = ConstantMessages.ExceptionMsg;
                }//end if

                return serviceResponse;
            }//end try
            catch (Exception ex)
            { 
                string s = ex.Message;

                ServiceResponse<CommunitySettingsResponse> serviceResponse = new ServiceResponse<CommunitySettingsResponse>();
                serviceResponse.IsSuccess = false;
                serviceResponse.Message = ConstantMessages.ExceptionMsg;
                return serviceResponse;
            }//end catch
        }//end api method
    }//end class
}//end namespace
