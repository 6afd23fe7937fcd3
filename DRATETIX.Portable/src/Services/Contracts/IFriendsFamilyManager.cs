/*
 * Contract for friends-and-family guests: save, edit, delete by integer id, and list. The writes
 * return a string ServiceResponse, while the list returns GuestResponse.
 */
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IFriendsFamilyManager
    {
        Task<ServiceResponse<string>> Save(AddGuestRequest addGuestRequest);

        Task<ServiceResponse<string>> Delete(int id);

        Task<ServiceResponse<string>> Edit(EditGuestRequest editGuestRequest);

        Task<ServiceResponse<GuestResponse>> GetFriendsFamilyList();
    }
}
