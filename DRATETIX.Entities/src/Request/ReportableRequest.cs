namespace DRATETIX.Entities.Request
{
    /// <summary>
    /// One offline-lock access, reported to ReportOfflineAccess.
    /// </summary>
    public class ReportableRequest
    {
        public CardDetails CardDetails { get; set; }
        public ushort Major { get; set; }
        public ushort Minor { get; set; }
        public int Rssi { get; set; }
        public string ReaderDesignator { get; set; }
        public string DeviceTime { get; set; }
        public int TimezoneOffset { get; set; }
        public string AppVersion { get; set; }
        public CardholderDetails CardholderDetails { get; set; }
        public string OSVersion { get; set; }
        public string PhoneModel { get; set; }
        public string CommunityNumber { get; set; }
        public string LockSerial { get; set; }
        public bool SequenceReset { get; set; }
        public EntryLockoutCode EntryLockoutCode { get; set; }
    }
}
