/*
 * Maps service request models onto request bodies and sends them through a REST client resolved
 * from the application container, which the constructor points at the API base address. Add posts
 * a new request to AddRequestService, and EditRequestService wraps the same fields together with
 * the request id. Both methods read the security token from App.appData at call time, so a
 * signed-in user must be present before either is called, and both hand back a ServiceResponse
 * instead of throwing.
 */
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Concrete
{
    #region INHERITED CLASSES

    /// <summary>
    /// Sends add and edit requests for service requests, and converts a null reply or any exception
    /// into a failed response with the standard message.
    /// </summary>
    public class RequestServiceManager : IRequestService
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// Set once in the constructor and shared by both methods; the endpoint names they pass are
        /// relative to the BaseUrl given to it.
        /// </summary>
        private IRestClient _restClient;

        #endregion PRIVATE VARIABLES

        #region PUBLIC METHODS

        /// <summary>
        /// Initializing all values in constructor
        /// </summary>
        public RequestServiceManager()
        {
            // The client comes from the Autofac container, so App.ApplicationContainer must be
            // built before this constructor runs.
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
            _restClient.BaseUrl = "https://api.example/AppApi/api/";
        }



        public async Task<ServiceResponse<string>> Add(RequestServiceModel request)
        {
            try
            {
                // Only Title, Description and ImageBase64StringList are copied from the model;
                // RequestId is not sent when adding.
                var response = await _restClient.PostAsync<RequestServiceRequest, ServiceResponse<string>>("AddRequestService", new RequestServiceRequest()
                {
                    Title = request.Title,
                    Description = request.Description,
                    ImageBase64StringList = request.ImageBase64StringList
                },
                   App.appData.SecurityToken);
                if (null == response)
                {
                    // A null reply from the client is reported just like an exception, so callers
                    // only need to check IsSuccess.
                    return new ServiceResponse<string>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return response;
            }
            catch (Exception exception)
            {
                // Any exception ends here, including one raised while reading
                // App.appData.SecurityToken, so the caller gets the same failure message for
                // network and local faults.
                return new ServiceResponse<string>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
            }
        }
        public async Task<ServiceResponse<string>> EditRequestService(RequestServiceModel requestService)
        {
            try
            {
                // The request id travels as MessageID beside the edited fields, and the call uses
                // PUT.
                EditRequestServiceRequest request = new EditRequestServiceRequest()
                {
                    MessageID = requestService.RequestId,
                    ServiceRequest = new RequestServiceRequest()
                    {
                        Title = requestService.Title,
                        Description = requestService.Description,
                        ImageBase64StringList = requestService.ImageBase64StringList
                    },
                };
                var response = await
                      _restClient.PutAsync<EditRequestServiceRequest, ServiceResponse<string>>("EditRequestService",
                      request, App.appData.SecurityToken);
                // A null reply gets the same failed response as in Add, so IsSuccess false here
                // means either no reply or an exception, and the caller never receives null.
                if (null == response)
                {
                    return new ServiceResponse<string>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return response;
            }
            catch (Exception exception)
            {
                return new ServiceResponse<string>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
            }
        }
        #endregion PUBLIC METHODS
    }

    #endregion INHERITED CLASSES
}
