/*
 * Drives a friends-and-family page: when the page appears it fetches the guest list through a
 * manager taken from the app container, keeps only entries whose type is Guest, and exposes them
 * for binding with a count label, a label color and a list-visibility flag. Deleting a guest calls
 * the same manager, removes the item from that same collection on success, and then works out the
 * label and visibility again from its count. Fetch and delete both check connectivity first and
 * show a loading mask, and they return early with the mask hidden on a null response or an invalid
 * token.
 */
namespace DRATETIX.Portable.ViewModels
{
    using Acr.UserDialogs;
    using DRATETIX.Entities.Response;
    using DRATETIX.Portable.Common;
    using DRATETIX.Portable.Helpers;
    using DRATETIX.Portable.Views;
    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using System.Linq;
    using DRATETIX.Portable.Services.Contracts;
    using Autofac;
    using DRATETIX.Entities;
    using System.Collections.Generic;

    public class FriendsFamilyViewModel : BaseViewModel
    {
        /// <summary>
        /// Hex color string for the label; the constructor and both count branches of GetGuestList
        /// set it to the same red value.
        /// </summary>
        private string guestTextColor;
        private bool isListVisible;
        /// <summary>
        /// Label text starts empty until a fetch sets either the no-records message or the count
        /// text.
        /// </summary>
        private string totalGuest = string.Empty;
        /// <summary>
        /// Resolved once in the constructor from App.ApplicationContainer, so the container must be
        /// built before this view model is created.
        /// </summary>
        private readonly IFriendsFamilyManager friendsFamilyManager;
        /// <summary>
        /// Shared by fetch and delete: fetch replaces it with a new instance, while delete changes
        /// that instance in place.
        /// </summary>
        private ObservableCollection<GuestInformation> observablGuestList;

        public string TotalGuest
        {
            get
            {
                return totalGuest;
            }

            set
            {
                SetProperty(ref totalGuest, value);
            }
        }

        public string GuestTextColor
        {
            get
            {
                return guestTextColor;
            }

            set
            {
                SetProperty(ref guestTextColor, value);
            }
        }

        public bool IsListVisible
        {
            get
            {
                return isListVisible;
            }

            set
            {
                SetProperty(ref isListVisible, value);
            }
        }

        /// <summary>
        /// The list starts hidden; data is loaded when the page raises its appearing event, not
        /// here.
        /// </summary>
        public FriendsFamilyViewModel(BaseContentPage page) : base(page)
        {
            IsListVisible = false;
            Title = "Friends & Family";
            friendsFamilyManager = App.ApplicationContainer.Resolve<IFriendsFamilyManager>();
            GuestTextColor = "#CE0000";
        }

        /// <summary>
        /// Loads guests and updates the collection, label and visibility; an exception in the body
        /// is logged after the loading mask is hidden, and is not rethrown.
        /// </summary>
        public async Task GetGuestList()
        {
            try
            {
                // When offline, nothing changes and no mask is opened, so none needs hiding.
                if (!await Utilities.IsConnected())
                {
                    return;
                }

                UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);

                ServiceResponse<GuestResponse> guestlist = await friendsFamilyManager.GetFriendsFamilyList();
                if (guestlist == null) 
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                // An invalid token ends the fetch without touching the current list.
                if(!Utilities.GenericUtilities<GuestResponse>.IsValidToken(guestlist))
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                // A failed call with an empty list returns here and leaves the list, count and
                // visibility as they were. An empty successful list reaches the "no records"
                // branch below.
                if (guestlist == null || (guestlist.Data.GuestDetailsList.Count == 0 && !guestlist.IsSuccess))
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                if (guestlist.IsSuccess && guestlist.Data?.GuestDetailsList != null)//if guest list was returned 
                {
                    // Example: if three entries come back and one has GuestType Guest, the
                    // collection holds just that one and the label later reads "Friends & Family
                    // (1)".
                    var item = guestlist.Data.GuestDetailsList.Where(x => x.GuestType == GuestType.Guest);//assign guest list value 
                    ObservablGuestList = new ObservableCollection<GuestInformation>(item);
                }
                else if (!guestlist.IsSuccess)//if issuccess is false
                {
                    // A failed call with a non-empty list shows the server message here, then
                    // falls through and sets the label from the collection already in place.
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, guestlist.Message, ConstantMessages.Ok);
                }
                if (ObservablGuestList.Count == 0)//if items are 0 
                {
                    // An empty successful result hides the list and shows the no-records message
                    // instead of a count of zero.
                    IsListVisible = false;
                    TotalGuest = ConstantMessages.NoRecordFound;
                    GuestTextColor = "#CE0000";//assign list red color
                }
                else //another recods are there 
                {
                    IsListVisible = true;
                    TotalGuest = $"Friends & Family ({Convert.ToString(ObservablGuestList.Count())})";
                    GuestTextColor = "#CE0000";
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                LogWriter.WriteLog(LogType.Error, nameof(GetGuestList), "Error while retrieving guest list", ex);
            }
        }

        /// <summary>
        /// Reloads the list each time the page appears; the try keeps exceptions out of this async
        /// void event handler.
        /// </summary>
        protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            try
            {
                await GetGuestList();//Get guest list
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(CurrentPageOnAppearing), "Error while getting guest list", ex);
            }
        }


        /// <summary>
        /// Deletes on the server by GuestId and then locally; Remove needs an item equal to one
        /// held in ObservablGuestList, such as the tapped list item.
        /// </summary>
        public async Task DeleteGuestAsync(GuestInformation guestInformation)
        {
            try
            {
                if (!await Utilities.IsConnected())
                {
                    return;
                }
                UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
                ServiceResponse<string> serviceResponse = await friendsFamilyManager.Delete(guestInformation.GuestId);
                if (serviceResponse == null)
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                if (!Utilities.GenericUtilities<string>.IsValidToken(serviceResponse))
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                if (serviceResponse.IsSuccess)
                {
                    // Example: with 4 guests a successful delete leaves 3 and the label becomes
                    // "Friends & Family (3)"; removing the last one gives "Friends & Family (0)"
                    // rather than the no-records message.
                    ObservablGuestList.Remove(guestInformation);
                    TotalGuest = $"Friends & Family ({Convert.ToString(ObservablGuestList.Count())})";
                    UserDialogs.Instance.HideLoading();
                }
                else if (!serviceResponse.IsSuccess)
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, serviceResponse.Message, ConstantMessages.Ok);
                }

                // Runs after both success and failure, so a failed delete still sets visibility
                // again from the unchanged count.
                if (ObservablGuestList.Count == 0)
                {
                    IsListVisible = false;
                }
                else
                {
                    IsListVisible = true;
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                LogWriter.WriteLog(LogType.Error, nameof(DeleteGuestAsync), "Error while deleting guest", ex);
            }
        }

        /// <summary>
        /// Goes through SetProperty like the other bound properties, because fetch assigns a new
        /// collection each time instead of clearing the old one.
        /// </summary>
        public ObservableCollection<GuestInformation> ObservablGuestList
        {
            get
            {
                return observablGuestList;
            }

            set
            {
                SetProperty(ref observablGuestList, value);
            }
        }
    }
}
