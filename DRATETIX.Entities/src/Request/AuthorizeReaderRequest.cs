/*
 * Reports app and web API versions, whether the app was updated, device OS, maker and model, and
 * an IsPm flag.
 */
namespace DRATETIX.Entities.Request
{
    public class AuthorizeReaderRequest
    {
        public string AppVersion { get; set; }
        public string WebApiVersion { get; set; }
        public bool IsAppUpdated { get; set; }
        public string DeviceOs { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceModel { get; set; }
        public bool IsPm { get; set; }
    }
}
