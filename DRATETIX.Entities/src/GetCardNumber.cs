/*
 * Pairs a card id with its card number string.
 */
namespace DRATETIX.Entities
{
    public class GetCardNumber
    {
        public int CardId { get; set; }
        public string CardNumber { get; set; }
    }
}
