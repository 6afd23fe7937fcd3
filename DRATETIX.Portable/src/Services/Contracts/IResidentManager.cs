/*
 * Contract that lists residents and fetches one resident's details by string id, both wrapped in
 * ServiceResponse.
 */
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IResidentManager
    {
        Task<ServiceResponse<ResidentListResponse>> GetResidentList();

        Task<ServiceResponse<ResidentDetailsResponse>> GetResidentDetail(string residentId);
    }
}
