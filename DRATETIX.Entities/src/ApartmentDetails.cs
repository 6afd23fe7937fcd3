/*
 * Extends UserBasicInformation with a cardholder's apartment, its community and residency dates,
 * adding only settable properties.
 */
namespace DRATETIX.Entities
{
    public class ApartmentDetails : UserBasicInformation
    {
        public int CardHolderId { get; set; }
        public string ProfileImageUrl { get; set; }
        public int ApartmentId { get; set; }
        public string ApartmentName { get; set; }
        /// <summary>
        /// Move-in and move-out dates are strings, so no date format or parsing is enforced here.
        /// </summary>
        public string MoveInDate { get; set; }
        public string MoveOutDate { get; set; }
        public ResidentType ResidentType { get; set; }
        public int CommunityId { get; set; }
        public string CommunityName { get; set; }
        public string CommunityNumber { get; set; }
    }
}
