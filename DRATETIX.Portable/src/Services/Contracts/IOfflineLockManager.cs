/*
 * Contract for offline lock work: reading a lock's offline reader data, reporting offline access,
 * fetching tour and auditing data with a TourDataRequest, and pushing audit records for a BLE
 * reader.
 */
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Contracts
{
    public interface IOfflineLockManager
    {
        Task<ServiceResponse<OfflineLockDetail>> GetOfflineLockReaderData(OfflineLockRequest offlineRequest);

        Task<ResponseBase> ReportOfflineAccess(OfflineLockRequest offlineRequest);

        Task<ServiceResponse<TouringData>> GetSyderoLockTourData(TourDataRequest syderoLockTourRequest);

        /// <summary>
        /// Acknowledges tour data previously fetched by GetSyderoLockTourData.
        /// </summary>
        Task<ServiceResponse<bool>> SyderoLockTourAcknowledgment(SyderoLockTourAcknowledgmentRequest request);

        /// <summary>
        /// Takes the same TourDataRequest type as GetSyderoLockTourData but returns auditing data.
        /// </summary>
        Task<ServiceResponse<AuditingData>> GetAuditingData(TourDataRequest request);

        /// <summary>
        /// Returns a plain bool instead of a ServiceResponse.
        /// </summary>
        Task<bool> PushAuditLockData(List<Audits> auditsList, BLEReaderDetails bLEReaderDetails);
    }
}
