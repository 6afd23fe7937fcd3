/*
 * Contract for adding and editing service requests; both take a RequestServiceModel and return a
 * string ServiceResponse.
 */
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Models;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IRequestService
    {
        Task<ServiceResponse<string>> Add(RequestServiceModel request);

        Task<ServiceResponse<string>> EditRequestService(RequestServiceModel requestService);
    }
}
