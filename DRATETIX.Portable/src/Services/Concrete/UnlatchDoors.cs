/*
 * Forwards a caller-built unlatch request unchanged to the UnlatchDoor endpoint with the signed-in
 * user's security token, using a container-resolved REST client whose base address the constructor
 * sets. Which doors are affected is decided wholly by the request passed in; nothing is added to
 * it here.
 */
using Autofac;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using System;
using System.Threading.Tasks;
using DRATETIX.Entities;

namespace DRATETIX.Portable.Services.Concrete
{
    /// <summary>
    /// Sends an unlatch command for the doors named in the request.
    /// </summary>
    public class UnlatchDoors : IUnlatchDoors
    {
        private IRestClient restClient;

        /// <summary>
        /// Constructor
        /// </summary>
        public UnlatchDoors()
        {
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            restClient.BaseUrl = "https://api.example/AppApi/api/";
        }

        /// <summary>
        /// To unlatch single, multiple or all doors
        /// </summary>
        /// <param name="unlatchDoorRequest"></param>
        /// <returns>service response</returns>
        public async Task<ServiceResponse<string>> UnlatchDoor(UnlatchDoorRequest unlatchDoorRequest)
        {
            try
            {
                // The request object is posted as given, with no check here for null or for an
                // empty door list.
                var response =
                    await restClient.PostAsync<UnlatchDoorRequest, ServiceResponse<string>>("UnlatchDoor",
                    unlatchDoorRequest, App.appData.SecurityToken);
                // A null reply and an exception both give IsSuccess false with
                // ConstantMessages.ExceptionMsg, so a caller cannot tell them apart and never
                // receives null.
                if (null == response)
                {
                    return new ServiceResponse<string>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
                return response;
            }
            catch (Exception)
            {
                return new ServiceResponse<string>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
            }
        }
    }
}
