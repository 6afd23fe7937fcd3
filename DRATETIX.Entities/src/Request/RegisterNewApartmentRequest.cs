/*
 * Wraps user registration details with an apartment cardholder id.
 */
namespace DRATETIX.Entities.Request
{
    public class RegisterNewApartmentRequest
    {
        public RegisterUserRequest UserDetails { get; set; }
        public int ApartmentCardHolderId { get; set; }
    }
}
