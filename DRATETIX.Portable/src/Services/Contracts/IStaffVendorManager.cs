/*
 * Contract that saves a vendor or staff entry from its view model and returns a string
 * ServiceResponse.
 */
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.ViewModels;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IStaffVendorManager
    {
        Task<ServiceResponse<string>> Save(VendorStaffViewModel vendorStaffViewModel);
    }
}
