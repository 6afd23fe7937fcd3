/*
 * Joins a cardholder id, security token and card external number with an InstID, device
 * registration id and maker, an app-store flag, email and mobile.
 */
namespace DRATETIX.Entities
{
    public class UserDetails
    {
        public int CardholderId { get; set; }
        public string SecurityToken { get; set; }
        public string CardExternalNumber { get; set; }
        public int InstID { get; set; }
        public string DeviceRegistrationID { get; set; }
        public string DeviceManufacturer { get; set; }
        public bool IsAppStoreBuild { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
    }
}
