/*
 * Lists visitor entries for either the upcoming or the past view, splitting them into a My
 * Visitors and a Shared Visitors collection, and handles multi-select date changes and deletion.
 * FillVisitors fetches guests through the visitor manager, keeps only visitor-type entries that
 * match the Upcoming flag, and builds a VisitorModel for each one. It must run before the
 * checkbox, cancel and popup methods, because they iterate both collections. visitorsCount is
 * rebuilt on each load and reduced on each deletion, and it feeds ShowEditMutipleAction, which
 * decides whether the edit-multiple option shows. ToggleCheckBoxes followed by OpenDateTimePopup
 * hands the checked guest ids to a VisitorMultipleEdit popup, and onCancelClick restores the
 * unselected state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using FFImageLoading.Svg.Forms;
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// View model for visitor landing page
    /// </summary>
    public class VisitorsLandingViewModel : BaseViewModel
    {
        /// <summary>
        /// To show hide tabs
        /// </summary>
        public bool IsTabVisible { get; set; }
        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="page"></param>
        /// <param name="isUpcoming"></param>
        public VisitorsLandingViewModel(BaseContentPage page, bool isUpcoming) : base(page)
        {
            // Tabs are flagged visible only on iOS; on every other platform IsTabVisible stays
            // false.
            IsTabVisible = false;
            if (Device.RuntimePlatform == Device.iOS)
            {
                IsTabVisible = true;
            }
            Title = "Visitors";
            this.FooterDateTimeText = "Change Date & Time";
            // Upcoming decides which part of the server list FillVisitors keeps: true keeps
            // entries marked upcoming, and false keeps the rest.
            Upcoming = isUpcoming;
            ShowMultiEditPanel = false;
            // Starts the shared checkbox image unchecked, the same image FillVisitors and
            // onCancelClick give each item.
            TempMultipleEditImage = SvgImageSource.FromFile("ic_checkbox_unchecked.svg");
            // Sets the back button text for this page to empty, so pages pushed on top of it show
            // no title on their back button.
            NavigationPage.SetBackButtonTitle(page, string.Empty);
            // Pushes the target page without animation and then removes the current page, so
            // switching between the upcoming and past lists swaps pages instead of growing the
            // navigation stack.
            NavigateToVisitorCommand = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new VisitorsLandingPage(), false);
                Application.Current.MainPage.Navigation.RemovePage(this.CurrentPage);
            });
            // Same swap as the command above, but to the past visitors page.
            NavigateToPastVisitorCommand = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new PastVisitors(), false);
                Application.Current.MainPage.Navigation.RemovePage(this.CurrentPage);
            });
            // Cancel and change-date both work on the checkbox state that ToggleCheckBoxes sets
            // up.
            OnMultiEditCancelClick = new Command(this.onCancelClick);
            OnMultiEditChangeDateTimeClick = new Command(async () => await this.OpenDateTimePopup());
            ShowCheckBoxes = new Command(this.ToggleCheckBoxes);
            // The visitor manager is resolved from the application's Autofac container;
            // FillVisitors and both delete methods depend on it.
            visitorManager = App.ApplicationContainer.Resolve<IVisitorManager>();
            // Pushes ManageVisitorPage with a null argument and with animation, and leaves this
            // page on the stack beneath it.
            AddVisitorCommand = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new ManageVisitorPage(null));
            });
        }
        #endregion
        #region properties
        /// <summary>
        /// filled data in my visitors list
        /// </summary>
        private ObservableCollection<VisitorModel> myVisitors;

        /// <summary>
        /// filled data in shared visitors list
        /// </summary>
        private ObservableCollection<VisitorModel> sharedVisitors;
        /// <summary>
        /// Command to navigate on the add visitor page
        /// </summary>
        public ICommand AddVisitorCommand { get; }

        /// <summary>
        /// Command to navigate on the past visitor page
        /// </summary>
        public ICommand NavigateToPastVisitorCommand { get; }

        /// <summary>
        /// Command to navigate on the visitor page
        /// </summary>
        public ICommand NavigateToVisitorCommand { get; }

        /// <summary>
        /// Gets or sets My visitors
        /// </summary>
        public ObservableCollection<VisitorModel> MyVisitors
        {
            get { return myVisitors; }
            set { SetProperty(ref myVisitors, value); }
        }

        /// <summary>
        /// Gets or sets Shared visitors
        /// </summary>
        public ObservableCollection<VisitorModel> SharedVisitors
        {
            get { return sharedVisitors; }
            set { SetProperty(ref sharedVisitors, value); }
        }

        /// <summary>
        /// Number of visitors created by user
        /// </summary>
        private string myVisitorsCount;

        /// <summary>
        /// Number of visitors shared with a user
        /// </summary>
        private string sharedVisitorsCount;

        /// <summary>
        /// Whether no visitor record was found
        /// </summary>
        private bool noRecordFound;

        /// <summary>
        /// Visitors Count
        /// </summary>
        public int visitorsCount;

        /// <summary>
        /// Check if my or shared label is show
        /// </summary>
        private bool isEditMultipleRecords;

        /// <summary>
        /// Check the flag for if 'My Visitors' count is greater than 1
        /// </summary>
        private bool sharedEditMultipleLabel;

        /// <summary>
        /// Object of Visitor Manager interface
        /// </summary>
        private readonly IVisitorManager visitorManager;

        /// <summary>
        /// Get or set Footer date time text
        /// </summary>
        private string footerDateTimeText;

        /// <summary>
        /// Whether upcoming visitors are listed
        /// </summary>
        bool Upcoming;

        /// <summary>
        /// To access app's data
        /// </summary>
        public static AppProperties appData;

        /// <summary>
        /// Get set my visitors count
        /// </summary>
        public string MyVisitorsCount
        {
            // FillVisitors and DeleteVisitorAsync set this label in the form "My Visitors (n)",
            // where n is the item count of MyVisitors.
            get { return myVisitorsCount; }
            set { this.SetProperty(ref myVisitorsCount, value); }
        }

        /// <summary>
        /// Get or set shared visitors count
        /// </summary>
        public string SharedVisitorsCount
        {
            get { return sharedVisitorsCount; }
            set { this.SetProperty(ref sharedVisitorsCount, value); }
        }

        /// <summary>
        /// Get set no data found
        /// </summary>
        public bool NoRecordFound
        {
            // FillVisitors sets this to true only when both collections come back empty.
            get { return noRecordFound; }
            set { this.SetProperty(ref noRecordFound, value); }
        }

        /// <summary>
        /// Get or set edit multiple visitors shows or hides
        /// </summary>
        public bool IsEditMultipleRecords
        {
            get
            {
                return isEditMultipleRecords;
            }
            set { this.SetProperty(ref isEditMultipleRecords, value); }
        }

        /// <summary>
        /// Get or set shared visitor label
        /// </summary>
        public bool SharedEditMultipleLabel
        {
            get
            {
                return sharedEditMultipleLabel;
            }
            set { this.SetProperty(ref sharedEditMultipleLabel, value); }
        }

        /// <summary>
        /// Command to show hide check boxes 
        /// </summary>
        public ICommand ShowCheckBoxes { get; }

        /// <summary>
        /// Get set footer date time text
        /// </summary>
        public string FooterDateTimeText
        {
            get { return footerDateTimeText; }
            set { this.SetProperty(ref footerDateTimeText, value); }
        }


        /// <summary>
        /// Command to cancel multiple record editing
        /// </summary>
        public ICommand OnMultiEditCancelClick { get; }

        /// <summary>
        /// Command to send selected records to new page
        /// </summary>
        public ICommand OnMultiEditChangeDateTimeClick { get; }

        #region private methods

        /// <summary>
        /// Show hides edit/remove buttons
        /// </summary>
        public void ShowEditMutipleAction()
        {
            // Trace: with visitorsCount 3 and SharedEditMultipleLabel false, the option shows.
            // With visitorsCount 1, or with SharedEditMultipleLabel already true, the option hides
            // and SharedEditMultipleLabel is reset to false, so a later call with two or more
            // visitors shows it again.
            if (visitorsCount >= 2 && SharedEditMultipleLabel == false)
            {
                IsEditMultipleRecords = true;
            }
            else
            {
                IsEditMultipleRecords = false;
                SharedEditMultipleLabel = false;
            }
        }

        /// <summary>
        /// Open Datetime Picker Popup
        /// </summary>
        private async Task OpenDateTimePopup()
        {
            List<int> guestIdList = new List<int>();
            // Gathers checked ids from My Visitors first and then from Shared Visitors.
            // FillVisitors puts each entry in at most one list, so no id appears twice. Both
            // collections must already be assigned, because foreach over a null collection throws.
            foreach (var dataItem in MyVisitors)
            {
                if (dataItem.IsChecked == true)
                {
                    guestIdList.Add(dataItem.Id);
                }
            }
            foreach (var dataItem in SharedVisitors)
            {
                if (dataItem.IsChecked == true)
                {
                    guestIdList.Add(dataItem.Id);
                }
            }
            // When nothing is checked, the user gets an alert and no popup opens.
            if (guestIdList.Count > 0)
            {
                // The popup is built from the checked ids and pushed with animation on top of this
                // page.
                await PopupNavigation.PushAsync(new VisitorMultipleEdit(guestIdList), true);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, "Please select atleast one visitor !", ConstantMessages.Ok);
            }
        }

        /// <summary>
        /// Show check boxes for multiple record selection
        /// </summary>
        public void ToggleCheckBoxes()
        {
            // On Android the last open context menu is closed first. This happens even when the
            // panel is already showing and the method returns right after.
            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IContextManager>().CloseLastContextMenu();
            }
            // While the panel is open, a further tap returns here and leaves the current checkbox
            // state and any checks untouched.
            if (ShowMultiEditPanel)
                return;
            foreach (var item in myVisitors)
            {
                item.IsCheckBoxVisible = true;
            }
            // Blocked shared entries, those added by another user, get no checkbox, so they cannot
            // be picked for the bulk date change.
            foreach (var item in sharedVisitors)
            {
                if (item.IsBlocked)
                {
                    item.IsCheckBoxVisible = false;
                }
                else
                {
                    item.IsCheckBoxVisible = true;
                }
            }
            ShowMultiEditPanel = true;
        }

        /// <summary>
        /// set back to deafult check box on cancel
        /// </summary>
        private void onCancelClick()
        {
            // Every item in both lists is reset to a hidden, unchecked checkbox with the unchecked
            // image, so the next ToggleCheckBoxes starts with nothing selected.
            foreach (var item in MyVisitors)
            {
                item.IsCheckBoxVisible = false;
                item.IsChecked = false;
                item.MultipleEditImage = SvgImageSource.FromFile("ic_checkbox_unchecked.svg");
            }
            foreach (var item in SharedVisitors)
            {
                item.IsCheckBoxVisible = false;
                item.IsChecked = false;
                item.MultipleEditImage = SvgImageSource.FromFile("ic_checkbox_unchecked.svg");
            }

            ShowMultiEditPanel = false;
        }

        #endregion
        /// <summary>
        /// Get set show multiple edit panel
        /// </summary>
        public bool ShowMultiEditPanel
        {
            get { return showMultiEditPanel; }
            set { this.SetProperty(ref showMultiEditPanel, value); }
        }
        /// <summary>
        /// Show edit multiple panel/footer
        /// </summary>
        private bool showMultiEditPanel;

        /// <summary>
        /// Show Edit mutiple image
        /// </summary>
        private ImageSource tempMultipleEditImage;

        /// <summary>
        /// Get set Temp multiple edit image
        /// </summary>
        public ImageSource TempMultipleEditImage
        {
            get
            {
                return tempMultipleEditImage;
            }
            set
            {
                this.SetProperty(ref tempMultipleEditImage, value);
            }
        }
        /// <summary>
        /// Gets all the visitors list
        /// </summary>
        public async Task FillVisitors()
        {
            try
            {
                // Without a connection the method returns before the loading dialog appears, and
                // the previous lists stay as they are.
                if (!await Utilities.IsConnected())
                {
                    return;
                }
                // The static appData is read again from storage on each load and is shared by
                // every instance. Its CardHolderId decides which private entries go into My
                // Visitors.
                appData = await StorageHelper.Read<AppProperties>(Preferences.AppPropertyKey);
                UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
                var visitorResponse = await visitorManager.GetVisitorsList();
                // When the token check fails, the loading dialog is hidden and the load ends
                // without touching the collections.
                if (!Utilities.GenericUtilities<GuestResponse>.IsValidToken(visitorResponse))
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                var visitorList = new System.Collections.Generic.List<GuestInformation>();
                // A failed response, or one with no data or no guest list, also ends the load and
                // leaves the current collections in place.
                if (visitorResponse != null && visitorResponse.IsSuccess && visitorResponse.Data != null && visitorResponse.Data.GuestDetailsList != null)
                {
                    // Only visitor-type guests are kept, filtered on IsUpcoming according to the
                    // Upcoming flag.
                    visitorList = !Upcoming
                        ? visitorResponse.Data.GuestDetailsList.Where(x => !x.IsUpcoming && x.GuestType == GuestType.Visitor).ToList()
                        : visitorResponse.Data.GuestDetailsList.Where(x => x.IsUpcoming && x.GuestType == GuestType.Visitor).ToList();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                var myVisitorList = new ObservableCollection<VisitorModel>();
                var shareVisitorList = new ObservableCollection<VisitorModel>();
                // The count is rebuilt from zero on each load, so repeated loads do not add to it.
                this.visitorsCount = 0;
                foreach (var item in visitorList)
                {
                    // A missing first or last name becomes an empty string, so a guest with only a
                    // last name gets a leading space before it.
                    string guestName = $"{(string.IsNullOrEmpty(item.FirstName) ? "" : item.FirstName)} {(string.IsNullOrEmpty(item.LastName) ? "" : item.LastName)}";
                    bool isBlocked = false;
                    // An entry is blocked when it is shared (not private) and was added by someone
                    // other than the card holder in App.appData. Blocked entries are also created
                    // with Enable set to false.
                    isBlocked = !item.IsPrivate && item.AddedBy != App.appData.UserData.CardHolderId ? true : false;
                    // Dates are parsed with the invariant culture and shown as a 12-hour time with
                    // upper-case AM or PM, for example "09:05 AM". An empty date gives empty text.
                    string arrivalTime = string.IsNullOrEmpty(item.ArrivalDate) ? string.Empty : string.Format("{0:hh:mm tt}", Convert.ToDateTime(item.ArrivalDate, CultureInfo.InvariantCulture)).ToUpper();
                    string departureTime = string.IsNullOrEmpty(item.DepartureDate) ? string.Empty : string.Format("{0:hh:mm tt}", Convert.ToDateTime(item.DepartureDate, CultureInfo.InvariantCulture)).ToUpper();
                    VisitorModel model = new VisitorModel()
                    {
                        Id = item.GuestId,
                        Name = guestName,
                        EmailId = string.IsNullOrEmpty(item.EmailId) ? "" : item.EmailId,
                        Mobile = string.Format("Mobile No.  {0}", string.IsNullOrEmpty(item.Mobile) ? "" : item.Mobile),
                        OriginalArrival = item.ArrivalDate,
                        OriginalDeparture = item.DepartureDate,
                        FirstName = item.FirstName,
                        LastName = item.LastName,
                        MobileNumber = item.Mobile,
                        Arrival = string.IsNullOrEmpty(item.ArrivalDate) ? string.Empty : string.Format("Arrival     {0:ddd, MMM d} at ", (Convert.ToDateTime(item.ArrivalDate, CultureInfo.InvariantCulture))) + arrivalTime,
                        Departure = string.IsNullOrEmpty(item.DepartureDate) ? string.Empty : string.Format("Departure   {0:ddd, MMM d} at ", (Convert.ToDateTime(item.DepartureDate, CultureInfo.InvariantCulture))) + departureTime,
                        GuestType = item.GuestType.ToString(),
                        IsPrivate = item.IsPrivate,
                        Notes = string.IsNullOrEmpty(item.Notes) ? "" : item.Notes,
                        NotifyAtCheckIn = item.NotifyAtCheckIn,
                        Recurring = item.Recurring,
                        IsBlocked = isBlocked,
                        Enable = !(isBlocked),
                        AddedBy = item.AddedBy,
                        IsUpcoming = item.IsUpcoming,
                        MultipleEditImage = SvgImageSource.FromFile("ic_checkbox_unchecked.svg"),
                        IsChecked = false,
                        IsCheckBoxVisible = false
                    };
                    // A private entry goes into My Visitors only when the stored CardHolderId is
                    // nonzero and equals AddedBy; any other private entry is left out of both
                    // lists. Every non-private entry, blocked or not, goes into Shared Visitors.
                    if (model.IsPrivate)
                    {
                        if ((appData.UserData.CardHolderId != 0) && appData.UserData.CardHolderId == model.AddedBy)
                        {
                            myVisitorList.Add(model);
                        }
                    }
                    else
                    {
                        shareVisitorList.Add(model);
                    }
                    // Private entries are never blocked, so each one is counted here, including
                    // any left out of My Visitors above. Blocked shared entries are not counted.
                    if (!isBlocked)
                    {
                        visitorsCount++;
                    }
                }

                // Both collections are replaced as a whole rather than edited, so bound lists get
                // one change notification each.
                MyVisitors = myVisitorList;
                MyVisitorsCount = string.Format("My Visitors ({0})", MyVisitors.Count.ToString());
                SharedVisitors = shareVisitorList;
                SharedVisitorsCount = string.Format("Shared Visitors ({0})", SharedVisitors.Count.ToString());
                // The empty-state flag is set only after both collections have been assigned.
                if (MyVisitors.Count == 0 && SharedVisitors.Count == 0)
                {
                    NoRecordFound = true;
                }
                else
                {
                    NoRecordFound = false;
                }
                // The loading dialog opened after the connectivity check is hidden on every path:
                // here, on the early returns, and in the catch.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception exception)
            {
                // Any exception is logged after the dialog is hidden. If it was thrown while
                // models were being built, the collections assigned by an earlier load are still
                // in place.
                UserDialogs.Instance.HideLoading();
                LogWriter.WriteLog(LogType.Error, nameof(FillVisitors),
                    "Error while retrieving visitor list", exception);
            }
        }

        /// <summary>  
        /// Delete visitors method  
        /// </summary>  
        /// <param name="model">Visitor model.</param>  
        public async void DeleteVisitorAsync(VisitorModel model)
        {
            // The method is async void, so callers cannot await it or see when the deletion ends.
            if (!await Utilities.IsConnected())
            {
                return;
            }
            UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
            var response = await visitorManager.DeleteVisitor(model.Id);
            // The loading dialog is hidden as soon as the call returns, before the result is
            // checked.
            UserDialogs.Instance.HideLoading();
            if (response == null)
            {
                return;
            }
            // A response with an invalid token ends the method without changing the list.
            if (!Utilities.GenericUtilities<string>.IsValidToken(response))
            {
                UserDialogs.Instance.HideLoading();
                return;
            }
            // On success the item is removed locally instead of reloading. visitorsCount drops by
            // one, so ShowEditMutipleAction hides the option once fewer than two visitors remain.
            if (response.IsSuccess)
            {
                this.MyVisitors.Remove(model);
                this.MyVisitorsCount = string.Format("My Visitors ({0})", MyVisitors.Count.ToString());
                this.visitorsCount -= 1;
                this.ShowEditMutipleAction();
            }
        }

        /// <summary>  
        /// Delete shared visitors method  
        /// </summary>  
        /// <param name="model">Visitor model.</param>  
        public async void DeleteSharedVisitorAsync(VisitorModel model)
        {
            // Follows the same steps as DeleteVisitorAsync but removes the item from
            // SharedVisitors and updates its label.
            if (!await Utilities.IsConnected())
            {
                return;
            }
            UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
            var returnResult = await visitorManager.DeleteVisitor(model.Id);
            UserDialogs.Instance.HideLoading();
            if (returnResult == null)
            {
                return;
            }
            if (!Utilities.GenericUtilities<string>.IsValidToken(returnResult))
            {
                UserDialogs.Instance.HideLoading();
                return;
            }
            // After a removal, the decrement and the recheck keep the edit-multiple option in step
            // with the shared list.
            if (returnResult.IsSuccess)
            {
                this.SharedVisitors.Remove(model);
                this.SharedVisitorsCount = string.Format("Shared Visitor ({0})", SharedVisitors.Count.ToString());
                this.visitorsCount -= 1;
                this.ShowEditMutipleAction();
            }
        }

        /// <summary>  
        /// Edit visitors method  
        /// </summary>  
        /// <param name="model">Model Value.</param>  
        public async Task EditVisitorAsync(ManageVisitorPage model)
        {
            // The given page is pushed only when a connection is available; otherwise the method
            // returns without any navigation.
            if (!await Utilities.IsConnected())
            {
                return;
            }
            await Application.Current.MainPage.Navigation.PushAsync(model);
        }
        #endregion
    }
}
