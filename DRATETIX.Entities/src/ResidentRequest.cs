/*
 * Reuses every ResidentDetails field unchanged, adding nothing of its own.
 */
namespace DRATETIX.Entities
{
    public class ResidentRequest : ResidentDetails
    {
    }
}
