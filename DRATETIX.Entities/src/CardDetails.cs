/*
 * Identifies a card by id, external number and a VirtualCard string.
 */
namespace DRATETIX.Entities
{
    public class CardDetails
    {
        public string ExternalNumber { get; set; }
        public int CardId { get; set; }
        public string VirtualCard { get; set; }
    }
}
