/*
 * Turns the add-staff-or-vendor form held in a VendorStaffViewModel into an AddStaffVendorRequest
 * and posts it to AddStaffVendor. The request is built before the try block, so an error while
 * reading the view model or App.appData reaches the caller. A null reply or an exception from the
 * post becomes a failed ServiceResponse with ConstantMessages.ExceptionMsg.
 */
using Autofac;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.RestClient;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRATETIX.Entities;

namespace DRATETIX.Portable.Services.Concrete
{
    public class StaffVendorManager : IStaffVendorManager
    {
        private IRestClient restClient;

        public StaffVendorManager()
        {
            restClient = App.ApplicationContainer.Resolve<IRestClient>();
            restClient.BaseUrl = "https://api.example/AppApi/api/";
        }

        public async Task<ServiceResponse<string>> Save(VendorStaffViewModel vendorStaffViewModel)
        {
            ServiceResponse<string> response = null;

            object[] requestHeaders = { App.appData.SecurityToken };

            List<int> accessProfileId = null;
           
            // Only selected permissions add their Id: for permissions 3, 7 and 8 with 3 and 8
            // selected, the list is [3, 8]. A null or empty permission list leaves the field null,
            // while a non-empty list with nothing selected sends an empty list.
            if (null != vendorStaffViewModel.AccessProfilePermission && vendorStaffViewModel.AccessProfilePermission.Any())
                accessProfileId = vendorStaffViewModel.AccessProfilePermission
                    .Where(permission => permission.IsSelected)
                    .Select(permission => permission.Id).ToList();

            var request = new AddStaffVendorRequest()
            {
                FirstName = vendorStaffViewModel.FirstName,
                LastName = vendorStaffViewModel.LastName,
                PrimaryNumber = vendorStaffViewModel.PrimaryWorkNumber,
                MobileNumber = vendorStaffViewModel.MobileNumber,
                EmailId = vendorStaffViewModel.EmailAddress,
                VehicleNumber = vendorStaffViewModel.VehicalCredentialNumber,
                Department = vendorStaffViewModel.Department,
                Title = vendorStaffViewModel.SelectedTitle,
                CardId = vendorStaffViewModel.CardId
            };

            // Only the date part is sent, as a four-digit year, month and day joined by hyphens,
            // so any time of day on the chosen values is dropped.
            request.StartDate = vendorStaffViewModel.StartDate.Date.ToString("yyyy-MM-dd");
            request.EndDate = vendorStaffViewModel.EndDate.Date.ToString("yyyy-MM-dd");
            request.ImageBase64String = vendorStaffViewModel.Base64BitString;
            request.AccessProfileIdList = accessProfileId;
            request.Category = vendorStaffViewModel.SelectedCategory;
            // InstId takes the signed-in user's CompanyId rather than a value from the form.
            request.InstId = App.appData.UserData.CompanyId;

            try
            {
                response = await restClient.PostAsync<AddStaffVendorRequest, ServiceResponse<string>>("AddStaffVendor",
                     request, App.appData.SecurityToken);
                if (null == response)
                {
                    return new ServiceResponse<string>()
                    {
                        IsSuccess = false,
                        Message = ConstantMessages.ExceptionMsg
                    };
                }
            }
            catch (Exception)
            {

                response = new ServiceResponse<string>()
                {
                    IsSuccess = false,
                    Message = ConstantMessages.ExceptionMsg
                };
            }
            // After a reply this is the server's response, including one with IsSuccess false;
            // after an exception it is the failure response built in the catch.
            return response;
        }
    }
}
