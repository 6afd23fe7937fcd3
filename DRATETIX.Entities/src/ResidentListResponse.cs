/*
 * Returns a list of residents, null unless set.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public class ResidentListResponse
    {
        public List<Resident> ResidentList { get; set; }
    }
}
