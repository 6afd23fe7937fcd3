using System;
using System.Reflection;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using System.Threading.Tasks;
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Entities.Request;
using System.Collections.Generic;
using DRATETIX.Portable.Common;
using Plugin.Connectivity;
using DRATETIX.Portable.Interfaces;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// View model for Visitor multiple edit view
    /// </summary>
    public class VisitorMultipleEditViewModel : BaseViewModel
    {
        /// <summary>
        /// Date time control object reference
        /// </summary>
        public DateTimeControl dateTimeControl;
        /// <summary>
        /// Object reference to mange visitors
        /// </summary>
        private readonly IVisitorManager visitorManager;
        /// <summary>
        /// List of guest ids
        /// </summary>
        List<int> GuestIds = new List<int>();
        /// <summary>
        /// Is date is start date 
        /// </summary>
        private bool isStartDate;
        /// <summary>
        /// Start date time object 
        /// </summary>
        public DateTime startDateTime;
        /// <summary>
        /// End date time object 
        /// </summary>
        public DateTime endDateTime;
        /// <summary>
        /// Display start date as string 
        /// </summary>
        private string displayStartDate;
        /// <summary>
        /// Header
        /// </summary>
        private string headerTitle;
        /// <summary>
        /// Display end date as string 
        /// </summary>
        private string displayEndDate;
        /// <summary>
        /// Error message for arrival date
        /// </summary>
        private string errorMessageForArrivalDate;
        /// <summary>
        /// Error message for date
        /// </summary>
        private string errorMessageForDate;
        /// <summary>
        /// Is date incorrect message show
        /// </summary>
        private bool isDateInCorrectMessageShow;
        /// <summary>
        /// Display arrival date message
        /// </summary>
        private bool isShowArrivalDateMsg;
        /// <summary>
        /// Get or set Is start date
        /// </summary>
        public bool IsStartDate
        {
            get { return isStartDate; }
            set { SetProperty(ref isStartDate, value); }
        }
        /// <summary>
        /// Getr set start date time
        /// </summary>
        public DateTime StartDateTime
        {
            get { return startDateTime; }
            set { SetProperty(ref startDateTime, value); }
        }
        /// <summary>
        /// Get or set  end date time
        /// </summary>
        public DateTime EndDateTime
        {
            get { return endDateTime; }
            set { SetProperty(ref endDateTime, value); }
        }
        /// <summary>
        /// Get image file
        /// </summary>
        public string ICArrowImg
        {
            get
            {
                return "DRATETIX.Portable.Images.ic_arrow.svg";
            }
        }
        /// <summary>
        /// Get or set display start date
        /// </summary>
        public string DisplayStartDate
        {
            get { return displayStartDate; }
            set { SetProperty(ref displayStartDate, value); }
        }
        /// <summary>
        /// Get or set header title
        /// </summary>
        public string HeaderTitle
        {
            get { return headerTitle; }
            set { SetProperty(ref headerTitle, value); }
        }
        /// <summary>
        /// Get or set display end date
        /// </summary>
        public string DisplayEndDate
        {
            get { return displayEndDate; }
            set { SetProperty(ref displayEndDate, value); }
        }
        /// <summary>
        /// Get set error message for arrival date
        /// </summary>
        public string ErrorMessageForArrivalDate
        {
            get { return errorMessageForArrivalDate; }
            set { SetProperty(ref errorMessageForArrivalDate, value); }
        }
        /// <summary>
        /// Get or set error message for date
        /// </summary>
        public string ErrorMessageForDate
        {
            get { return errorMessageForDate; }
            set { SetProperty(ref errorMessageForDate, value); }
        }
        /// <summary>
        /// Get set date in correct message show
        /// </summary>
        public bool IsDateInCorrectMessageShow
        {
            get { return isDateInCorrectMessageShow; }
            set { SetProperty(ref isDateInCorrectMessageShow, value); }
        }
        /// <summary>
        /// Get or set is show arrvial data msg
        /// </summary>
        public bool IsShowArrivalDateMsg
        {
            get { return isShowArrivalDateMsg; }
            set { SetProperty(ref isShowArrivalDateMsg, value); }
        }
        /// <summary>
        /// Command to show date picker
        /// </summary>
        public ICommand ShowDatePicker { get; set; }
        /// <summary>
        /// Command to cancel edit event
        /// </summary>
        public ICommand OnCancelClick { get; }
        /// <summary>
        /// Command to save 
        /// </summary>
        public ICommand OnSaveChanges { get; }
        /// <summary>
        /// Constrcutor
        /// </summary>
        /// <param name="guestIds"></param>
        public VisitorMultipleEditViewModel(List<int> guestIds) : base(null)
        {
            // The caller's list is kept by reference, so later changes to it by the caller reach
            // the request sent on save.
            GuestIds = guestIds;
            visitorManager = App.ApplicationContainer.Resolve<IVisitorManager>();
            ShowDatePicker = new Command<string>(async (a) => await this.ShowDateTimePicker(a));
            // Start and end both open on the current moment, so the end-after-start rule fails
            // until a later departure is picked.
            DisplayStartDate = String.Format("{0:ddd, MMM d} at {1:t}", DateTime.Now, DateTime.Now);
            DisplayEndDate = String.Format("{0:ddd, MMM d} at {1:t}", DateTime.Now, DateTime.Now);
            HeaderTitle = "Change Date & Time";
            StartDateTime = DateTime.Now;
            EndDateTime = DateTime.Now;
            OnCancelClick = new Command(async () => { await PopupNavigation.PopAsync(true); });
            OnSaveChanges = new Command<string>(async (a) => await this.UpdateMultipleDateTime(a));
        }
        /// <summary>
        /// Update multiple date time
        /// </summary>
        /// <returns></returns>
        private async Task UpdateMultipleDateTime(string s)
        {
            try
            {
                // The flag stays true after any failed check in SetDateTime, so save does nothing
                // until a valid pair of dates is chosen.
                if (IsDateInCorrectMessageShow == true)
                    return;

                var startTime = Utilities.StripMilliseconds(StartDateTime.TimeOfDay);
                var endTime = Utilities.StripMilliseconds(EndDateTime.TimeOfDay);

                // The second comparison already covers the first, so this rejects a same-day
                // departure equal to or before arrival, compared to the second. Example: 10:00:00
                // and 10:00:00.4 both become 10:00:00 and are rejected.
                if ((StartDateTime.Date == EndDateTime.Date) && (endTime < startTime || endTime <= startTime))
                {

                    IsDateInCorrectMessageShow = true;
                    ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                    return;
                }
                // Setting the flag to true here means a second tap on save returns at the first
                // check while the request is out; it is cleared once the save ends, so a failed
                // save can be tapped again.
                IsDateInCorrectMessageShow = true;
                ErrorMessageForDate = string.Empty;
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Errors from the request are held and reported after the try block, so
                    // logging and the alert run outside the catch.
                    int check = 0;
                    Exception ex = null;
                    try
                    {
                        // Seconds are dropped here, so the server gets minute precision, for
                        // example 2024-05-03T14:30 for 14:30:45.
                        var arrival = StartDateTime.ToString("yyyy-MM-ddTHH:mm");
                        var updated = EndDateTime.ToString("yyyy-MM-ddTHH:mm");
                        EditMultipleGuestRequest request = new EditMultipleGuestRequest()
                        {
                            GuestType = GuestType.Visitor,
                            GuestIdList = GuestIds,
                            ArrivalDateTime = arrival,
                            DepartureDateTime = updated
                        };
                        var result = await visitorManager.EditMultipleVisitors(request);
                        if (result != null && result.IsSuccess)
                        {
                            // The popup is closed before navigating, so the landing page pushed
                            // next is not covered by the popup.
                            await PopupNavigation.PopAsync(true);
                            switch (Device.RuntimePlatform)
                            {
                                case Device.iOS:
                                    await Application.Current.MainPage.Navigation.PushAsync(new VisitorsLandingPage());
                                    break;
                                case Device.Android:
                                    // On Android the visitor lists are rebuilt as a tabbed page
                                    // with upcoming and past tabs. On iOS a single landing page is
                                    // used, and its view model shows its own tabs there.
                                    TabbedPage tabbedPage = new TabbedPage
                                    {
                                        Title = "Visitors",
                                        Children =
                                        {
                                            new VisitorsLandingPage
                                            {
                                                Title = "UPCOMING VISITOR",
                                                BackgroundColor = Color.FromHex("#f2f2f2")
                                            },
                                            new PastVisitors
                                            {
                                                Title = "PAST VISITOR",
                                                BackgroundColor = Color.FromHex("#f2f2f2")
                                            }
                                        },
                                        BarBackgroundColor = Color.FromRgb(65, 65, 65),
                                        BackgroundColor = Color.FromRgb(38, 38, 38),
                                        BarTextColor = Color.White
                                    };
                                    await Application.Current.MainPage.Navigation.PushAsync(tabbedPage);
                                    // This removes the page just below the new tabbed page. There
                                    // must be at least two pages on the stack, or the index is
                                    // negative and the outer catch only logs the error.
                                    Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
                                    break;
                                default:
                                    await Application.Current.MainPage.Navigation.PushAsync(new VisitorsLandingPage());
                                    break;
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, "Error while updating visitors.", ConstantMessages.Ok);
                        }
                    }
                    catch (Exception exception)
                    {
                        check = 1;
                        ex = exception;
                    }
                    if (check == 1)
                    {
                        LogWriter.WriteLog(LogType.Error, nameof(UpdateMultipleDateTime),
                             "Error while updating multiple date time", ex);
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, "Error while updating records.", ConstantMessages.Ok);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NoNetwork, ConstantMessages.Ok);
                }
                IsDateInCorrectMessageShow = false;
            }
            catch (Exception exception)
            {
                // This catch only logs. The user sees no alert for failures outside the inner
                // request block.
                LogWriter.WriteLog(LogType.Error, nameof(UpdateMultipleDateTime),
                    "Error while updating multiple date time", exception);
            }
        }
        /// <summary>
        /// Show date time picker
        /// </summary>
        private async Task ShowDateTimePicker(string value)
        {
            KeyboardHelperService.Instance.HideKeyboard();
            if (value == "IsStartDate")
            {
                // Choosing the start always opens the picker on the current StartDateTime.
                dateTimeControl = new DateTimeControl(Convert.ToString(StartDateTime), null, true, false, this);
                IsStartDate = true;
            }
            else
            {
                // If the end is later than the start, the picker opens on the end. If the end
                // equals or precedes the start, the picker opens on the start.
                if (EndDateTime == DateTime.MinValue || EndDateTime <= StartDateTime)
                {
                    dateTimeControl = new DateTimeControl(Convert.ToString(StartDateTime), null, true, false, this);
                }
                else
                {
                    dateTimeControl = new DateTimeControl(Convert.ToString(EndDateTime), null, true, false, this);
                }
                IsStartDate = false;
            }
            await PopupNavigation.PushAsync(dateTimeControl, true);
        }
        /// <summary>
        /// Set date and time
        /// </summary>
        public void SetDateTime()
        {

            try
            {
                // This depends on ShowDateTimePicker having set dateTimeControl and IsStartDate
                // for the picker that is now closing.
                var selectedTime = dateTimeControl.Value;
                if (IsStartDate)
                {
                    this.StartDateTime = selectedTime;
                    DisplayStartDate = String.Format("{0:ddd, MMM d} at {1:t}", this.StartDateTime, this.StartDateTime);
                }
                else
                {
                    this.EndDateTime = selectedTime;
                    DisplayEndDate = String.Format("{0:ddd, MMM d} at {1:t}", this.EndDateTime, this.EndDateTime);
                }
                var startTime = Utilities.StripMilliseconds(this.StartDateTime.TimeOfDay);
                var endTime = Utilities.StripMilliseconds(this.EndDateTime.TimeOfDay);
                var now = Utilities.StripMilliseconds(DateTime.Now.TimeOfDay);
                // The arrival check rejects an earlier day, and an earlier time when arrival is
                // today.
                if (this.StartDateTime.Date < DateTime.Now.Date || (this.StartDateTime.Date == DateTime.Now.Date && startTime < now))
                {
                    ErrorMessageForDate = "Arrival date & time should be greater than or equal to current date.";
                    IsDateInCorrectMessageShow = true;
                    return;
                }
                else if (this.EndDateTime.Date < DateTime.Now.Date || (this.EndDateTime.Date == DateTime.Now.Date && endTime < now))
                {
                    IsDateInCorrectMessageShow = true;
                    ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                    return;
                }
                else if (this.StartDateTime.Date > this.EndDateTime.Date || (this.StartDateTime.Date > this.EndDateTime.Date && startTime > endTime))
                {
                    IsDateInCorrectMessageShow = true;
                    ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                    return;
                }
                else if (this.StartDateTime.Date == this.EndDateTime.Date && endTime <= startTime)
                {
                    IsDateInCorrectMessageShow = true;
                    ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                    return;
                }
                // This is the only place that clears the flag, which lets UpdateMultipleDateTime
                // save.
                IsDateInCorrectMessageShow = false;
                IsShowArrivalDateMsg = false;
            }
            catch (Exception exception)
            {
                LogWriter.WriteLog(LogType.Error, MethodInfo.GetCurrentMethod().Name, "Error while setting multiple date time", exception);
            }
        }
    }
}
