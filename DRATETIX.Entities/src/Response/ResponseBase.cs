/*
 * Base for responses: success flag, message and token status.
 */
namespace DRATETIX.Entities.Response
{
    public class ResponseBase
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public TokenStatus TokenStatus { get; set; }
    }
}
