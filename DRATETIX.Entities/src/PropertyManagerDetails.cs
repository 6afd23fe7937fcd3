/*
 * Adds a cardholder id, profile image URL and community number to basic user information.
 */
namespace DRATETIX.Entities
{
    public class PropertyManagerDetails : UserBasicInformation
    {
        public int CardHolderId { get; set; }
        public string ProfileImageUrl { get; set; }
        public string CommunityNumber { get; set; }

    }
}
