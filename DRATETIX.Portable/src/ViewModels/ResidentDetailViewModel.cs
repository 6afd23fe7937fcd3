/*
 * Fetches one resident's details while the view model is being constructed and turns them into
 * display-ready text on a `ResidentDetailModel`. The resident manager is resolved from the
 * application container. Its async lookup is waited on synchronously, and the reply is mapped only
 * when the call succeeded and carries resident details. Any exception on the way is logged. In
 * that case, or when the reply is unusable, `Resident` stays null, so the view must tolerate a
 * missing model.
 */
using System;
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using DRATETIX.Portable.Helpers;
using System.Threading.Tasks;

namespace DRATETIX.Portable.ViewModels
{

    /// <summary>
    /// Class responsible for providing Binding context for view.
    /// </summary>
    public class ResidentDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved once in the constructor. It is the only data source this view model uses.
        /// </summary>
        private readonly IResidentManager residentManager;
        /// <summary>
        /// Stays null unless the service call succeeded and the mapping finished without throwing.
        /// </summary>
        public ResidentDetailModel Resident { get; set; }
        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="page">Page for which this view model should be bind.</param>
        /// <param name="residentId">Resident ID whose details has to be shown.</param>
        public ResidentDetailViewModel(BaseContentPage page, string residentId) : base(page)
        {
            // One try covers resolution, the network call and the mapping. A failure at any step
            // leaves `Resident` unset instead of partly filled.
            try
            {
                residentManager = App.ApplicationContainer.Resolve<IResidentManager>();
                ServiceResponse<ResidentDetailsResponse> result = new ServiceResponse<ResidentDetailsResponse>();
                // `Task.Run` moves the async call to a thread-pool thread, and `.Result` blocks
                // the constructor until it finishes. Because the awaited work does not run on the
                // caller's context, it does not need that thread to be free in order to complete.
                // A failure surfaces as an `AggregateException`, which the catch below logs.
                result = Task.Run(async () => await residentManager.GetResidentDetail(residentId)).Result;

                // Each level of the reply is checked, so a failed call, an empty payload or
                // missing details all skip the mapping silently.
                if (result != null && result.IsSuccess && result.Data != null && result.Data.ResidentDetails != null)
                {
                    var item = result.Data.ResidentDetails;
                    // Blank name parts become empty strings, but the separating space is always
                    // kept. For example, first name "Ana" with a null last name gives "Ana ", and
                    // two blank parts give a single space.
                    var userName = string.Format("{0} {1}",
                        string.IsNullOrWhiteSpace(item.FirstName) ? string.Empty : item.FirstName,
                        (string.IsNullOrWhiteSpace(item.LastName) ? string.Empty : item.LastName));
                    // `new Uri` throws on a relative or malformed image URL, which abandons the
                    // whole mapping and sends control to the catch. A blank URL falls back to the
                    // embedded profile image. The dates use the pattern "MMM dd,yyyy", so a March
                    // 5th 2021 move-in reads "Move in: Mar 05,2021". If the date value is null,
                    // `Convert.ToDateTime` yields `DateTime.MinValue` and the text reads "Jan
                    // 01,0001".
                    Resident = new ResidentDetailModel
                    {
                        Id = item.CardHolderId,
                        UserName = userName,
                        ApartmentName = string.IsNullOrWhiteSpace(item.ApartmentName) ? string.Empty : item.ApartmentName,
                        ApartmentNo = item.ApartmentId.ToString(),
                        MobileNo = string.IsNullOrWhiteSpace(item.MobileNumber) ? string.Empty : item.MobileNumber,
                        EmailID = string.IsNullOrWhiteSpace(item.EmailId) ? string.Empty : item.EmailId,
                        ImageUrl = string.IsNullOrWhiteSpace(item.ProfileImageUrl) ? ImageSource.FromResource("profile.png") : ImageSource.FromUri(new Uri(item.ProfileImageUrl)),
                        MoveIn = "Move in: " + Convert.ToDateTime(item.MoveInDate).ToString("MMM dd,yyyy"),
                        MoveOut = "Move Out: " + Convert.ToDateTime(item.MoveOutDate).ToString("MMM dd,yyyy"),
                        FriendsFamilyCount = "Friends & Family (" + item.FriendsAndFamily.ToString() + ")",
                        PetsCount = "Pets (" + item.Pets.ToString() + ")",
                        ResidentType = item.ResidentType.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the page still opens, with `Resident`
                // null.
                LogWriter.WriteLog(LogType.Error, "ResidentDetailViewModel", "Error while loading ResidentDetailViewModel page", ex);
            }
        }
    }
}
