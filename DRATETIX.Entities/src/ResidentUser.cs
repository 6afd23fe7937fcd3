/*
 * Extends Resident with apartment and community ids and names, string move dates, resident type,
 * integer FriendsAndFamily and Pets, an app version, an external number and ParentInstID.
 */
namespace DRATETIX.Entities
{
    public class ResidentUser : Resident
    {
        public int ApartmentId { get; set; }
        public string MoveInDate { get; set; }
        public string MoveOutDate { get; set; }
        public ResidentType ResidentType { get; set; }
        public int FriendsAndFamily { get; set; }
        public int Pets { get; set; }
        public string CommunityName { get; set; }
        public int CommunityId { get; set; }
        public string AppLatestVersion { get; set; }
        public string ExternalNumber { get; set; }
        public int ParentInstID { get; set; }
    }
}
