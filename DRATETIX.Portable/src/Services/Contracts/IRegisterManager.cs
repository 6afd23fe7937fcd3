/*
 * Contract for registering a user, which returns a success-message-response tuple, and for
 * updating the device registration id.
 */
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IRegisterManager
    {
        Task<(bool IsSuccess, string Message, RegisterUserResponse registerUserResponse)> Register(
            RegisterUserRequest registerUserequest);

        Task<ServiceResponse<string>> UpdateDeviceRegistrationId(DeviceRegistrationId request);
    }
}
