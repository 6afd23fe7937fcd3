/*
 * Checks a user's credentials against the ValidateUser endpoint and unpacks the reply into a tuple
 * of success flag, message and user data. The constructor resolves the rest client from the app
 * container and sets its BaseUrl, so only the endpoint name is passed. A null reply or an
 * exception becomes IsSuccess false with the stock exception message and a null user object.
 */
using System;
using System.Threading.Tasks;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Entities.Response;
using DRATETIX.Entities.Request;
using Autofac;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Common;

namespace DRATETIX.Portable.Services.Concrete
{
    public class LoginManager : ILoginManager
    {
        IRestClient _restClient;
        public LoginManager()
        {
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
            _restClient.BaseUrl = "https://www.community-portal.example/DratetixAppApi/api/";
        }

        /// <summary>
        /// Returns (IsSuccess, Message, validateUserResponse); validateUserResponse is null whenever the call fails.
        /// </summary>
        public async Task<(bool IsSuccess, string Message, ValidateUserResponse validateUserResponse)> IsLogin(ValidateUserRequest validateUserRequest)
        {
            try
            {
                // Unlike the other service calls shown, this post passes no security token.
                var response = await _restClient.PostAsync<ValidateUserRequest, ServiceResponse<ValidateUserResponse>>("ValidateUser", validateUserRequest);

                if (response == null)
                {
                    response = new ServiceResponse<ValidateUserResponse>();
                    response.IsSuccess = false;
                    response.Message = ConstantMessages.ExceptionMsg;
                }

                // Data is passed through as received, so a reply with IsSuccess true can still
                // hold a null validateUserResponse if the server sent none.
                return (response.IsSuccess, response.Message, response.Data);
            }//end try
            catch (Exception ex)
            {
                // The exception is written to the console, and then the generic failure tuple is
                // built.
                System.Console.WriteLine("IsLogin" + ex);
                var response = new ServiceResponse<ValidateUserResponse>();
                response.IsSuccess = false;
                response.Message = ConstantMessages.ExceptionMsg;
                return (response.IsSuccess, response.Message, response.Data);
            }
        }
    }
}
