using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Concrete
{
    /// <summary>
    /// Sends a lock's audit events to the server.
    /// </summary>
    public class AuditLockDataManager : IAuditLockData
    {
        private IRestClient restClient;

        public AuditLockDataManager()
        {
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            restClient.BaseUrl = "https://www.appservice.example/DratetixAppApi/api/";
        }

        public async Task<(bool IsSuccess, string Message, TokenStatus tokenStatus)> AuditLockData(AuditLockDataRequest auditLockDataRequest)
        {
            try
            {
                var response = await restClient.PostAsync<AuditLockDataRequest, ServiceResponse<bool>>("AuditLockData", auditLockDataRequest, App.appData.SecurityToken);
                if (response == null)
                {
                    return (false, ConstantMessages.ExceptionMsg, TokenStatus.None);
                }
                return (response.IsSuccess, response.Message, response.TokenStatus);
            }
            catch (Exception ex)
            {
                Console.WriteLine("AuditLockData" + ex);
                return (false, ConstantMessages.ExceptionMsg, TokenStatus.None);
            }
        }
    }
}
