namespace DRATETIX.Entities
{
    /// <summary>
    /// EventValue is an int here, while LockEventData carries the same value as a string.
    /// </summary>
    public class AuditEventInfo
    {
        public int EventValue { get; set; }
        public string EventTime { get; set; }
        public string ShortEventCode { get; set; }
        public string EventCode { get; set; }
        /// <summary>
        /// Holds the entry matched in EntryLockOut.LockOutCode, or null when the code has no entry
        /// there.
        /// </summary>
        public AuditEvent AuditEvent { get; set; }
    }
}
