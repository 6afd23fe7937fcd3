/*
 * Contract for fetching apartment key reports wrapped in a ServiceResponse.
 */
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IApartmentKeyReports
    {
        Task<ServiceResponse<ApartmentKeysResponse>> AKReportsList();
    }
}
