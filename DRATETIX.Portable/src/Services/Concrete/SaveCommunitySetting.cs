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
        /// <returns>Always true</returns>
        public async Task<bool> SelectCommunity(Views.SelectCommunitiesPage SelectCommunitiesPage)
        {
            try
            {
                var request = new SoloRequest<int>();
                request.RequestData = App.appData.UserData.CommunityId;

                await _restClient.PostAsync<SoloRequest<int>, ServiceResponse<bool>>("CommunitySettings",
                     request, App.appData.SecurityToken);
            }
            catch (Exception)
            {
            }
            // Failures are swallowed, so true says nothing about whether the server accepted the
            // setting.
            return true;
        }

        #endregion PUBLIC METHODS
    }
}
