/*
 * Fetches unlock and touring data for offline locks from a web API, and reports lock access and
 * lock audit events back to it. Each public method builds a request from its argument plus the
 * shared App.appData (virtual card, user data, device info, security token). It posts that request
 * through the one IRestClient resolved in the constructor and maps the ServiceResponse it gets
 * back into the caller's type. The audit and tour methods first fetch a site key and temp key,
 * then derive a security token locally with BleUtilities. Every method catches all exceptions and
 * returns null, or false for PushAuditLockData.
 */
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Concrete
{
    public class OfflineLockManager : IOfflineLockManager
    {
        /// <summary>
        /// Shared by every method; its BaseUrl is set once in the constructor, so the endpoint
        /// names passed to PostAsync are relative paths under it.
        /// </summary>
        private IRestClient restClient;
        public OfflineLockManager()
        {
            // Resolved from the Autofac container at construction, so App.ApplicationContainer
            // must already be built before this class is created.
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            restClient.BaseUrl = "https://www.appservice.example/DratetixAppApi/api/";
        }

        /// <summary>
        /// Asks the OfflineLockInfo endpoint for the data needed to open the lock in
        /// offlineRequest.ReaderDetails, identified by its serial number and owning company ID
        /// together with the user's virtual card. Returns null when app data, user data, the
        /// request or its reader details are missing, when the call returns nothing or no Data, or
        /// on any exception; a reply marked unsuccessful is passed on with its message and no Data.
        /// </summary>
        public async Task<ServiceResponse<OfflineLockDetail>> GetOfflineLockReaderData(OfflineLockRequest offlineRequest)
        {
            if (App.appData == null ||
                App.appData.UserData == null ||
                offlineRequest == null || offlineRequest.ReaderDetails == null)
            {
                return null;
            }
            try
            {
                var response = new ServiceResponse<OfflineLockDetail>();
                var request = new UnlockInfoRequest
                {
                    VirtualCard = App.appData.VirtualCard,
                    LockSerial = offlineRequest.ReaderDetails.SerialNumber,
                    LockOwnerInstId = offlineRequest.ReaderDetails.CompanyID
                };
                var offlineUnLockResponse = await restClient.PostAsync<UnlockInfoRequest, ServiceResponse<UnlockOfflineLockResponse>>("OfflineLockInfo", request, App.appData.SecurityToken);
                // The unsuccessful case is checked before the Data check below so its message
                // reaches the caller even when the reply carries no Data.
                if (offlineUnLockResponse != null && !offlineUnLockResponse.IsSuccess)
                {
                    response.IsSuccess = offlineUnLockResponse.IsSuccess;
                    response.Message = offlineUnLockResponse.Message;
                    return response;
                }

                if (offlineUnLockResponse == null || offlineUnLockResponse.Data == null)
                {
                    return null;
                }
                var itemResponse = offlineUnLockResponse.Data;
                // Copies the server's fields one to one; nothing is computed locally here, unlike
                // GetAuditingData where the security token is generated on the device.
                var offlineLockDetail = new OfflineLockDetail()
                {
                    SyderoSecurityToken = itemResponse.SyderoSecurityToken,
                    TempKey = itemResponse.TempKey,
                    UnlockServerCommand = itemResponse.UnlockServerCommand,
                    Duid = itemResponse.Duid,
                    ResetServerCommand = itemResponse.ResetServerCommand,
                    UnlockServerCommandSeq0 = itemResponse.UnlockServerCommandSeq0
                };
                response.Data = offlineLockDetail;
                // IsSuccess is true at this point, since an unsuccessful reply already returned
                // above.
                response.IsSuccess = offlineUnLockResponse.IsSuccess;
                return response;
            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// Sends an audit record of an offline access to the ReportOfflineAccess endpoint,
        /// combining card and cardholder data, device OS and model, reader data and the request's
        /// SequenceReset and EntryLockoutCode. Unlike GetOfflineLockReaderData it also requires
        /// App.appData.DeviceInfo. On success the inner Data is returned; on an unsuccessful reply
        /// the reply itself is returned as a ResponseBase so its message survives; null means a
        /// missing input, no reply, or an exception.
        /// </summary>
        public async Task<ResponseBase> ReportOfflineAccess(OfflineLockRequest offlineRequest)
        {
            if (App.appData == null ||
                App.appData.UserData == null ||
                offlineRequest == null || offlineRequest.ReaderDetails == null ||
                App.appData.DeviceInfo == null)
            {
                return null;
            }
            var user = App.appData.UserData;
            var readerDetails = offlineRequest.ReaderDetails;
            var deviceInfo = App.appData.DeviceInfo;

            try
            {
                // A missing vObjectID leaves devNum at 0, so both Major and Minor are sent as 0.
                UInt32 devNum = 0;
                if (offlineRequest.ReaderDetails.vObjectID.HasValue)
                {
                    devNum = (UInt32)offlineRequest.ReaderDetails.vObjectID.Value;
                }
                // The 32-bit number is split into two 16-bit halves. BitConverter follows the
                // machine's byte order, so on a little-endian device 65538 (0x00010002) gives
                // minor 2 from the low half and major 1 from the high half.
                byte[] by = BitConverter.GetBytes(devNum);
                UInt16 minor = BitConverter.ToUInt16(by, 0);
                UInt16 major = BitConverter.ToUInt16(by, 2);

                // DeviceTime is local time in Constants.DateFormat, and TimezoneOffset is the
                // local UTC offset in whole minutes with its sign flipped: a device at UTC+2 sends
                // -120, one at UTC-5 sends 300.
                var auditingRequest = new ReportableRequest
                {
                    CardDetails = new CardDetails
                    {
                        VirtualCard = App.appData.VirtualCard,
                        CardId = user.CardId,
                        ExternalNumber = user.ExternalNumber
                    },
                    Major = major,
                    Minor = minor,
                    Rssi = readerDetails.EPRSSI,
                    ReaderDesignator = readerDetails.ReaderDesignator,
                    DeviceTime = DateTime.Now.ToString(Constants.DateFormat),
                    TimezoneOffset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes * -1,
                    AppVersion = user.CurrentAppVersion,

                    CardholderDetails = new CardholderDetails
                    {
                        FirstName = user.FirstName,
                        LastName = user.LastName,
                        CardHolderId = user == null ? 0 : user.CardHolderId,
                        InstId = user == null ? 0 : user.CompanyId
                    },
                    OSVersion = App.appData.DeviceInfo.DeviceOSVersion,
                    PhoneModel = App.appData.DeviceInfo.Model,
                    CommunityNumber = readerDetails.CommunityNumber,
                    LockSerial = readerDetails.SerialNumber,
                    SequenceReset = offlineRequest.SequenceReset,
                    EntryLockoutCode = offlineRequest.EntryLockoutCode,
                };
                var auditingResponse = await restClient.PostAsync<ReportableRequest, ServiceResponse<ResponseBase>>("ReportOfflineAccess", auditingRequest, App.appData.SecurityToken);
                if (auditingResponse == null || !auditingResponse.IsSuccess)
                {
                    return auditingResponse;
                }
                return auditingResponse.Data;
            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// Builds the data needed to read audits from a lock. It posts the request's institution,
        /// reader number and serial number to the SyderoKey endpoint, then combines the returned
        /// site key and temp key with the request's fields. No audit records are fetched here; the
        /// result carries keys and a locally generated security token. App.appData and its UserData
        /// are read without checks, so a null there ends in the catch and a null result.
        /// </summary>
        public async Task<ServiceResponse<AuditingData>> GetAuditingData(TourDataRequest request)
        {
            var response = new ServiceResponse<AuditingData>();

            try
            {
                var siteKeyRequest = new SyderoKeyRequest
                {
                    InstId = request.InstId,
                    ReaderNumber = request.ReaderNumber,
                    SerialNumber = request.SerialNumber
                };
                var syderokeyResponse = await restClient.PostAsync<SyderoKeyRequest, ServiceResponse<SyderoKeyResponse>>("SyderoKey", siteKeyRequest, App.appData.SecurityToken);
                // The Data check comes first, so an unsuccessful reply without Data yields null
                // rather than the server's message; only an unsuccessful reply that still has Data
                // reaches the next branch, which returns IsSuccess false with the message.
                if (syderokeyResponse == null || syderokeyResponse.Data == null)
                {
                    return null;
                }
                if (!syderokeyResponse.IsSuccess)
                {
                    response.Message = syderokeyResponse.Message;
                    return response;
                }
                // The virtual card string must parse as a Guid, or the constructor throws and the
                // method returns null. Format "n" writes it as 32 hex digits with no hyphens, and
                // that lowercase form is both sent as Duid and fed to the token generator.
                var duid = new Guid(App.appData.VirtualCard);
                var duidVal = duid.ToString("n").ToLower();

                // The security token is derived on the device by
                // BleUtilities.GenerateSecurityToken from the Duid, site key, temp key, the
                // server's counter and the cardholder ID; LastTourIndex starts at 0.
                var data = new AuditingData()
                {
                    InstId = request.InstId,
                    Identifier = request.Identifier,
                    LockSerialNumber = request.SerialNumber,
                    SiteKey = syderokeyResponse.Data.SiteKey,
                    ReaderName = request.ReaderNumber,
                    TempKey = syderokeyResponse.Data.TempKey,
                    ModelType = request.ModelType,
                    LastTourIndex = 0,
                    Duid = duidVal,
                    SyderoSecurityToken = BleUtilities.GenerateSecurityToken(duidVal, syderokeyResponse.Data.SiteKey, syderokeyResponse.Data.TempKey, syderokeyResponse.Data.Counter, App.appData.UserData.CardHolderId)
                };
                response.Data = data;
                response.IsSuccess = true;
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same first step as GetAuditingData, followed by a second call to the SyderoLockTour
        /// endpoint with the institution and lock serial number; its SyderoLockTourList becomes
        /// TouringCommand. The calls run in this order, and a failure of the first returns before
        /// the second is made.
        /// </summary>
        public async Task<ServiceResponse<TouringData>> GetSyderoLockTourData(TourDataRequest request)
        {
            var response = new ServiceResponse<TouringData>();

            try
            {
                var siteKeyRequest = new SyderoKeyRequest
                {
                    InstId = request.InstId,
                    ReaderNumber = request.ReaderNumber,
                    SerialNumber = request.SerialNumber
                };
                var syderokeyResponse = await restClient.PostAsync<SyderoKeyRequest, ServiceResponse<SyderoKeyResponse>>("SyderoKey", siteKeyRequest, App.appData.SecurityToken);
                if (syderokeyResponse == null || syderokeyResponse.Data == null)
                {
                    return null;
                }
                if (!syderokeyResponse.IsSuccess)
                {
                    response.Message = syderokeyResponse.Message;
                    return response;
                }

                var tourRequest = new SyderoLockTourRequest
                {
                    InstId = request.InstId,
                    LockSerialNumber = request.SerialNumber
                };

                var tourResponse = await restClient.PostAsync<SyderoLockTourRequest, ServiceResponse<SyderoLockTourResponse>>("SyderoLockTour", tourRequest, App.appData.SecurityToken);
                // IsSuccess comes from the tour call; a failed tour reply returns its message with
                // no Data, and the keys fetched before are discarded.
                response.IsSuccess = tourResponse.IsSuccess;
                if (!tourResponse.IsSuccess)
                {
                    response.Message = tourResponse.Message;
                    return response;
                }

                // Same Duid derivation as in GetAuditingData.
                var duid = new Guid(App.appData.VirtualCard);
                var duidVal = duid.ToString("n").ToLower();

                var data = new TouringData()
                {
                    InstId = request.InstId,
                    Identifier = request.Identifier,
                    LockSerialNumber = request.SerialNumber,
                    SiteKey = syderokeyResponse.Data.SiteKey,
                    ReaderName = request.ReaderNumber,
                    TempKey = syderokeyResponse.Data.TempKey,
                    ModelType = request.ModelType,
                    TouringCommand = tourResponse.Data.SyderoLockTourList,
                    LastTourIndex = 0,
                    Duid = duidVal,
                    SyderoSecurityToken = BleUtilities.GenerateSecurityToken(duidVal, syderokeyResponse.Data.SiteKey, syderokeyResponse.Data.TempKey, syderokeyResponse.Data.Counter, App.appData.UserData.CardHolderId)
                };
                response.Data = data;
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Forwards the acknowledgment request unchanged to the SyderoLockTourAcknowledgment
        /// endpoint and returns its reply as is, which may be null; an exception is written to the
        /// error log and turns into null.
        /// </summary>
        public async Task<ServiceResponse<bool>> SyderoLockTourAcknowledgment(SyderoLockTourAcknowledgmentRequest request)
        {
            try
            {
                return await restClient.PostAsync<SyderoLockTourAcknowledgmentRequest, ServiceResponse<bool>>("SyderoLockTourAcknowledgment", request, App.appData.SecurityToken);
            }
            catch (Exception exception)
            {
                LogWriter.WriteLog(LogType.Error, "SyderoLockTourAcknowledgment", "Error while loading HomePage", exception, false);
                return null;
            }
        }
        /// <summary>
        /// Turns a lock's raw audit entries into event records and posts them to the AuditLockData
        /// endpoint. They are tagged with the lock serial, the Major/Minor halves of vObjectID and
        /// the negated UTC offset in minutes, computed as in ReportOfflineAccess. Returns true only
        /// when a reply arrives and reports success; a null reader, a failed call or any exception
        /// gives false.
        /// </summary>
        public async Task<bool> PushAuditLockData(List<Audits> auditsList, BLEReaderDetails reader)
        {
            try
            {
                if (reader == null)
                {
                    return false;
                }
                UInt32 devNum = 0;
                if (reader.vObjectID.HasValue)
                {
                    devNum = (UInt32)reader.vObjectID.Value;
                }
                byte[] by = BitConverter.GetBytes(devNum);
                UInt16 minor = BitConverter.ToUInt16(by, 0);
                UInt16 major = BitConverter.ToUInt16(by, 2);
                var auditLockDataRequest = new AuditLockDataRequest()
                {
                    LockSerial = reader.SerialNumber,
                    Major = major,
                    Minor = minor,
                    BuildingOffsetTime = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes * -1,
                    LockEventDataList = new List<LockEventData>()
                };

                LockEventData lockEventData = null;
                // Audits are paired by time. An entry whose time equals the pending event's time
                // becomes that event's value. Otherwise the pending event is sent without a value
                // and a new one starts. For entries (t1,A),(t1,B),(t2,C) the result is {t1,A,B}
                // and {t2,C}.
                if (auditsList != null)
                {
                    // Each entry either starts a pending event, completes the pending one as its
                    // value, or sends it unpaired and starts a new one; at most one event is
                    // pending at a time.
                    for (int i = 0; i <= auditsList.Count - 1; i++)
                    {
                        Audits auditsData = auditsList[i];
                        if (lockEventData == null)
                        {
                            lockEventData = new LockEventData()
                            {
                                EventTime = auditsData.Time,
                                LockEvent = auditsData.Event
                            };
                        }
                        else if (!string.IsNullOrWhiteSpace(lockEventData.EventTime) && string.IsNullOrWhiteSpace(lockEventData.EventValue))
                        {
                            // Times are compared with ==, so only exactly equal time values pair.
                            if (auditsData.Time == lockEventData.EventTime)
                            {
                                lockEventData.EventValue = auditsData.Event;
                                auditLockDataRequest.LockEventDataList.Add(lockEventData);
                                lockEventData = null;
                            }
                            else
                            {
                                auditLockDataRequest.LockEventDataList.Add(lockEventData);
                                lockEventData = new LockEventData()
                                {
                                    EventTime = auditsData.Time,
                                    LockEvent = auditsData.Event
                                };
                            }
                        }
                        else
                        {
                            // Reached when the pending event has a blank EventTime; it is sent as
                            // is, so an entry with a blank time never receives a value. Example:
                            // (blank,A),(blank,B) gives {blank,A} and {blank,B}.
                            auditLockDataRequest.LockEventDataList.Add(lockEventData);
                            lockEventData = new LockEventData()
                            {
                                EventTime = auditsData.Time,
                                LockEvent = auditsData.Event
                            };
                        }
                    }
                }

                // Sends the last pending event, which never got a partner, so a final unpaired
                // entry still goes out without a value.
                if (lockEventData != null)
                {
                    auditLockDataRequest.LockEventDataList.Add(lockEventData);
                }
                // A null or empty list still posts an empty event list.
                var pushAuditLockDataResponse = await restClient.PostAsync<AuditLockDataRequest, ServiceResponse<bool>>("AuditLockData", auditLockDataRequest, App.appData.SecurityToken);
                return (pushAuditLockDataResponse != null && pushAuditLockDataResponse.IsSuccess);
            }
            catch (Exception ex)
            {
                Console.WriteLine("IsLogin" + ex);
                return false;
            }
        }
    }

    public class ErrorMessage
    {
        public string Message { get; set; }
    }
}
