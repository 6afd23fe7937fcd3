/*
 * Contract that submits a lock audit request and returns success, message and token status as one
 * tuple.
 */
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IAuditLockData
    {
        Task<(bool IsSuccess, string Message, TokenStatus tokenStatus)> AuditLockData(AuditLockDataRequest auditLockDataRequest);
    }
}
