/*
 * Adds a Name to a UserPreferences id-and-value pair.
 */
namespace DRATETIX.Entities
{
    public class GetUserPreferences: UserPreferences
    {
        public string Name { get; set; }
    }
}
