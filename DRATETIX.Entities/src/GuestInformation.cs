/*
 * Describes one guest: contact details, arrival and departure strings, recurring days, privacy and
 * check-in flags, type, notes and per-slot schedules.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public  class GuestInformation
    {
        public int GuestId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Mobile { get; set; }
        public string EmailId { get; set; }
        public string ArrivalDate { get; set; }
        public string DepartureDate { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add days without a null check.
        /// </summary>
        public List<Days> Recurring { get; set; } = new List<Days>();      
        public bool IsPrivate { get; set; }
        public bool NotifyAtCheckIn { get; set; }
        public GuestType GuestType { get; set; }
        public string Notes { get; set; }
        public bool IsUpcoming { get; set; }
        public int AddedBy { get; set; }
        /// <summary>
        /// Unlike Recurring, this list has no initializer and stays null until set.
        /// </summary>
        public List<GuestMultipleScheduleTime> GuestMultipleScheduleTime { get; set; }
    }
}
