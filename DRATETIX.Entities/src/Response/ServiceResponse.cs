/*
 * Adds a typed Data payload to the common response fields.
 */
namespace DRATETIX.Entities.Response
{
    public class ServiceResponse<T>: ResponseBase
    {
        public T Data { get; set; }
    }
}
