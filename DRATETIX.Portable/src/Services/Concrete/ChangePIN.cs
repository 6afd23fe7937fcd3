using Autofac;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Concrete
{
    /// <summary>
    /// Changes the user's PIN on the server and keeps the local copy (UserData.UserPIN) in step.
    /// </summary>
    public class ChangePIN : IChangePIN
    {
        #region PRIVATE VARIABLES

        private IRestClient _restClient;

        #endregion PRIVATE VARIABLES

        #region PUBLIC METHODS

        /// <summary>
        /// Initializing all values in constructor
        /// </summary>
        public ChangePIN()
        {
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
            _restClient.BaseUrl = "https://api.example/AppApi/api/";
        }

        /// <summary>
        /// Sends the old and the new PIN. On success the new PIN is kept locally; on a refusal the
        /// server's message is shown under the confirm field.
        /// </summary>
        public async Task<bool> PINChanged(ChangePINViewModel ChangePINViewModel)
        {
            try
            {
                var request = new Dictionary<string, string>
                {
                    { "OldPin", ChangePINViewModel.OldPin },
                    { "NewPin", ChangePINViewModel.NewPinText }
                };
                var response = await _restClient.PostAsync<Dictionary<string, string>, ServiceResponse<string>>("ChangePin",
                    request, App.appData.SecurityToken);
                if (null == response)
                {
                    return false;
                }
                if (!response.IsSuccess)
                {
                    ChangePINViewModel.ConfirmPINError = response.Message;
                    ChangePINViewModel.ConfirmPINErrorHeight = -1;
                    return false;
                }

                App.appData.UserData.UserPIN = ChangePINViewModel.NewPinText;
                await StorageHelper.Write(App.appData, Constants.AppData);
                return true;
            }
            catch (Exception exception)
            {
                LogWriter.WriteLog(LogType.Error, "PINChanged", "Error while changing pin", exception);
                return false;
            }
        }

        /// <summary>
        /// Keeps a PIN pushed by the server as the user's PIN and saves it with the app data.
        /// </summary>
        public async Task SetNewPin(string newPin)
        {
            try
            {
                if (App.appData == null || App.appData.UserData == null)
                {
                    return;
                }
                App.appData.UserData.UserPIN = newPin;
                await StorageHelper.Write(App.appData, Constants.AppData);
            }
            catch (Exception exception)
            {
                LogWriter.WriteLog(LogType.Error, "SetNewPin", "Error while saving new pin", exception);
            }
        }

        #endregion PUBLIC METHODS
    }
}
