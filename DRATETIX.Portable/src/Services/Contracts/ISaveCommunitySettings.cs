/*
 * Contract that selects a community from the given page and returns a bool.
 */
using DRATETIX.Portable.Views;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface ISaveCommunitySettings
    {
        Task<bool> SelectCommunity(SelectCommunitiesPage SelectCommunitiesPage);
    }
}
