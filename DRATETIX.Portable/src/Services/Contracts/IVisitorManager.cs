/*
 * Contract for visitors: save, list, delete by integer id, edit one, or edit several with one
 * EditMultipleGuestRequest. It uses the same AddGuestRequest and EditGuestRequest types as the
 * friends-and-family contract.
 */
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IVisitorManager
    {
        Task<ServiceResponse<string>> Save(AddGuestRequest addGuestRequest);

        Task<ServiceResponse<GuestResponse>> GetVisitorsList();

        Task<ServiceResponse<string>> DeleteVisitor(int id);

        Task<ServiceResponse<string>> Edit(EditGuestRequest editGuestRequest);

        Task<ServiceResponse<string>> EditMultipleVisitors(EditMultipleGuestRequest editMultipleGuestRequest);
    }
}
