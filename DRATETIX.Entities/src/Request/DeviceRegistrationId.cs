/*
 * Wraps a single device registration id string for a request.
 */
namespace DRATETIX.Entities.Request
{
    public class DeviceRegistrationId
    {
        public string RegistrationId { get; set; }
    }
}
