using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class UserInGeofenceRequest
    {
        public List<string> TokenList { get; set; }
        public List<int> BuildingIdList { get; set; }
    }
}
