/*
 * Returns an integer key, its string value and a property name.
 */
namespace DRATETIX.Entities
{
    public class KeyValueResponse
    {
        public int Key { get; set; }
        public string Value { get; set; }
        public string PropertyName { get; set; }
    }
}
