/*
 * Internal login contract that validates a user request and returns success, message and the
 * validation response as a tuple.
 */
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    interface ILoginManager
    {
        Task<(bool IsSuccess, string Message, ValidateUserResponse validateUserResponse)> IsLogin(
            ValidateUserRequest validateUserRequest);
    }
}
