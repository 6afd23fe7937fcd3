/*
 * Contract that requests glimpse data for the given vObjectIds over a duration.
 */
using DRATETIX.Entities.Response;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IGlimpseManager
    {
        Task<ServiceResponse<GlimpseResponse>> GlimpseData(List<int> vObjectIds, int duration);
    }
}
