/*
 * Carries guests as basic user information with their schedule slots, plus one guest type and
 * privacy and check-in notification flags shared by all.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class EditVisitorsWithSchedulingRequest
    {
    public List<UserBasicInformation> GuestDetails { get; set; }
    public List<GuestMultipleScheduleTime> MultipleScheduleTime { get; set; }
    public GuestType GuestType { get; set; }
    public bool IsPrivate { get; set; }
    public bool NotifyAtCheckIn { get; set; }
    }
}
