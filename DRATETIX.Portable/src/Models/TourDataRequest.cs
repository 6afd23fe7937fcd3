/*
 * Request values for tour data: InstId, reader number, serial number, identifier, model type and
 * an AppVersion typed as Guid.
 */
using System;

namespace DRATETIX.Portable.Models
{
    public class TourDataRequest
    {
        public int InstId { get; set; }
        public string ReaderNumber { get; set; }
        public string SerialNumber { get; set; }
        public Guid AppVersion { get; set; }
        public string Identifier { get; set; }
        public string ModelType { get; set; }

    }
}
