/*
 * Flat record tying a cardholder's name and id to a card, its external number, an apartment id and
 * a user id.
 */
namespace DRATETIX.Entities
{
    public class AuditOfflineLockData
    {
        public int CardHolderId { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public int CardId { get; set; }
        public string ExternalNumber { get; set; }
        public int ApartmentId { get; set; }
        public int UserId { get; set; }
    }
}
