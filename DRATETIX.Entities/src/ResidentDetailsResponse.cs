/*
 * ResidentDetails extends Resident with DateTime move dates, contacts, resident type, and integer
 * FriendsAndFamily and Pets; ResidentDetailsResponse wraps a ResidentUser, not a ResidentDetails.
 */
using System;

namespace DRATETIX.Entities
{
    public class ResidentDetails : Resident
    {
        public DateTime MoveInDate { get; set; }
        public DateTime MoveOutDate { get; set; }
        public string MobileNo { get; set; }
        public string Email { get; set; }
        public ResidentType ResidentType { get; set; }
        public int FriendsAndFamily { get; set; }
        public int Pets { get; set; }
    }

    public class ResidentDetailsResponse
    {
        public ResidentUser ResidentDetails { get; set; }
    }
}
