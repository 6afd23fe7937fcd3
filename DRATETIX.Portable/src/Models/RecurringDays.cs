/*
 * One selectable entry with an id, a name and a selected flag.
 */
namespace DRATETIX.Portable.Models
{
    public class RecurringDays
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
