/*
 * Minimal user record with cardholder id, name, mobile and email, used as a base by several types.
 */
namespace DRATETIX.Entities
{
    public class UserBasicInformation
    {
        public int CardHolderId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MobileNumber { get; set; }
        public string EmailId { get; set; }
    }
}
