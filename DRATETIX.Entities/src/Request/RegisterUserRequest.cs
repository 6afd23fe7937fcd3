/*
 * Registration request combining email, mobile and user type, a temporary and a new PIN, and
 * device and app details; every field except IsAppStoreBuild is a string, including UserType.
 */
namespace DRATETIX.Entities.Request
{
    public class RegisterUserRequest
    {
        public string EmailId { get; set; }
        public string TemporaryPin { get; set; }
        public string NewPin { get; set; }
        public string UserType { get; set; }
        public string MobileNumber { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceBuildId { get; set; }
        public string DeviceManufacturer { get; set; }
        public string AppVersion { get; set; }
        public string WebApiVersion { get; set; }
        public string DeviceRegistrationID { get; set; }
        public string DeviceOs { get; set; }
        public bool IsAppStoreBuild { get; set; }
    }
}
