/*
 * Returns a security token, whether the user is registered, and the user type.
 */
namespace DRATETIX.Entities.Response
{
    public class ValidateUserResponse
    {
        public string SecurityToken { get; set; }
        public bool IsRegistered { get; set; }
        public UserType UserType { get; set; }
    }
}
