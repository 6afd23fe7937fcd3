/*
 * Names a lock by serial number together with an InstId.
 */
namespace DRATETIX.Entities.Request
{
    public class SyderoLockTourRequest
    {
        public string LockSerialNumber { get; set; }
        public int InstId { get; set; }
    }
}
