/*
 * Pairs an attribute id with its value, kept as a string.
 */
namespace DRATETIX.Entities
{
    public class DeviceAttribute
    {
        public int AttributeID { get; set; }
        public string AttributeValue { get; set; }
    }
}
