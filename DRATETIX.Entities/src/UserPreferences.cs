/*
 * Stores one preference as an integer ID and an integer value.
 */
namespace DRATETIX.Entities
{
    public class UserPreferences
    {
        public int ID { get; set; }
        public int Value { get; set; }
    }
}
