using Autofac;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Concrete
{
    /// <summary>
    /// Loads the people holding keys to the signed-in resident's apartment.
    /// </summary>
    public class ApartmentKeyReportsManager : IApartmentKeyReports
    {
        private IRestClient restClient;

        public ApartmentKeyReportsManager()
        {
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            restClient.BaseUrl = "https://api.example/AppApi/api/";
        }

        public async Task<ServiceResponse<ApartmentKeysResponse>> AKReportsList()
        {
            try
            {
                var response = await restClient.GetAsync<ServiceResponse<ApartmentKeysResponse>>("AKReportsList",
                    App.appData.SecurityToken);
                if (null == response)
                {
                    return new ServiceResponse<ApartmentKeysResponse>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return response;
            }
            catch (Exception)
            {
                return new ServiceResponse<ApartmentKeysResponse>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
            }
        }
    }
}
