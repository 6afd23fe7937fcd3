/*
 * Internal contract that fetches community settings as a ServiceResponse.
 */
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    interface ICommunitySettingsManager
    {
        Task<ServiceResponse<CommunitySettingsResponse>> CommunitySettings();
    }
}
