/*
 * Records one notification: its id, subject, body and a date kept as a string.
 */
namespace DRATETIX.Entities
{
    public class NotificationHistory
    {
        public int NotificationId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string NotificationDate { get; set; }
    }
}
