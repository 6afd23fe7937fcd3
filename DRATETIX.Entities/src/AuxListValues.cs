/*
 * Holds one selectable list entry as an id paired with a string value.
 */
namespace DRATETIX.Entities
{
    public class AuxListValues
    {
        public int SelectId { get; set; }
        public string SelectValue { get; set; }
    }
}
