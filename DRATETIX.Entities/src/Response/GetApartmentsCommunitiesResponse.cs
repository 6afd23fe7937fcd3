/*
 * Returns a property manager's details with lists of communities and apartments, each null unless
 * set.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class GetApartmentsCommunitiesResponse
    {
        public PropertyManagerDetails PropertyManagerDetails { get; set; }
        public List<Community> CommunityList { get; set; }
        public List<ApartmentDetails> ApartmentList { get; set; }
    }
}
