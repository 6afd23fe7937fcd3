/*
 * Plain model describing the device and build: model, manufacturer, app and web API versions, OS
 * version and a production-build flag.
 */
namespace DRATETIX.Portable.Models
{
    public class DeviceInfo
    {
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string AppVersion { get; set; }
        public string WebApiVersion { get; set; }
        public string DeviceOSVersion { get; set; }
        public bool IsPrductionBuild { get; set; }
    }
}
