/*
 * Contract that lists notification history, passing the last-updated time as a string.
 */
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface INotificationList
    {
        Task<ServiceResponse<NotificationHistoryResponse>> GetNotificationList(string lastUpdatedTime);
    }
}
