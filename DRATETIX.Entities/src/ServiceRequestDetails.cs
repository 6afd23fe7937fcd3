/*
 * Holds one message's id, subject and text with an InstId.
 */
namespace DRATETIX.Entities
{
    public class ServiceRequestDetails
    {
        public int MessageId { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public int InstId { get; set; }
    }
}
