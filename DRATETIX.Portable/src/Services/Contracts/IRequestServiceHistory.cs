/*
 * Contract for service request history: two GetServiceHistory overloads, one taking the view model
 * and one a last-updated time string, plus delete by integer id and edit.
 */
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.ViewModels;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IRequestServiceHistory
    {
        Task<ServiceResponse<RequestServiceResponse>> GetServiceHistory(ServiceHistoryViewModel ServiceHistoryViewModel);

        Task<ServiceResponse<RequestServiceResponse>> GetServiceHistory(string lastUpdatedTime);

        Task<ServiceResponse<string>> Delete(int serviceRequestId);

        Task<ServiceResponse<string>> EditRequestService(RequestService requestService);
    }
}
