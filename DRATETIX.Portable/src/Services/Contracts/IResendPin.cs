/*
 * Contract for forgotten PINs: sending a forget-PIN request and validating a temporary PIN.
 */
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IResendPin
    {
        Task<ServiceResponse<string>> SendForgetPinRequest();

        Task<ServiceResponse<string>> ForgetRequest(ValidateTempPinRequest validateTempPinRequest);
    }
}
