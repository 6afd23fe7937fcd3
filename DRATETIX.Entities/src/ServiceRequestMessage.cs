/*
 * Groups a cardholder's service request messages under its CardHolderId and InstId.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public class ServiceRequestMessage
    {
        public int CardHolderId { get; set; }
        public int InstId { get; set; }
        public List<ServiceRequestDetails> ServiceRequestDetails { get; set; }
    }
}
