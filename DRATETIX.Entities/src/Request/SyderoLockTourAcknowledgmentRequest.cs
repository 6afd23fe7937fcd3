namespace DRATETIX.Entities.Request
{
    /// <summary>
    /// Same shape as SyderoLockTourRequest; the two are kept as separate types.
    /// </summary>
    public class SyderoLockTourAcknowledgmentRequest
    {
        public string LockSerialNumber { get; set; }
        public int InstId { get; set; }
    }
}
