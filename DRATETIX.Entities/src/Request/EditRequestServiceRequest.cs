/*
 * Pairs a MessageID with a RequestServiceRequest payload.
 */
namespace DRATETIX.Entities.Request
{
    public class EditRequestServiceRequest
    {
        public int MessageID { get; set; }
        public RequestServiceRequest ServiceRequest { get; set; }
    }
}
