/*
 * Groups values for one lock: its serial number, key and token strings, identifiers, InstId,
 * reader name, model type, last tour index and the matching BLEReaderDetails. TouringData extends
 * it.
 */
namespace DRATETIX.Portable.Models
{
    public class LockData
    {
        public string LockSerialNumber { get; set; }
        public int LastTourIndex { get; set; }
        public string TempKey { get; set; }
        public string Identifier { get; set; }
        public string SiteKey { get; set; }
        public int InstId { get; set; }
        public string ReaderName { get; set; }
        public string SyderoSecurityToken { get; set; }
        public string ModelType { get; set; }
        public string Duid { get; set; }
        public BLEReaderDetails ReaderDetails { get; set; }
    }
}
