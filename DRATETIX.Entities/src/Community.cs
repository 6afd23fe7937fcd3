/*
 * Locates a community by number, address and coordinates; the iOS and Android radius values and
 * the building id are strings, not numbers.
 */
namespace DRATETIX.Entities
{
    public class Community
    {
        public int CommunityID { get; set; }
        public string CommunityNumber { get; set; }
        public string CommunityAddress { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string IosRadius { get; set; }
        public string AndroidRadius { get; set; }
        public string BuildingID { get; set; }
    }
}
