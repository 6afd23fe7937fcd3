/*
 * Edits one guest by GuestId, reusing basic user information for contact fields and adding
 * schedule strings, recurrence, flags, type, notes and per-slot schedules.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class EditGuestRequest: UserBasicInformation
    { 
        public int GuestId { get; set; }
        public string ArrivalDateTime { get; set; }
        public string DepartureDateTime { get; set; }
        public List<Days> Recurring { get; set; }
        public bool IsPrivate { get; set; }
        public bool NotifyAtCheckIn { get; set; }
        public GuestType GuestType { get; set; }
        public string Notes { get; set; }
        public List<GuestMultipleScheduleTime> MultipleScheduleTime { get; set; }
    }
}
