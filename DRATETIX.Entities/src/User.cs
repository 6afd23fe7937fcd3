/*
 * Base user record with cardholder id, name, profile image, contacts, community number, building
 * id, resident type and access profile permissions; Resident, PropertyManager and
 * CardholderDetails extend it.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public class User
    {
        public int CardHolderId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ProfileImageUrl { get; set; }
        public string MobileNumber { get; set; }
        public string EmailId { get; set; }
        public string CommunityNumber { get; set; }
        public List<AccessProfilePermission> AccessProfilePermissionList { get; set; }
        public int BuildingId { get; set; }
        public ResidentType ResidentType { get; set; }
    }
}
