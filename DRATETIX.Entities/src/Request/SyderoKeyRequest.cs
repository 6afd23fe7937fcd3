namespace DRATETIX.Entities.Request
{
    /// <summary>
    /// CounterIncrement is added to the Counter in SyderoKeyResponse.
    /// </summary>
    public class SyderoKeyRequest
    {
        public int InstId { get; set; }
        public string SerialNumber { get; set; }
        public string ReaderNumber { get; set; }
        public int CounterIncrement { get; set; }
    }
}
