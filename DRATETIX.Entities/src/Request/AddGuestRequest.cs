/*
 * Request to add one or more guests, given as basic user information, sharing one schedule,
 * recurrence, privacy and notification settings and guest type.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class AddGuestRequest
    {
        public List<UserBasicInformation> GuestDetails { get; set; }
        public string ArrivalDateTime { get; set; }
        public string DepartureDateTime { get; set; }
        public List<Days> Recurring { get; set; }
        public bool IsPrivate { get; set; }
        public bool NotifyAtCheckIn { get; set; }
        public GuestType GuestType { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Starts empty, so a request that omits it still has a usable list.
        /// </summary>
        public List<GuestMultipleScheduleTime> MultipleScheduleTime { get; set; } = new List<GuestMultipleScheduleTime>();
    }
}
