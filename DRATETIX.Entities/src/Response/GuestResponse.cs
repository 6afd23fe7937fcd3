/*
 * Returns guest details and their schedule slots as two separate lists.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class GuestResponse
    {
        public List<GuestInformation> GuestDetailsList { get; set; }
        public List<GuestMultipleScheduleTime> MultipleScheduleTime { get; set; }
    }
}
