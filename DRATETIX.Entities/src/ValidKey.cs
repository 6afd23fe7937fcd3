/*
 * Pairs a BleKey string with a ValidDate, also a string.
 */
namespace DRATETIX.Entities
{
    public class ValidKey
    {
        public string BleKey { get; set; }
        public string ValidDate { get; set; }
    }
}
