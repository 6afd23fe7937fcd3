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
    /// <summary>
    /// Posts the current community of the signed-in user to the community settings endpoint.
    /// </summary>
    public class SaveCommunitySetting : ISaveCommunitySettings
    {
        #region PRIVATE VARIABLES

        private IRestClient _restClient;

        #endregion PRIVATE VARIABLES

        #region PUBLIC METHODS

        /// <summary>
        /// Initializing all values in constructor
        /// </summary>
        public SaveCommunitySetting()
        {
            _restClient = App.ApplicationContainer.Resolve<IRestClient>();
            _restClient.BaseUrl = "https://api.example/AppApi/api/";
        }

        /// <summary>
        /// Method to send the selected community to the community settings
        /// </summary>
        /// <returns>True when the server accepted the setting</returns>
        public async Task<bool> SelectCommunity(Views.SelectCommunitiesPage SelectCommunitiesPage)
        {
            try
            {
                var request = new SoloRequest<int>();
                request.RequestData = App.appData.UserData.CommunityId;

                var response = await _restClient.PostAsync<SoloRequest<int>, ServiceResponse<bool>>("CommunitySettings",
                     request, App.appData.SecurityToken);
                return response != null && response.IsSuccess;
            }
            catch (Exception)
            {
            }
            // A post that throws returns false.
            return false;
        }

        #endregion PUBLIC METHODS
    }
}
