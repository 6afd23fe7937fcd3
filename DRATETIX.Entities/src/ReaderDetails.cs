/*
 * ReaderDetails describes one reader: ids, type, assignment flag, its valid keys, RSSI and
 * sensitivity settings as shorts, and identifying strings; ReaderValidKey is a ValidKey tagged
 * with a reader id.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public class ReaderDetails
    {
        public int ReaderId { get; set; }
        public int ReaderType { get; set; }
        public int CompanyID { get; set; }
        public bool IsAssigned { get; set; }
        public List<ValidKey> ValidKeys { get; set; }
        public short PresenceRssi { get; set; }
        public short FastScanRssi { get; set; }
        public short ActionRssi { get; set; }
        public string BLEOfflineGuid { get; set; }
        public bool NCBLEIntentRequired { get; set; }
        public short Sensitivity { get; set; }
        /// <summary>
        /// Nullable, unlike the other ids, so a reader can carry no vObjectID.
        /// </summary>
        public int? vObjectID { get; set; }
        public int BuildingId { get; set; }
        public string Description { get; set; }
        public string ReaderDesignator { get; set; }
        public string SerialNumber { get; set; }
    }

    public class ReaderValidKey:ValidKey
    {
        public int ReaderId { get; set; }
    }
}
