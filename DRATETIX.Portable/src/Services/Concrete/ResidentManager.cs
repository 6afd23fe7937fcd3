/*
 * Fetches residents from the API: the list for the signed-in user's company, and the details of
 * one resident by id. Both calls send App.appData.SecurityToken. Both turn a null reply or any
 * exception into a failed ServiceResponse with ConstantMessages.ExceptionMsg, so neither returns
 * null. A reply that the server marks as failed is returned unchanged.
 */
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Concrete
{
    public class ResidentManager : IResidentManager
    {
        private IRestClient restClient;
        private AppProperties localData;

        /// <summary>
        /// Constructor
        /// </summary>
        public ResidentManager()
        {
            // Resolved from the application container and given its base URL once, here, before
            // any call uses it.
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            restClient.BaseUrl = "https://api.example/AppApi/api/";
        }

        /// <summary>
        /// To get resident list based on specific company ID
        /// </summary>
        /// <returns>Resident List</returns>
        public async Task<ServiceResponse<ResidentListResponse>> GetResidentList()
        {
            try
            {
                // The company id is read from App.appData.UserData inside the try, so if no user
                // data is loaded the resulting exception becomes the standard failure response.
                var endPoint = "Resident?companyId=" + App.appData.UserData.CompanyId;

                var response = await restClient.GetAsync<ServiceResponse<ResidentListResponse>>(endPoint,
                    App.appData.SecurityToken);
                if (null == response)
                {
                    return new ServiceResponse<ResidentListResponse>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return response;
            }
            catch (Exception)
            {
                return new ServiceResponse<ResidentListResponse>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
            }
        }

        /// <summary>
        /// To get resident detail based on specific Resident ID
        /// </summary>
        /// <returns>Resident Detail</returns>
        public async Task<ServiceResponse<ResidentDetailsResponse>> GetResidentDetail(string ResidentId)
        {
            try
            {
                // The id string goes into the query exactly as passed; an id of 42 gives the
                // endpoint ResidentDetail?residentId=42.
                string endPoint = string.Format("ResidentDetail?residentId={0}", ResidentId); 

                var response = await
                    restClient.GetAsync<ServiceResponse<ResidentDetailsResponse>>(endPoint,
                    App.appData.SecurityToken);
                if (null == response)
                {
                    return new ServiceResponse<ResidentDetailsResponse>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return response;
            }
            catch (Exception)
            {
                return new ServiceResponse<ResidentDetailsResponse>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
            }
        }
    }
}
