/*
 * Returns named user preferences as a list, null unless set.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class UserPreferencesResponse
    {
        public List<GetUserPreferences> UserPreferencesList { get; set; }
    }
}
