/*
 * Holds a service UUID, a reader id, an int flag, three bool flags and two short values, TxPower
 * and CalculatedTX, for one reader.
 */
namespace DRATETIX.Portable.Models
{
    public class ScanRecord
    {
        public string ServiceUUID { get; set; }
        public int ReaderId { get; set; }
        public int GaldarixFlag { get; set; }
        public bool DPSFlag { get; set; }
        public bool REXFlag { get; set; }
        public short TxPower { get; set; }
        public short CalculatedTX { get; set; }
        public bool EPAckFlag { get; set; }
    }
}
