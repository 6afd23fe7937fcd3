namespace DRATETIX.Entities.Request
{
    public class ValidateUserRequest
    {
        public string EmailId { get; set; }
        public string MobileNumber { get; set; }
    }
}
