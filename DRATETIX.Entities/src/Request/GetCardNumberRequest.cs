/*
 * Pairs an InsId with a card number string.
 */
namespace DRATETIX.Entities.Request
{
    public class GetCardNumberRequest
    {
        public int InsId { get; set; }
        public string CardNumber { get; set; }
    }
}
