/*
 * Reads and writes the user's preferences through the API using the stored security token.
 * GetUserPreference fetches the whole list from UserPreferences. SetUserPreference posts a list
 * holding only the notification preference, whose value comes from the static SettingPage.NotiVal
 * rather than from its argument. When the reply is null or the call throws, both methods return a
 * failed ServiceResponse with ConstantMessages.ExceptionMsg, logging the exception to the console
 * in the throwing case, so callers never receive null.
 */
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRATETIX.Entities.Request;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;

namespace DRATETIX.Portable.Services.Concrete
{
    public class UserPreference : IUserPreference
    {
        #region PRIVATE VARIABLES

        private IRestClient _restClient;

        #endregion PRIVATE VARIABLES

        #region PUBLIC METHODS

        /// <summary>
        /// Initializing all values in constructor
        /// </summary>
        public UserPreference()
        {
            // The client comes from the application container and gets its base URL here, before
            // either method sends a request.
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
            _restClient.BaseUrl = "https://api.example/AppApi/api/";
        }

        /// <summary>
        /// Method to Get User preference list
        /// </summary>
        /// <returns>User preference list</returns>
        public async Task<ServiceResponse<UserPreferencesResponse>> GetUserPreference()
        {
            try
            {
                // A reply that arrives is returned unchanged, even when its IsSuccess is false.
                var response = await _restClient.GetAsync<ServiceResponse<UserPreferencesResponse>>("UserPreferences",
                    App.appData.SecurityToken);
                if (null == response)
                {
                    return new ServiceResponse<UserPreferencesResponse>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return response;
                
            }
            catch (Exception exception)
            {
                Console.WriteLine("GetUserPreference" + exception);
                return new ServiceResponse<UserPreferencesResponse>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
                
            }
        }

        /// <summary>
        /// Method to Set User preference 
        /// </summary>
        /// <returns>User preference </returns>
        public async Task<ServiceResponse<UserPreferencesResponse>> SetUserPreference(Views.SettingPage SettingPage)
        {
            try
            {
                var request = new UserPreferncesRequest();
                request.UserPreferences = new List<UserPreferences>();
                // The single entry's ID is the GlobalPreferences.Notification member cast to int,
                // and its value is whatever the static NotiVal field on SettingPage holds at call
                // time.
                request.UserPreferences.Add(new UserPreferences() { ID = (int)GlobalPreferences.Notification, Value = DRATETIX.Portable.Views.SettingPage.NotiVal });

                // The reply is read as the same UserPreferencesResponse type that the GET returns.
                var response =
                    await _restClient.PostAsync<UserPreferncesRequest, ServiceResponse<UserPreferencesResponse>>("UserPrefernces",
                    request, App.appData.SecurityToken);
                if (null == response)
                {
                    return new ServiceResponse<UserPreferencesResponse>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return response;
            }
            catch (Exception exception)
            {
                // The exception is only logged; the caller receives the standard failure response
                // built below.
                Console.WriteLine("SetUserPreference" + exception);
                return new ServiceResponse<UserPreferencesResponse>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
            }
        }

        #endregion PUBLIC METHODS
    }

    #region INHERITED CLASSES

    #endregion INHERITED CLASSES
}
