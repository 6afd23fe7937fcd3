/*
 * Describes one guest schedule slot for a cardholder: arrival and departure strings, an overnight
 * flag, recurring days starting as an empty list, and SchedId and AssocId.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public class GuestMultipleScheduleTime
    {
        public int CardHolderId { get; set; }
        public string ArrivalDateTime { get; set; }
        public string DepartureDateTime { get; set; }
        public bool IsOvernight { get; set; }
        public List<Days> Recurring { get; set; } = new List<Days>();
        public int SchedId { get; set; }
        public int AssocId { get; set; }        
    }
}
