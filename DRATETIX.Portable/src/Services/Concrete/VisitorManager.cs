/*
 * Wraps the guest endpoints of a REST API: listing guests, adding one, editing one or many, and
 * deleting guest records. The constructor resolves an IRestClient from the app container and sets
 * its base URL. Each method then sends a relative method name against that base, with
 * App.appData.SecurityToken as the extra argument array. A null result, or an exception during the
 * call, becomes a failed ServiceResponse carrying ConstantMessages.ExceptionMsg. Callers therefore
 * check IsSuccess instead of catching.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;

namespace DRATETIX.Portable.Services.Concrete
{
    public class VisitorManager : IVisitorManager

    {
        private IRestClient restClient;
        private AppProperties localData;
        #region constructor
        public VisitorManager()
        {
            // App.ApplicationContainer must be built before a VisitorManager is created. Autofac's
            // Resolve throws if IRestClient is not registered.
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            // Every method name used below, such as GuestList or AddGuest, is resolved against
            // this base URL.
            restClient.BaseUrl = "https://app.example/AppApi/api/";
        }

        #endregion


        /// <summary>
        /// Fetches the guest list, sending only the token as argument.
        /// </summary>
        public async Task<ServiceResponse<GuestResponse>> GetVisitorsList()
        {

            ServiceResponse<GuestResponse> response;
            try
            {
                var method = "GuestList";
                response = await restClient.GetAsync<ServiceResponse<GuestResponse>>(method, new object[] { App.appData.SecurityToken });
                // A null result gets the same failure response as an exception, so this method
                // never returns null.
                if (response == null)
                    response = new ServiceResponse<GuestResponse>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }

            catch (Exception ex)
            {
                // The exception message is read and then discarded. Callers see only the generic
                // ExceptionMsg, never the exception detail.
                _ = ex.Message;
                response = new ServiceResponse<GuestResponse>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }
            return response;
        }
        /// <summary>
        /// Deletes the guest with the given id. The id is wrapped in a SoloRequest and sent by POST
        /// to DeleteGuestRecords, not by an HTTP DELETE.
        /// </summary>
        public async Task<ServiceResponse<string>> DeleteVisitor(int id)
        {
            var method = "DeleteGuestRecords";
            var extraHeaders = new object[] { App.appData.SecurityToken };
            var request = new SoloRequest<int> { RequestData = id };
            ServiceResponse<string> response;
            try
            {
                response = await restClient.PostAsync<SoloRequest<int>, ServiceResponse<string>>(method, request, extraHeaders);
                // A null reply becomes a failure response, so callers never receive null.
                if (response == null)
                    response = new ServiceResponse<string>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }

            catch (Exception ex)
            {
                _ = ex.Message;
                response = new ServiceResponse<string>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }
            return response;
        }

        /// <summary>
        /// Posts the add-guest request unchanged to AddGuest and returns the server's string
        /// response.
        /// </summary>
        public async Task<ServiceResponse<string>> Save(AddGuestRequest addGuestRequest)
        {
            ServiceResponse<string> response;
            try
            {
                response = await restClient.PostAsync<AddGuestRequest, ServiceResponse<string>>("AddGuest", addGuestRequest, new object[] { App.appData.SecurityToken });
                // Handles null the same way as the other methods: a null reply becomes the generic
                // failure response.
                if (response == null)
                    response = new ServiceResponse<string>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }

            catch (Exception ex)
            {

                _ = ex.Message;
                response = new ServiceResponse<string>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }
            return response;
        }

        /// <summary>
        /// Edits a single guest by posting the request to EditGuestRecords.
        /// </summary>
        public async Task<ServiceResponse<string>> Edit(EditGuestRequest editGuestRequest)
        {
            ServiceResponse<string> response;
            try
            {
                response = await restClient.PostAsync<EditGuestRequest, ServiceResponse<string>>("EditGuestRecords", editGuestRequest, new object[] { App.appData.SecurityToken });
                if (response == null)
                    response = new ServiceResponse<string>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }

            catch (Exception ex)
            {

                _ = ex.Message;
                response = new ServiceResponse<string>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }
            return response;
        }
        /// <summary>
        /// This method sends PUT rather than POST, so the EditMultipleGuestRecords endpoint has to
        /// accept PUT.
        /// </summary>
        public async Task<ServiceResponse<string>> EditMultipleVisitors(EditMultipleGuestRequest editMultipleGuestRequest)
        {
            ServiceResponse<string> response;
            try
            {
                response = await restClient.PutAsync<EditMultipleGuestRequest, ServiceResponse<string>>("EditMultipleGuestRecords", editMultipleGuestRequest, new object[] { App.appData.SecurityToken });
                if (response == null)
                    response = new ServiceResponse<string>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }

            catch (Exception ex)
            {

                // Any exception, whether from the network or from deserializing the reply, ends in
                // the same generic failure message.
                _ = ex.Message;
                response = new ServiceResponse<string>() { IsSuccess = false, Message = ConstantMessages.ExceptionMsg };
            }
            return response;
        }
    }
}
