/*
 * Pairs an access profile's id and name with one permission id.
 */
namespace DRATETIX.Entities
{
    public class AccessProfilePermission
    {
        public int AccessProfileId { get; set; }
        public string AccessProfileName { get; set; }
        public int PermissionId { get; set; }
    }
}
