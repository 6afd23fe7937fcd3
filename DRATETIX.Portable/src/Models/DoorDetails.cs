/*
 * Plain model for one door, combining its id, description, serial number and signal value with a
 * progress value, an ActionType status, a message and a retry counter.
 */
namespace DRATETIX.Portable.Models
{
    public class DoorDetails
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public double ProgressValue { get; set; }

        public ActionType Status { get; set; }

        public bool IsBluetoothOn { get; set; }

        public string SerialNumber { get; set; }

        public int ReaderFlag { get; set; }

        public int RSSI { get; set; }

        public string Message { get; set; }

        public int RetryCounter { get; set; }
    }
}
