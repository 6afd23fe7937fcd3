/*
 * Loads the enterprise configuration for the signed-in user's enterprise with one GET through a
 * rest client resolved from the app container. PropertyManagerDetails reads EnterpriseId and the
 * security token from App.appData when it runs. A null reply or any thrown exception becomes a
 * failed ServiceResponse with the stock exception message, so callers always get a non-null result
 * whose IsSuccess they must check.
 */
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.ViewModels;
using System;
using System.Threading.Tasks;
using Autofac;

namespace DRATETIX.Portable.Services.Concrete
{
    public class EnterpriseConfig : IEnterpriseConfig
    {
        IRestClient _restClient;
        public EnterpriseConfig()
        {
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
        }

        //===============================================================================//
        // Gets Property Manager Details
        //===============================================================================//
        public async Task<ServiceResponse<EnterpriseConfigurationResponse>> PropertyManagerDetails(HelpSupportViewModel HelpSupportViewModel)
        {
            try
            {
                // The whole address is written here and does not depend on any BaseUrl; an
                // EnterpriseId of 7 puts enterpriseId=7 in the query.
                string vUrl = $"https://www.community-portal.example/DratetixAppApi/api/EnterpriseConfiguration?enterpriseId={App.appData.UserData.EnterpriseId}";

                var response = await _restClient.GetAsync<ServiceResponse<EnterpriseConfigurationResponse>>(vUrl, App.appData.SecurityToken);

                if (response == null)
                {
                    response = new ServiceResponse<EnterpriseConfigurationResponse>();
                    response.IsSuccess = false;
                    response.Message = ConstantMessages.ExceptionMsg;
                }

                return response;
            }//end try
            catch (Exception ex)
            {
                // The exception goes only to console output before the generic failure replaces
                // it, so its details never reach the caller.
                System.Console.WriteLine("PropertyManagerDetails" + ex);
                var response = new ServiceResponse<EnterpriseConfigurationResponse>();
                response.IsSuccess = false;
                response.Message = ConstantMessages.ExceptionMsg;
                return response;
            }
        }//Ends
    }
}
