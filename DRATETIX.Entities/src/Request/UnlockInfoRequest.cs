namespace DRATETIX.Entities.Request
{
    public class UnlockInfoRequest
    {
        public string VirtualCard { get; set; }
        public string LockSerial { get; set; }
        public int LockOwnerInstId { get; set; }
    }
}
