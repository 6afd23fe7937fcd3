/*
 * Contract that gets property manager details as enterprise configuration, taking the
 * help-and-support view model as input.
 */
using DRATETIX.Entities.Response;
using DRATETIX.Portable.ViewModels;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IEnterpriseConfig
    {
        Task<ServiceResponse<EnterpriseConfigurationResponse>> PropertyManagerDetails(HelpSupportViewModel HelpSupportViewModel);
    }
}
