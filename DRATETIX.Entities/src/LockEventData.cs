/*
 * Holds one lock event with its value and time, all as strings.
 */
namespace DRATETIX.Entities
{
    public class LockEventData
    {
        public string LockEvent { get; set; }
        public string EventValue { get; set; }
        public string EventTime { get; set; }
    }
}
