/*
 * Carries a list of guest ids with one shared guest type and arrival and departure strings.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class EditMultipleGuestRequest
    {
        public GuestType GuestType { get; set; }
        public List<int> GuestIdList { get; set; }
        public string ArrivalDateTime { get; set; }
        public string DepartureDateTime { get; set; }
    }
}
