/*
 * Requests the notification history since a given time through a rest client resolved from the app
 * container. The constructor sets the client's BaseUrl. GetNotificationList sends the security
 * token from App.appData and never returns null: a null reply or an exception gives a failed
 * ServiceResponse with the stock exception message.
 */
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;
using Autofac;

namespace DRATETIX.Portable.Services.Concrete
{
    public class NotificationListManager : INotificationList
    {
        IRestClient restClient;

        public NotificationListManager()
        {
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            restClient.BaseUrl = "https://www.community-portal.example/DratetixAppApi/api/";
        }

        public async Task<ServiceResponse<NotificationHistoryResponse>> GetNotificationList(string lastUpdatedTime)
        {
            try
            {
                // The time string goes into the query exactly as the caller formatted it, so its
                // format must match what the endpoint expects.
                string api = $"GetNotificationHistory?lastUpdateDateTime={lastUpdatedTime}";
                var response = await restClient.GetAsync<ServiceResponse<NotificationHistoryResponse>>(api, App.appData.SecurityToken);

                if (response == null)
                {
                    response = new ServiceResponse<NotificationHistoryResponse>();
                    response.IsSuccess = false;
                    response.Message = ConstantMessages.ExceptionMsg;
                }
                return response;
            }//end try
            catch (Exception)
            {
                var response = new ServiceResponse<NotificationHistoryResponse>();
                response.IsSuccess = false;
                response.Message = ConstantMessages.ExceptionMsg;
                return response;
            }
        }//end service
    }//ends class
}
