/*
 * Registers a user and updates the device's registration ID through the web API, both calls using
 * the security token in App.appData and the client resolved in the constructor. Each method turns
 * a missing reply or any exception into a failure result carrying ConstantMessages.ExceptionMsg,
 * so neither returns null or throws.
 */
using Autofac;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Concrete
{
    public class RegisterationManager : IRegisterManager
    {
        private IRestClient _restClient;
        public RegisterationManager()
        {
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
            _restClient.BaseUrl = "https://www.appservice.example/DratetixAppApi/api/";
        }
        /// <summary>
        /// Posts the request to RegisterUser and flattens the reply into a tuple of success flag,
        /// message and Data. On no reply or an exception the tuple holds false and
        /// ConstantMessages.ExceptionMsg, and its third item is whatever the fallback response
        /// holds, since it sets no Data.
        /// </summary>
        public async Task<(bool IsSuccess, string Message, RegisterUserResponse registerUserResponse)> Register(RegisterUserRequest registerUserequest)
        {
            ServiceResponse<RegisterUserResponse> registerUserResponse;
            try
            {
                registerUserResponse = await _restClient.PostAsync<RegisterUserRequest, ServiceResponse<RegisterUserResponse>>("RegisterUser", registerUserequest, App.appData.SecurityToken);
                if (registerUserResponse == null)
                {
                    registerUserResponse = new ServiceResponse<RegisterUserResponse>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return (registerUserResponse.IsSuccess, registerUserResponse.Message, registerUserResponse.Data);
            }
            catch(Exception ex)
            {
                Console.WriteLine("Register" + ex);
                registerUserResponse = new ServiceResponse<RegisterUserResponse>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
                return (registerUserResponse.IsSuccess, registerUserResponse.Message, registerUserResponse.Data);
            }

        }
        /// <summary>
        /// Sends the request with PUT rather than POST to UpdateDeviceRegistrationId; an exception
        /// is also written to the error log before the same failure response is returned.
        /// </summary>
        public async Task<ServiceResponse<string>> UpdateDeviceRegistrationId(DeviceRegistrationId request)
        {
            try
            {
                var response = await _restClient.PutAsync<DeviceRegistrationId, ServiceResponse<string>>("UpdateDeviceRegistrationId", request, App.appData.SecurityToken);
                if (response == null)
                {
                    response = new ServiceResponse<string>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return response;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "UpdateDeviceRegistrationId", "Error in update device registration id", ex, false);
                var response = new ServiceResponse<string>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
                return response;
            }
        }
    }
}
