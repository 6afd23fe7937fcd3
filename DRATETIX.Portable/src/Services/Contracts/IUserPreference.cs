/*
 * Contract for user preferences: one call reads them, the other saves them from the settings page;
 * both return the preferences response.
 */
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Views;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IUserPreference
    {
        Task<ServiceResponse<UserPreferencesResponse>> GetUserPreference();

        Task<ServiceResponse<UserPreferencesResponse>> SetUserPreference(SettingPage SettingPage);
    }
}
