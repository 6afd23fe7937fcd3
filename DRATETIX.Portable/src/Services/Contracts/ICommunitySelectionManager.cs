/*
 * Contract for community and apartment selection: getting reader authorization, listing a
 * community's apartments by security token, registering another apartment, and recording geofence
 * entry or exit by request id. Results come as ServiceResponse wrappers or success-message-payload
 * tuples.
 */
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface ICommunitySelectionManager
    {
        Task<ServiceResponse<AuthorizeReaderResponse>> GetAuthorizeReader();

        Task<(bool IsSuccess, string Message, GetApartmentsCommunitiesResponse getApartmentsCommunityResponse)> GetCommunityAppartments(string securityToken);

        Task<(bool IsSuccess, string Message, RegisterUserResponse registerUserResponse)> RegisterNewApartment(RegisterNewApartmentRequest request);

        Task<ServiceResponse<bool>> RegisterGeofenceEntryExit(string requestId);
    }
}
