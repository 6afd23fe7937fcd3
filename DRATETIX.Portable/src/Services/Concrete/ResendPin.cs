/*
 * Sends the two forgotten-PIN calls to the API: a GET to ForgotPin, and a POST of a
 * ValidateTempPinRequest to ValidateTempPin, both carrying the stored security token. Each method
 * turns a null reply or any exception into a failed ServiceResponse with
 * ConstantMessages.ExceptionMsg, so callers always receive a non-null result.
 */
using Autofac;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;
using DRATETIX.Entities;

namespace DRATETIX.Portable.Services.Concrete
{
    #region INHERITED CLASSES
    public class ResendPin : IResendPin
    {
        #region PRIVATE VARIABLES

        private IRestClient _restClient;

        #endregion PRIVATE VARIABLES

        #region PUBLIC METHODS

        /// <summary>
        /// Initializing all values in constructor
        /// </summary>
        public ResendPin()
        {
            // The client comes from the application container, and its base URL is set here before
            // any request is made.
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
            _restClient.BaseUrl = "https://api.example/AppApi/api/";
        }

        public async Task<ServiceResponse<string>> SendForgetPinRequest()
        {
            ServiceResponse<string> response = null;
            try
            {
                response = await _restClient.GetAsync<ServiceResponse<string>>("ForgotPin",
                  App.appData.SecurityToken);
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
                response = new ServiceResponse<string>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
                // Only writes to the console; the caller sees the failure response built above.
                Console.WriteLine("GetUserPreference" + exception);
            }
            return response;
        }
        #endregion
        /// <summary>
        /// Same pattern as SendForgetPinRequest: the request object is posted unchanged, and a
        /// reply whose IsSuccess is false is passed through as it is.
        /// </summary>
        public async Task<ServiceResponse<string>> ForgetRequest(ValidateTempPinRequest validateTempPinRequest)
        {
            ServiceResponse<string> response = null;
            try
            {
                response = await _restClient.PostAsync<ValidateTempPinRequest, ServiceResponse<string>>("ValidateTempPin",
                    validateTempPinRequest, App.appData.SecurityToken);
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
                response = new ServiceResponse<string>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
                Console.WriteLine("GetUserPreference" + exception);
            }
            return response;
        }
    }
}
#endregion
