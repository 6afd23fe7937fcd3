/*
 * Carries a community's ids with its offset and current time as strings, plus one reader's
 * location, number, designator and unsigned VObjectId.
 */
namespace DRATETIX.Entities
{
    public class CommunityInformation
    {
        public string CommunityNumber { get; set; }
        public int CommunityId { get; set; }
        public string CommunityOffsetTime { get; set; }
        public string CommunityCurrentTime { get; set; }
        public string LocationId { get; set; }
        public int ReaderNumber { get; set; }
        public string ReaderDesignator { get; set; }
        public uint VObjectId { get; set; }
    }
}
