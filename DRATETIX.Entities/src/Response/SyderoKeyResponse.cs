namespace DRATETIX.Entities.Response
{
    /// <summary>
    /// Counter is a long; SyderoKeyRequest asks for an increment to it as an int.
    /// </summary>
    public class SyderoKeyResponse
    {
        public string SiteKey { get; set; }
        public bool IsResidential { get; set; }
        public string TempKey { get; set; }
        public long Counter { get; set; }
    }
}
