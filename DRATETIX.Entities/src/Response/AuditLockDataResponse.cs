/*
 * Declares no members, so it carries no data of its own.
 */
namespace DRATETIX.Entities.Response
{
    public class AuditLockDataResponse
    {

    }
}
