/*
 * Holds one permission entry with its ids, its name and a selection flag.
 */
namespace DRATETIX.Portable.Models
{
    public class AccessPermission
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int PermissionId { get; set; }

        public bool IsSelected { get; set; }
    }
}
