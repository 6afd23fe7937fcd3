using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class UserPreferncesRequest
    {
        public List<UserPreferences> UserPreferences { get; set; }
    }
}
