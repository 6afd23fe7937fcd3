/*
 * Identifies a user by type, email and mobile number.
 */
namespace DRATETIX.Entities.Request
{
    public class GetApartmentsCommunitiesRequest
    {
        public UserType UserType { get; set; }
        public string EmailId { get; set; }
        public string MobileNumber { get; set; }
    }
}
