/*
 * Adds an apartment name to the User fields.
 */
namespace DRATETIX.Entities
{
    public class Resident : User
    {
        public string ApartmentName { get; set; }
    }
}
