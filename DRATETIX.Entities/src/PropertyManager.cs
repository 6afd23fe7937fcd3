/*
 * Extends User with a community id and name, an app version, an external number and ParentInstID.
 */
namespace DRATETIX.Entities
{
    public class PropertyManager : User
    {
        public string CommunityName { get; set; }
        public int CommunityId { get; set; }
        public string AppLatestVersion { get; set; }
        public string ExternalNumber { get; set; }
        public int ParentInstID { get;set; }
    }
}
