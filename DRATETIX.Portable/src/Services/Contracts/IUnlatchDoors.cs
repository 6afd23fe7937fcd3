/*
 * Internal contract that sends an unlatch door request and returns a string ServiceResponse.
 */
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    interface IUnlatchDoors
    {
        Task<ServiceResponse<string>> UnlatchDoor(UnlatchDoorRequest unlatchDoorRequest);
    }
}
