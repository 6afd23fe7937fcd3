/*
 * Returns a security token, a virtual card string, an integer PIN, and the cardholder and card
 * details.
 */
namespace DRATETIX.Entities.Response
{
    public class RegisterUserResponse
    {
        public string SecurityToken { get; set; }
        public string VirtualCard { get; set; }
        public int Pin { get; set; }
        public CardholderDetails CardholderDetails { get; set; }
        public CardDetails CardDetails { get; set; }
    }
}
