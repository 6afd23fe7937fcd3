/*
 * Adds a user type and a validity window, held as strings, to basic user information.
 */
namespace DRATETIX.Entities
{
    public class ApartmentKeys : UserBasicInformation
    {
        public string UserType { get; set; }
        public string ValidityFrom { get; set; }
        public string ValidityTo { get; set; }
    }
}
