/*
 * Keeps the app's cached service request list, App.appData.ServiceHistoryList, in step with the
 * server, and passes delete and edit calls through to the API. One GetServiceHistory overload
 * fetches requests by a last-update time and merges them entry by entry, replacing changed or
 * flagged entries and dropping deleted ones. The other overload posts the cached request ids and
 * appends the non-deleted entries of the reply. Both persist App.appData through StorageHelper
 * after a successful, non-empty reply. Failures come back as null, except in EditRequestService,
 * which lets exceptions reach the caller.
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
using DRATETIX.Portable.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRATETIX.Portable.Services.Concrete
{
    #region INHERITED CLASSES

    public class RequestServiceHistory : IRequestServiceHistory
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// Used by every call below; it is resolved from the application container and given its
        /// base URL in the constructor, before any request is sent.
        /// </summary>
        private IRestClient restClient;
        #endregion PRIVATE VARIABLES

        #region PUBLIC METHODS

        /// <summary>
        /// Constructor to assign rest client values and initialize Local variables
        /// </summary>
        public RequestServiceHistory()
        {
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            restClient.BaseUrl = "https://api.example/AppApi/api/";
        }

        public async Task<ServiceResponse<RequestServiceResponse>> GetServiceHistory(string lastUpdatedTime)
        {
            try
            {

                var endPoint = "RequestServiceList?lastUpdateDateTime=" + lastUpdatedTime;
                var data = await restClient.GetAsync<ServiceResponse<RequestServiceResponse>>(endPoint,
                   App.appData.SecurityToken);
                // Only a successful reply with at least one request changes the cache or storage;
                // any other reply is returned to the caller unchanged. A null reply throws on
                // IsSuccess, and the catch below turns that into null.
                if (data.IsSuccess && data.Data.RequestServiceList != null && data.Data.RequestServiceList.Count != 0)
                {
                    // A non-empty cache is merged by RequestId; a null or empty cache is replaced
                    // outright by the server's non-deleted entries.
                    if (App.appData.ServiceHistoryList != null && App.appData.ServiceHistoryList.Count != 0)
                    {

                       
                        foreach (var item in data.Data.RequestServiceList)
                        {
                            var itemToCompare = App.appData.ServiceHistoryList
                                .Find(item1 => item1.RequestId == item.RequestId);

                            // When no cached entry has this RequestId, itemToCompare is null and
                            // converts to DateTime.MinValue; inequal is then not used, because the
                            // null branch below adds the entry directly.
                            var cachedTime = Convert.ToDateTime(itemToCompare?.DateTime);
                            var serverTime = Convert.ToDateTime(item.DateTime);

                            var cachedTimeOfDay = Utilities.StripMilliseconds(cachedTime.TimeOfDay);
                            var serverTimeOfDay = Utilities.StripMilliseconds(serverTime.TimeOfDay);

                            // The two times count as different when their dates differ or their
                            // times of day differ after both pass through StripMilliseconds.
                            var inequal = cachedTime.Date != serverTime.Date || cachedTimeOfDay != serverTimeOfDay;

                            // A deleted request is removed before the branches below. If it was
                            // cached and also flagged or changed, the second Remove finds nothing
                            // and the entry is not re-added, so it stays out of the cache.
                            if (item.ServiceRequestStatus == "Deleted")
                            {
                                App.appData.ServiceHistoryList.Remove(itemToCompare);
                            }

                            if (itemToCompare == null)
                            {
                                if (item.ServiceRequestStatus != "Deleted")
                                {
                                    App.appData.ServiceHistoryList.Add(new RequestServiceEx()
                                    {
                                        Title = item.Title,
                                        DateTime = item.DateTime,
                                        RequestId = item.RequestId,
                                        Description = item.Description,
                                        ImageUrl = item.ImageUrl,
                                        RaisedBy = item.RaisedBy,
                                        IsToUpdate = false,
                                        ServiceRequestStatus = item.ServiceRequestStatus
                                    });
                                }
                              
                            }
                            else 
                            {
                                // An existing entry is rebuilt from the server copy when it is
                                // flagged IsToUpdate or its timestamp differs; otherwise the
                                // cached entry keeps its place. A rebuilt entry goes to the end of
                                // the list with IsToUpdate cleared.
                                if (true == itemToCompare.IsToUpdate || inequal)
                                {
                                    App.appData.ServiceHistoryList.Remove(itemToCompare);

                                    if (item.ServiceRequestStatus != "Deleted")
                                    {
                                        App.appData.ServiceHistoryList.Add(new RequestServiceEx()
                                        {
                                            Title = item.Title,
                                            DateTime = item.DateTime,
                                            RequestId = item.RequestId,
                                            Description = item.Description,
                                            ImageUrl = item.ImageUrl,
                                            RaisedBy = item.RaisedBy,
                                            IsToUpdate = false,
                                            ServiceRequestStatus = item.ServiceRequestStatus
                                        });
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        App.appData.ServiceHistoryList = NotDeletedEntries(data.Data.RequestServiceList);
                    }

                    // Writes all of App.appData, not only the history list.
                    await StorageHelper.Write(App.appData, string.Empty);
                    return data;
                }
                return data;
            }
            catch (Exception e)

            {
                // Any exception, from the call, a null reply or the merge, yields null, and
                // storage is not written.
                return null;
            }
        }

        /// <summary>
        /// Appends the reply's entries without checking them against cached ids, so an id the
        /// server returns that is already cached appears twice.
        /// </summary>
        public async Task<ServiceResponse<RequestServiceResponse>> GetServiceHistory(ServiceHistoryViewModel ServiceHistoryViewModeldata)
        {
            try
            {
                var idListRequest = new SoloRequest<List<int>>();
                var requestServiceIdList = new List<int>();
                if (App.appData.ServiceHistoryList != null && App.appData.ServiceHistoryList.Count != 0)
                {
                    foreach (var item in App.appData.ServiceHistoryList)
                    {
                        requestServiceIdList.Add(item.RequestId);
                    }
                }
                else
                {
                    // A null or empty cache sends the single id 0 rather than an empty list; a
                    // cache holding ids 5 and 9 sends [5, 9].
                    requestServiceIdList.Add(0);
                }
                idListRequest.RequestData = requestServiceIdList;
                var data = await restClient.PostAsync<SoloRequest<List<int>>, ServiceResponse<RequestServiceResponse>>("RequestServiceList", idListRequest,
                   App.appData.SecurityToken);
                if (data.IsSuccess && data.Data.RequestServiceList != null && data.Data.RequestServiceList.Count != 0)
                {
                    var serviceHistoryExList = NotDeletedEntries(data.Data.RequestServiceList);
                    if (App.appData.ServiceHistoryList != null && App.appData.ServiceHistoryList.Count != 0)
                    {
                        App.appData.ServiceHistoryList.AddRange(serviceHistoryExList);
                    }
                    else
                    {
                        App.appData.ServiceHistoryList = serviceHistoryExList;
                    }

                    await StorageHelper.Write(App.appData, string.Empty);
                    return data;
                }
                // Unlike the time-based overload, a failed or empty reply returns null here, the
                // same result an exception gives.
                return null;


            }
            catch (Exception e)

            {
                return null;
            }
        }

        public async Task<ServiceResponse<string>> Delete(int id)
        {
            string endPoint = "DeleteRequestService";

            object[] requestHeaders = { App.appData.SecurityToken };

            var deleteRequest = new SoloRequest<int> { RequestData = id };

            try
            {
                return await restClient.DeleteAsync<SoloRequest<int>, ServiceResponse<string>>(endPoint,
                deleteRequest, requestHeaders);
            }
            catch (Exception)
            {
            }
            // Reached only when DeleteAsync throws; the exception is discarded and the caller gets
            // null.
            return null;
        }

        public async Task<ServiceResponse<string>> EditRequestService(RequestService requestService)
        {
            // Only the title, the description and the image list are copied, with ImageUrl going
            // into ImageBase64StringList as it is; with no try block, a failing post throws to the
            // caller.
            var request = new RequestServiceRequest()
            {
                Title = requestService.Title,
                Description = requestService.Description,
                ImageBase64StringList = requestService.ImageUrl,
            };
            return await restClient.PostAsync<RequestServiceRequest, ServiceResponse<string>>("EditRequestService",
                        request, App.appData.SecurityToken);
        }

        #endregion PUBLIC METHODS

        /// <summary>
        /// The server's requests as cache entries, with deleted requests left out.
        /// </summary>
        private static List<RequestServiceEx> NotDeletedEntries(List<RequestService> requests)
        {
            var serviceHistoryExList = new List<RequestServiceEx>();
            foreach (var item in requests)
            {
                if (item.ServiceRequestStatus != "Deleted")
                {
                    serviceHistoryExList.Add(new RequestServiceEx()
                    {
                        Title = item.Title,
                        DateTime = item.DateTime,
                        RequestId = item.RequestId,
                        Description = item.Description,
                        ImageUrl = item.ImageUrl,
                        RaisedBy = item.RaisedBy,
                        IsToUpdate = false,
                        ServiceRequestStatus = item.ServiceRequestStatus
                    });
                }
            }
            return serviceHistoryExList;
        }
    }

    #endregion INHERITED CLASSES
}
