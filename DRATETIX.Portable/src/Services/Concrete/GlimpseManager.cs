/*
 * Posts a list of object ids and a duration to the Glimpse endpoint and returns the server's
 * GlimpseResponse wrapped in a ServiceResponse. The constructor sets the rest client's BaseUrl, so
 * only the endpoint name is passed, and the security token from App.appData goes in a parameter
 * array. A null reply or an exception becomes a failed response with the stock message, so the
 * method never returns null.
 */
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;

namespace DRATETIX.Portable.Services.Concrete
{
    public class GlimpseManager : IGlimpseManager
    {
        IRestClient restClient;
        public GlimpseManager()
        {
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            restClient.BaseUrl = "https://www.community-portal.example/DratetixAppApi/api/";
        }

        public async Task<ServiceResponse<GlimpseResponse>> GlimpseData(List<int> vObjectIds, int duration)
        {
            ServiceResponse<GlimpseResponse> response = null;
            // The request is built before the try with the caller's list as given; a null list is
            // passed on unchanged.
            GlimpseRequest req = new GlimpseRequest()
            {
                Duration = duration,
                vObjectIds = vObjectIds
            };

            try
            {
                string vUrl = "Glimpse";
                object[] parameters = { App.appData.SecurityToken };

                response = await restClient.PostAsync<GlimpseRequest, ServiceResponse<GlimpseResponse>>(vUrl, req, parameters);

                if (response == null)
                {
                    response = new ServiceResponse<GlimpseResponse>();
                    response.IsSuccess = false;
                    response.Message = ConstantMessages.ExceptionMsg;
                }

                // A successful reply that carries Data returns here. Every other outcome reaches
                // the final return with the same object, so callers still see failures and empty
                // successes.
                if (response.IsSuccess && response.Data != null)
                {
                    return response;
                }
            }
            catch (Exception ex)
            {
                response = new ServiceResponse<GlimpseResponse>();
                response.IsSuccess = false;
                response.Message = ConstantMessages.ExceptionMsg;
                System.Console.WriteLine("GlimpseData : " + ex.Message);
            }

            return response;
        }//end api method
    }//end class
}//end namespace
