/*
 * Loads every resident during construction and maps each one to a `ResidentDetailModel` for the
 * list view. The resident manager comes from the application container, and its async call is
 * waited on synchronously. A failed or empty reply ends the constructor early. A bad image URL or
 * any other exception is logged. In either case `Residents` stays null rather than becoming an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using DRATETIX.Portable.Helpers;

namespace DRATETIX.Portable.ViewModels
{

    /// <summary>
    /// Class responsible for providing Binding context for view.
    /// </summary>
    public class ResidentsViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved once and used only by the constructor.
        /// </summary>
        private readonly IResidentManager residentManager;

        
        /// <summary>
        /// An auto-property, so assigning it raises no change notification. Bindings only see the
        /// value they read after the constructor returns.
        /// </summary>
        public List<ResidentDetailModel> Residents { get; set; }
        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="page">Page for which this view model should be bind.</param>
        public ResidentsViewModel(BaseContentPage page) : base(page)
        {
            try
            {
                residentManager = App.ApplicationContainer.Resolve<IResidentManager>();
                ServiceResponse<ResidentListResponse> result = new ServiceResponse<ResidentListResponse>();
                // Blocks the constructor until the call finishes. Running it through `Task.Run`
                // keeps the awaited continuation off the caller's context. A failure arrives as an
                // `AggregateException` and is logged below.
                result = Task.Run(async () => await residentManager.GetResidentList()).Result;
                List<Resident> lstResidents = new List<Resident>();
                // Any failure level (no reply, not successful, no data, no list) returns at once
                // and leaves `Residents` null. An empty but valid list goes on to produce an empty
                // `Residents`.
                if (result != null && result.IsSuccess && result.Data != null && result.Data.ResidentList != null)
                    lstResidents = result.Data.ResidentList;
                else
                    return;
                List<ResidentDetailModel> lstResident = new List<ResidentDetailModel>();
                // Builds the whole list locally, so the view never sees a partly mapped list.
                foreach (var item in lstResidents)
                {
                    // Names are joined without blank checks, so a null last name gives "Ana ". A
                    // blank image URL falls back to the placeholder file through the implicit
                    // string-to-`ImageSource` conversion. A relative or malformed URL makes `new
                    // Uri` throw, which abandons the entire list, not only that one resident.
                    var resident = new ResidentDetailModel
                    {
                        Id = item.CardHolderId,
                        UserName = item.FirstName + " " + item.LastName,
                        MobileNo = item.MobileNumber,
                        ImageUrl = string.IsNullOrWhiteSpace(item.ProfileImageUrl) ? (ImageSource)"ic_avatar_placeholder.png" : ImageSource.FromUri(new Uri(item.ProfileImageUrl)),
                        ApartmentName = item.ApartmentName
                    };
                    lstResident.Add(resident);
                }
                // Assigned only after every resident has been mapped without error.
                Residents = lstResident;
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the page still constructs, with
                // `Residents` null.
                LogWriter.WriteLog(LogType.Error, "ResidentsViewModel", "Error while loading ResidentsViewModel page", ex);
            }
        }
    }
}
