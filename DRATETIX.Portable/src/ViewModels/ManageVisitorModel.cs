/*
 * Drives a screen for adding one or more visitors or editing one existing visitor, holding the
 * visitor rows, arrival and departure times, recurring weekdays, a private flag and a
 * notify-at-check-in flag as bindable properties. The constructor runs Initialization for
 * defaults, then SetAddEditModel either builds a blank row or copies an existing visitor's data,
 * and then the commands are wired. Date and weekday choices go through popups: ShowDateTimePicker
 * and OpenRecurrPopup store the popup they create in dateTimeControl or multiPage, and SetDateTime
 * and SetSelectedRecurringDays read the chosen value back from that stored popup, so they need it
 * to exist first. Saving runs IsValidate, then SaveVisitors sends either an edit request for a
 * single existing visitor or an add request for every row through IVisitorManager, and navigates
 * away on success.
 */
using Acr.UserDialogs;
using Autofac;
using AutoMapper;
using FFImageLoading.Svg.Forms;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using DRATETIX.Portable.Common;
using System.Text.RegularExpressions;
using DRATETIX.Entities.Response;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// One instance serves one page; its Visitors list holds one row per visitor being entered, and
    /// every row shares the page-level arrival, departure, recurrence, privacy, notify and notes
    /// values.
    /// </summary>
    public class ManageVisitorModel : BaseViewModel
    {
        /// <summary>
        /// Replaced each time OpenRecurrPopup runs. SetSelectedRecurringDays reads the selection
        /// from it, so that method must only be called after OpenRecurrPopup has set this field.
        /// </summary>
        public SelectMultipleBasePage<RecurringDays> multiPage;
        /// <summary>
        /// Backing list for Visitors. The constructor assigns it to Visitors, so AddNewVisitor's
        /// direct Add on this field changes the same list instance that Visitors returns.
        /// </summary>
        List<Visitor> visitors;
        /// <summary>
        /// Replaced on every ShowDateTimePicker call; SetDateTime reads its Value, so it applies to
        /// whichever picker was created last.
        /// </summary>
        public DateTimeControl dateTimeControl;
        private readonly ManageVisitorPage visitorPage;
        private readonly IVisitorManager visitorManager;
        /// <summary>
        /// Backing fields for the bindable flags declared further down. isSaveButtonEnable is
        /// cleared by the date checks in SetDateTime and IsValidate, and set again by the Save
        /// command.
        /// </summary>
        bool isFromEdit;
        bool isPastVisitor;
        bool isShowAddMoreVisitors;
        bool isStartDate;
        bool isDateInCorrectMessageShow;
        bool isShowArrivalDateMsg;
        bool isShowRecurringErrorMsg;
        bool isSaveButtonEnable;
        string neverRecurringDaysText;
        string errorMessageForArrivalDate;
        string errorMessageForDate;
        string errorMessageForRecurring;
        /// <summary>
        /// Assign only through the RecurringDays property so that NeverRecurringDaysText is
        /// recomputed.
        /// </summary>
        List<RecurringDays> recurringDays;
        string saveButtonText;
        /// <summary>
        /// Shown on a row by IsValidate when the matching field is null, empty or whitespace.
        /// </summary>
        private const string fNameValidationMessage = "Please enter a first name.";
        private const string lNameValidationMessage = "Please enter a last name.";
        private const string mnValidationMessage = "Please enter a mobile number.";




        /// <summary>
        /// OpenRecurringPopup is assigned inside a multiPage null check in the constructor; the
        /// other commands are assigned unconditionally there.
        /// </summary>
        public ICommand OpenRecurringPopup { get; }
        public ICommand HeaderTapped { get; }
        public ICommand AddMoreVisitors { get; }
        public ICommand ToggleListView { get; }
        public ICommand ShowDatePicker { get; set; }
        public ICommand CheckBoxClicked { get; protected set; }
        public ICommand RadioButtonClicked { get; protected set; }
        public ICommand Save { get; }
        public ICommand Cancel { get; }
        /// <summary>
        /// Defaults for add mode. It runs before SetAddEditModel, so edit mode overwrites the
        /// title, button text, dates, radio images and recurring days set here. Both radio images
        /// start unselected until SetAddEditModel chooses one.
        /// </summary>
        private void Initialization()
        {
            Title = "Add Visitor";
            NotifyCheckImageName = "ic_checklogin.png";
            RadioButtonImageYes = SvgImageSource.FromFile("ic_radio_unselected.svg");
            RadioButtonImageNo = SvgImageSource.FromFile("ic_radio_unselected.svg");
            SaveButtonText = "Add";
            NeverRecurringDaysText = "Never";
            RecurringDays = GetDays();
            ImageAddMoreVisitors = SvgImageSource.FromFile("ic_add.svg");
            IsSaveButtonEnable = true;
            // Renders as a short weekday, short month and day, then " at " and the culture's short
            // time pattern, for example "Tue, Mar 5 at 3:07 PM" in an English culture.
            DisplayStartDate = string.Format($"{DateTime.Now:ddd, MMM d} at {DateTime.Now:t}");
            DisplayEndDate = string.Format($"{DateTime.Now:ddd, MMM d} at {DateTime.Now:t}");
            // Departure starts equal to arrival. While they stay equal, ShowDateTimePicker opens
            // the departure picker at the arrival time.
            StartDateTime = DateTime.Now;
            EndDateTime = DateTime.Now;
            Notes = string.Empty;
        }

        /// <summary>
        /// Bound as text, so the value is a string rather than a number.
        /// </summary>
        string opacity = "1";
        public string Opacity
        {
            get { return opacity; }
            set { SetProperty(ref opacity, value); }
        }
        /// <summary>
        /// Opens the multi-select popup for weekdays. When the first row has a server id or a
        /// non-empty TempVisitorId, the live RecurringDays list is passed, so the popup starts from
        /// the current selection; otherwise it gets a fresh list from GetDays with nothing
        /// selected.
        /// </summary>
        private async Task OpenRecurrPopup()
        {
            List<DRATETIX.Portable.Models.RecurringDays> selectedRecurrData = new List<DRATETIX.Portable.Models.RecurringDays>();
            KeyboardHelperService.Instance.HideKeyboard();
            // Visitors[0] assumes at least one row; the constructor starts the list with one.
            if (Visitors[0].VisitorId != 0 || !string.IsNullOrEmpty(Convert.ToString(Visitors[0].TempVisitorId)))
            {
                selectedRecurrData = RecurringDays;
            }
            else
            {
                selectedRecurrData = GetDays();
            }
            multiPage = new SelectMultipleBasePage<RecurringDays>(selectedRecurrData, false, this)
            {
                Title = "Check all that apply"
            };
            
            // Only pushes the popup; the selection is read back later by SetSelectedRecurringDays
            // from multiPage.
            await PopupNavigation.PushAsync(multiPage, true);
        }

        /// <summary>
        /// Copies the popup's selection onto the existing RecurringDays items by matching Id, not
        /// by reference, so it works whether the popup was given the live list or a fresh copy from
        /// GetDays. Items not in the selection are cleared. If RecurringDays is null, nothing is
        /// marked and the summary becomes "Never".
        /// </summary>
        public void SetSelectedRecurringDays()
        {
            List<DRATETIX.Portable.Models.RecurringDays> recurringDaysFromPopup = multiPage.GetSelection();
            if (RecurringDays != null)
            {
                foreach (var item in RecurringDays)
                {
                    if (recurringDaysFromPopup.Exists(x => x.Id == item.Id))
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
            }
            // Assigning the list to itself reruns the setter, which rebuilds
            // NeverRecurringDaysText from the new IsSelected flags. Changing the flags alone does
            // not touch the setter. For example, items named Monday and Friday being selected
            // would give "Monday,Friday".
            RecurringDays = RecurringDays;
        }

        /// <summary>
        /// Returns the first visitor row and sets the page-level state. A null argument gives a
        /// blank add-mode row: not private with the Yes radio selected, notify on, and add-more
        /// shown. Otherwise it enters edit mode, copies the visitor's names, number, dates, notes,
        /// weekdays, privacy and notify flag, and hides add-more. Any exception is logged, and the
        /// row is returned as filled so far.
        /// </summary>
        private DRATETIX.Portable.ViewModels.Visitor SetAddEditModel(DRATETIX.Portable.Models.VisitorModel existingVisitor)
        {
            DRATETIX.Portable.ViewModels.Visitor newVisitor = new Visitor();

            try
            {
                if (existingVisitor == null)
                {
                    newVisitor = new DRATETIX.Portable.ViewModels.Visitor
                    {
                        HeaderImageSource = SvgImageSource.FromFile("ic_avatar.svg"),
                        FirstName = "",
                        LastName = "",
                        MobileNumber = "",
                        IsVisitorVisible = true,
                        TempVisitorId = Guid.NewGuid(),
                        IsShowDeleteImage = false,
                        IsShowValidation = false,
                        ArrowDirectionImageSource = "DRATETIX.Portable.Images.ic_arrow_down.svg",
                        IsHeaderArrowVisible = false
                    };
                    // In add mode, not private pairs with the Yes radio image, which is the same
                    // mapping ShareRoomMatesStatus uses for "y".
                    this.IsPrivate = false;
                    RadioButtonImageYes = SvgImageSource.FromFile("ic_radio_selected.svg");
                    RadioButtonImageNo = SvgImageSource.FromFile("ic_radio_unselected.svg");
                    this.IsShowAddMoreVisitors = true;
                    // Goes through the property; the checked image was already chosen in
                    // Initialization, so the image and the flag agree.
                    this.NotifyCheck = true;
                    IsFromEdit = false;
                }
                else
                {
                    SaveButtonText = "Save";
                    Title = "Edit Visitor";
                    IsFromEdit = true;
                    newVisitor.VisitorId = existingVisitor.Id;
                    newVisitor.TempVisitorId = Guid.NewGuid();
                    newVisitor.FirstName = existingVisitor.FirstName;
                    newVisitor.LastName = existingVisitor.LastName;
                    newVisitor.MobileNumber = existingVisitor.MobileNumber;
                    // DateTime.Parse uses the current culture. A null or unparsable
                    // OriginalArrival or OriginalDeparture throws, and the catch returns a row
                    // with only the id and name fields set so far.
                    StartDateTime = DateTime.Parse(existingVisitor.OriginalArrival);
                    Notes = existingVisitor.Notes;
                    EndDateTime = DateTime.Parse(existingVisitor.OriginalDeparture);
                    newVisitor.IsShowValidation = false;
                    newVisitor.ArrowDirectionImageSource = "DRATETIX.Portable.Images.ic_arrow_down.svg";
                    newVisitor.IsHeaderArrowVisible = false;
                    var endTime = Utilities.StripMilliseconds(EndDateTime.TimeOfDay);
                    var currTime = Utilities.StripMilliseconds(DateTime.Now.TimeOfDay);
                    // IsPastVisitor is the inverse of IsUpcoming. It affects which picker
                    // ShowDateTimePicker opens, whether IsValidate checks the arrival against now,
                    // and whether SaveVisitors sends an edit or an add request.
                    if (!existingVisitor.IsUpcoming)
                    {
                        IsPastVisitor = true;
                    }
                    else
                    {
                        IsPastVisitor = false;
                    }

                    DisplayStartDate = string.Format($"{StartDateTime:ddd, MMM d} at {StartDateTime:t}");
                    DisplayEndDate = string.Format($"{EndDateTime:ddd, MMM d} at {EndDateTime:t}");
                    // Starts from a fresh unselected list and selects each item whose Id equals
                    // the integer value of one of the visitor's Recurring enum values; for
                    // example, a Recurring entry with value 3 selects the item whose Id is 3. A
                    // null Recurring list throws inside this loop and falls to the catch.
                    RecurringDays = GetDays();
                    if (RecurringDays != null)
                    {
                        foreach (var item in RecurringDays)
                        {
                            if (existingVisitor.Recurring.Exists(x => (int)x == item.Id))
                            {
                                item.IsSelected = true;
                            }
                            else
                            {
                                item.IsSelected = false;
                            }
                        }
                    }

                    // Self-assignment reruns the setter so that the "Never" or comma-joined
                    // summary reflects the flags just set.
                    RecurringDays = RecurringDays;
                    // Private maps to the No radio selected and not private maps to Yes, the same
                    // pairing ShareRoomMatesStatus uses.
                    if (existingVisitor.IsPrivate)
                    {
                        IsPrivate = true;
                        RadioButtonImageYes = SvgImageSource.FromFile("ic_radio_unselected.svg");
                        RadioButtonImageNo = SvgImageSource.FromFile("ic_radio_selected.svg");
                    }
                    else
                    {
                        IsPrivate = false;
                        RadioButtonImageYes = SvgImageSource.FromFile("ic_radio_selected.svg");
                        RadioButtonImageNo = SvgImageSource.FromFile("ic_radio_unselected.svg");
                    }

                    newVisitor.HeaderImageSource = SvgImageSource.FromFile("ic_avatar.svg");
                    // The flag is set through the property first. CheckTermCondition with an empty
                    // argument does not toggle it; it only syncs NotifyCheckImageName to the flag.
                    NotifyCheck = existingVisitor.NotifyAtCheckIn;
                    CheckTermCondition("");
                    // Edit mode handles a single visitor, so the add-more control is hidden.
                    this.IsShowAddMoreVisitors = false;
                    newVisitor.IsVisitorVisible = true;
                }
                return newVisitor;
            }
            catch (Exception ex)
            {
                // Page-level properties assigned before the failure, such as the title, IsFromEdit
                // and the dates, keep their new values.
                LogWriter.WriteLog(LogType.Error, "SetAddEditModel", "Error on Editing visitor", ex);
                return newVisitor;
            }
        }

        /// <summary>
        /// CurrentPage is cast to ManageVisitorPage, so any other page type throws
        /// InvalidCastException here. Initialization must run before SetAddEditModel so that
        /// edit-mode values replace the defaults rather than the reverse. IVisitorManager is
        /// resolved from the application's Autofac container.
        /// </summary>
        public ManageVisitorModel(BaseContentPage page, VisitorModel existingVisitor = null) : base(page)
        {
            visitorPage = (ManageVisitorPage)CurrentPage;
            visitorManager = App.ApplicationContainer.Resolve<IVisitorManager>();
            Initialization();
            if (multiPage == null)
            {
                OpenRecurringPopup = new Command(async () => await OpenRecurrPopup());
            }

            // The returned row becomes the only entry of the visitors list built below.
            var newVisitor = SetAddEditModel(existingVisitor);
            AddMoreVisitors = new Command(() => AddNewVisitor());
            visitors = new List<Visitor>
            {
                newVisitor
            };
            // The string parameters are "IsStartDate" for the arrival picker (anything else opens
            // the departure picker), "y" or "n" for the radio buttons, and "click" to toggle the
            // notify checkbox.
            ShowDatePicker = new Command<string>(async (value)=> await ShowDateTimePicker(value));
            CheckBoxClicked = new Command<string>((value) => CheckTermCondition(value));
            RadioButtonClicked = new Command<string>((value) => ShareRoomMatesStatus(value));
            Cancel = new Command(async()=> await Application.Current.MainPage.Navigation.PopAsync());
            // The save button is re-enabled before saving. RefreshListView runs whether validation
            // passed or not, so the per-row validation flags set by IsValidate are redrawn either
            // way.
            Save = new Command(async ()=> {
                if (IsValidate())
                {
                    IsSaveButtonEnable = true;
                    await SaveVisitors();                    
                }
                visitorPage.RefreshListView(Visitors);
            });
            // Assigned through the property so bindings see the list; it is the same instance as
            // the visitors field.
            Visitors = visitors;

            // Button heights are 35 by default and 40 on iOS. They are plain auto-properties
            // without SetProperty, so later assignments would not update a bound view.
            this.CancelButtonHeight = 35;
            this.SaveButtonHeight = 35;
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.CancelButtonHeight = 40;
                this.SaveButtonHeight = 40;
            }
        }



        public double CancelButtonHeight { get; set; }
        public double SaveButtonHeight { get; set; }

        /// <summary>
        /// Appends a blank row with its delete icon shown, then lets BindVisitorList collapse every
        /// row and expand the new last one before the page redraws and scrolls. LastName and
        /// MobileNumber are left null, and IsValidate treats null as blank.
        /// </summary>
        public void AddNewVisitor()
        {
            try
            {
                var visitor = new DRATETIX.Portable.ViewModels.Visitor
                {
                    HeaderImageSource = SvgImageSource.FromFile("ic_avatar.svg"),
                    FirstName = "",
                    IsVisitorVisible = true,
                    TempVisitorId = Guid.NewGuid(),
                    IsShowDeleteImage = true,
                    IsShowValidation = false,
                    ArrowDirectionImageSource = "DRATETIX.Portable.Images.ic_arrow_up.svg",
                    IsHeaderArrowVisible = true
                };
                visitors.Add(visitor);
                BindVisitorList();
                visitorPage.RefreshListView(visitors);
                visitorPage.ScrollVisitorsList(visitors);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "AddNewVisitor", "Error while adding new visitor", ex);
            }
        }
        /// <summary>
        /// Keeps an accordion layout: every row is collapsed with delete and a down arrow, then the
        /// last row is expanded with an up arrow. For example, with 3 rows, rows 0 and 1 are
        /// collapsed and row 2 is open with delete and arrow shown. With 1 row, that row is open
        /// with delete and arrow hidden.
        /// </summary>
        public void BindVisitorList()
        {
            if (Visitors == null) return;
            foreach (var item in Visitors)
            {
                item.IsVisitorVisible = false;
                item.IsShowDeleteImage = true;
                item.ArrowDirectionImageSource = "DRATETIX.Portable.Images.ic_arrow_down.svg";
                item.IsHeaderArrowVisible = true;
            }
            if (Visitors.Count > 0)
            {
                var lastItem = Visitors.Last();
                lastItem.IsVisitorVisible = true;
                lastItem.IsShowDeleteImage = Visitors.Count == 1 ? false : true;
                lastItem.ArrowDirectionImageSource = "DRATETIX.Portable.Images.ic_arrow_up.svg";
                lastItem.IsHeaderArrowVisible = lastItem.IsShowDeleteImage ? true : false;
            }
        }
        /// <summary>
        /// "IsStartDate" opens the arrival picker at StartDateTime and sets IsStartDate, so
        /// SetDateTime writes the arrival; any other value opens the departure picker. Dates are
        /// passed as text formatted in the current culture. Times of day are compared after
        /// Utilities.StripMilliseconds and always together with a date check.
        /// </summary>
        private async Task ShowDateTimePicker(String value)
        {
            KeyboardHelperService.Instance.HideKeyboard();
            if (value == "IsStartDate")
            {
                var startTime = Utilities.StripMilliseconds(StartDateTime.TimeOfDay);
                var currTime = Utilities.StripMilliseconds(DateTime.Now.TimeOfDay);
                // For an upcoming visitor being edited whose arrival has already passed (an
                // earlier date, or today at an earlier time), a control is created with false and
                // the method returns without pushing it or setting IsStartDate. For example, an
                // arrival of yesterday at 09:00 takes this path and no popup appears.
                if (!IsPastVisitor && IsFromEdit)
                {
                    if (StartDateTime.Date < DateTime.Now.Date || (StartDateTime.Date == DateTime.Now.Date && startTime < currTime))
                    {
                        dateTimeControl = new DateTimeControl(System.Convert.ToString(StartDateTime), this, false, IsPastVisitor);
                        return;
                    }
                    else
                    {
                        dateTimeControl = new DateTimeControl(System.Convert.ToString(StartDateTime), this, true, IsPastVisitor);
                    }
                }
                else
                {
                    dateTimeControl = new DateTimeControl(System.Convert.ToString(StartDateTime), this, true, IsPastVisitor);
                }
                IsStartDate = true;
            }
            else
            {
                // An unset departure time, or one that is not after arrival, opens the picker at
                // the arrival time.
                if (EndDateTime == DateTime.MinValue || EndDateTime <= StartDateTime)
                {
                    dateTimeControl = new DateTimeControl(System.Convert.ToString(StartDateTime), this, true, IsPastVisitor);
                }
                else
                {
                    dateTimeControl = new DateTimeControl(System.Convert.ToString(EndDateTime), this, true, IsPastVisitor);
                }
                // False makes the next SetDateTime write the departure.
                IsStartDate = false;
            }
            await PopupNavigation.PushAsync(dateTimeControl, true);

        }

        /// <summary>
        /// Writes the picked value into the arrival or departure according to IsStartDate, then
        /// rechecks the range in order. An arrival today but earlier than now shows the arrival
        /// error, disables save and skips the departure checks, leaving the departure message flags
        /// as they were. Otherwise the departure fails if it is before now, on an earlier date than
        /// the arrival, or on the same date at or before the arrival time. Example: with the time
        /// now 08:00, an arrival today at 10:00 and a departure today at 09:30 fails the last
        /// check.
        /// </summary>
        public void SetDateTime()
        {
            DateTime dateTime = dateTimeControl.Value;
            if (IsStartDate)
            {
                StartDateTime = dateTime;
                DisplayStartDate = string.Format($"{StartDateTime:ddd, MMM d} at {StartDateTime:t}");
            }
            else
            {
                EndDateTime = dateTime;
                DisplayEndDate = string.Format($"{EndDateTime:ddd, MMM d} at {EndDateTime:t}");
            }
            var stTime = Utilities.StripMilliseconds(StartDateTime.TimeOfDay);
            var endTime = Utilities.StripMilliseconds(EndDateTime.TimeOfDay);
            var currTime = Utilities.StripMilliseconds(DateTime.Now.TimeOfDay);

            // Only the same-day case is checked here, so an arrival on an earlier date does not
            // show this message.
            if (StartDateTime.Date == DateTime.Now.Date && stTime < currTime)
            {
                IsShowArrivalDateMsg = true;
                IsSaveButtonEnable = false;
                ErrorMessageForArrivalDate = "Arrival date & time should be greater than or equal to current date.";
            }
            else
            {
                IsShowArrivalDateMsg = false;
                ErrorMessageForArrivalDate = string.Empty;
                if (EndDateTime.Date < DateTime.Now.Date || (EndDateTime.Date == DateTime.Now.Date && endTime < currTime))
                {
                    IsDateInCorrectMessageShow = true;
                    IsSaveButtonEnable = false;
                    ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                }
                else if (StartDateTime.Date > EndDateTime.Date)
                {
                    IsDateInCorrectMessageShow = true;
                    IsSaveButtonEnable = false;
                    ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                }
                else if (StartDateTime.Date == EndDateTime.Date && endTime <= stTime)
                {
                    IsDateInCorrectMessageShow = true;
                    ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                    IsSaveButtonEnable = false;
                }
                else
                {
                    IsSaveButtonEnable = true;
                    IsDateInCorrectMessageShow = false;
                }
            }

        }

        /// <summary>
        /// Enum.GetNames returns the names ordered by their underlying values, so the list follows
        /// that order.
        /// </summary>
        public List<String> GetDataSourceTypes()
        {
            return Enum.GetNames(typeof(DRATETIX.Entities.Days)).ToList();
        }
        /// <summary>
        /// Builds a new unselected item for every Days name except the one whose lowercase form is
        /// "none". Each call returns new objects, so selections survive only on the list held in
        /// RecurringDays. Convert.ToInt16 throws OverflowException for an enum value outside the
        /// short range.
        /// </summary>
        private List<DRATETIX.Portable.Models.RecurringDays> GetDays()
        {


            var dataSourceTypes = GetDataSourceTypes();

            List<DRATETIX.Portable.Models.RecurringDays> days = new List<RecurringDays>();
            foreach (var item in dataSourceTypes)
            {
                if (item.ToLower() != "none")
                {
                    DRATETIX.Portable.Models.RecurringDays recurringDays = new DRATETIX.Portable.Models.RecurringDays
                    {
                        Id = Convert.ToInt16(Enum.Parse(typeof(DRATETIX.Entities.Days), item)),
                        Name = item,
                        IsSelected = false
                    };
                    days.Add(recurringDays);
                }
            }
            return days;
        }

        public bool IsFromEdit { get { return isFromEdit; } set { SetProperty(ref isFromEdit, value); } }
        public bool IsPastVisitor { get { return isPastVisitor; } set { SetProperty(ref isPastVisitor, value); } }
        public bool IsShowAddMoreVisitors { get { return isShowAddMoreVisitors; } set { SetProperty(ref isShowAddMoreVisitors, value); } }
        public bool IsStartDate { get { return isStartDate; } set { SetProperty(ref isStartDate, value); } }
        public bool IsDateInCorrectMessageShow { get { return isDateInCorrectMessageShow; } set { SetProperty(ref isDateInCorrectMessageShow, value); } }
        public bool IsShowArrivalDateMsg { get { return isShowArrivalDateMsg; } set { SetProperty(ref isShowArrivalDateMsg, value); } }
        public bool IsShowRecurringErrorMsg { get => isShowRecurringErrorMsg; set { SetProperty(ref isShowRecurringErrorMsg, value); } }
        /// <summary>
        /// Cleared by failed date checks in SetDateTime and IsValidate; the Save command sets it
        /// back to true before calling SaveVisitors.
        /// </summary>
        public bool IsSaveButtonEnable { get { return isSaveButtonEnable; } set { SetProperty(ref isSaveButtonEnable, value); } }

        /// <summary>
        /// Derived value maintained by the RecurringDays setter: "Never" when the list is null or
        /// has nothing selected.
        /// </summary>
        public string NeverRecurringDaysText { get { return neverRecurringDaysText; } set { SetProperty(ref neverRecurringDaysText, value); } }
        public string ErrorMessageForArrivalDate { get { return errorMessageForArrivalDate; } set { SetProperty(ref errorMessageForArrivalDate, value); } }
        public string ErrorMessageForDate { get { return errorMessageForDate; } set { SetProperty(ref errorMessageForDate, value); } }
        public string ErrorMessageForRecurring { get => errorMessageForRecurring; set { SetProperty(ref errorMessageForRecurring, value); } }
        /// <summary>
        /// After storing the value, the setter rebuilds the summary from the selected items in list
        /// order, joined by commas with no space. For example, items A (selected), B (not selected)
        /// and C (selected) give "A,C".
        /// </summary>
        public List<RecurringDays> RecurringDays
        {
            get
            { return recurringDays; }

            set
            {
                SetProperty(ref recurringDays, value);
                if (RecurringDays != null)
                {
                    if (RecurringDays.ToList().Exists(x => x.IsSelected))
                    {
                        NeverRecurringDaysText = string.Join(",", RecurringDays.Where(x => x.IsSelected).Select(x => x.Name).ToList());
                    }
                    else

                        NeverRecurringDaysText = "Never";
                }
                else
                    NeverRecurringDaysText = "Never";
            }
        }



        /// <summary>
        /// Does nothing when Utilities.IsConnected reports no connection. The edit request is sent
        /// only for exactly one row that has a server id and is not a past visitor. Every other
        /// case sends an add request built from all rows, so editing a past visitor sends an add
        /// request with that visitor's details.
        /// </summary>
        private async Task SaveVisitors()
        {
            try
            {
                if (await Helpers.Utilities.IsConnected())
                {
                    UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
                    ServiceResponse<string> response;
                    if (Visitors != null && Visitors.Count == 1 && Visitors[0].VisitorId != 0 && !IsPastVisitor)
                    {
                        EditGuestRequest newVisitor = new EditGuestRequest
                        {
                            GuestId = Visitors[0].VisitorId,
                            FirstName = Visitors[0].FirstName,
                            LastName = Visitors[0].LastName,
                            MobileNumber = Visitors[0].MobileNumber
                        };
                        // For the edit request, Recurring is assigned only inside the IsDayExists
                        // branch. In that branch, nothing selected gives [None]; otherwise it
                        // gives the selected days in list order.
                        if (RecurringDays.Count > 0)
                        {
                            List<DRATETIX.Entities.Days> recurringDays = new List<DRATETIX.Entities.Days>();
                            if (IsDayExists())
                            {
                                if (!RecurringDays.Any(a => a.IsSelected))
                                    recurringDays.Add(DRATETIX.Entities.Days.None);
                                else
                                    foreach (var eachItem in RecurringDays.Where(a => a.IsSelected).ToList())
                                    {
                                        // Enum.Parse matches the item's Name against the Days
                                        // names. The names come from GetDataSourceTypes, so they
                                        // match.
                                        recurringDays.Add((DRATETIX.Entities.Days)Enum.Parse(typeof(DRATETIX.Entities.Days), eachItem.Name));
                                    }
                                newVisitor.Recurring = recurringDays;
                            }
                            else
                                foreach (var item in RecurringDays)
                                {
                                    recurringDays.Add((DRATETIX.Entities.Days)Enum.Parse(typeof(DRATETIX.Entities.Days), item.Name));
                                }
                        }
                        // Sent as "yyyy-MM-ddTHH:mm": 24-hour time, with no seconds and no offset.
                        newVisitor.ArrivalDateTime = StartDateTime.ToString("yyyy-MM-ddTHH:mm");
                        newVisitor.DepartureDateTime = EndDateTime.ToString("yyyy-MM-ddTHH:mm");
                        newVisitor.IsPrivate = IsPrivate;
                        newVisitor.NotifyAtCheckIn = NotifyCheck;
                        newVisitor.GuestType = GuestType.Visitor;
                        newVisitor.Notes = Notes;

                        response = await visitorManager.Edit(newVisitor);
                        if (response.IsSuccess)
                            await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.VisitorUpdateSuccessfully, ConstantMessages.Ok);
                    }
                    else
                    {
                        // Each row becomes one guest entry carrying only the first name, last name
                        // and mobile number. The arrival, departure, recurrence, privacy, notify
                        // flag and notes are shared by all rows.
                        AddGuestRequest visitor = new AddGuestRequest();
                        List<DRATETIX.Entities.UserBasicInformation> newVisitors = new
                                                                            List<DRATETIX.Entities.UserBasicInformation>();
                        foreach (var item in Visitors)
                        {
                            DRATETIX.Entities.UserBasicInformation newVisitor = new DRATETIX.Entities.UserBasicInformation
                            {
                                FirstName = item.FirstName,
                                LastName = item.LastName,
                                MobileNumber = item.MobileNumber
                            };
                            newVisitors.Add(newVisitor);
                        }
                        visitor.GuestDetails = newVisitors;
                        // In this path both branches build the same list: [None] when nothing is
                        // selected (GetSelectedDays then returns None, so IsDayExists is true),
                        // otherwise the selected days in list order. IsDayExists only decides
                        // which loop builds it.
                        if (RecurringDays.Count > 0)
                        {
                            List<DRATETIX.Entities.Days> recurringDays = new List<DRATETIX.Entities.Days>();
                            if (IsDayExists())
                            {
                                if (!RecurringDays.Any(a => a.IsSelected))
                                    recurringDays.Add(DRATETIX.Entities.Days.None);
                                else
                                    foreach (var eachItem in RecurringDays.Where(a => a.IsSelected).ToList())
                                    {
                                        recurringDays.Add((DRATETIX.Entities.Days)Enum.Parse(typeof(DRATETIX.Entities.Days), eachItem.Name));
                                    }
                            }
                            else
                                foreach (var item in RecurringDays.Where(a => a.IsSelected))
                                {
                                    recurringDays.Add((DRATETIX.Entities.Days)Enum.Parse(typeof(DRATETIX.Entities.Days), item.Name));
                                }
                            visitor.Recurring = recurringDays;
                        }
                        visitor.ArrivalDateTime = StartDateTime.ToString("yyyy-MM-ddTHH:mm");
                        visitor.DepartureDateTime = EndDateTime.ToString("yyyy-MM-ddTHH:mm");
                        visitor.IsPrivate = IsPrivate;
                        visitor.NotifyAtCheckIn = NotifyCheck;
                        visitor.GuestType = GuestType.Visitor;
                        visitor.Notes = Notes;

                        response = await visitorManager.Save(visitor);
                        if (response.IsSuccess)
                            await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.VisitorAddedSuccessfully, ConstantMessages.Ok);
                    }
                    // Shows the network error alert and returns.
                    if (response == null)
                    {
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                        return;
                    }
                    // When Utilities.GenericUtilities reports the token as not valid, the loading
                    // dialog is hidden and the method returns with no navigation.
                    if (!Utilities.GenericUtilities<string>.IsValidToken(response))
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    VisitorsLandingPage visitorPage = new VisitorsLandingPage
                    {
                        Title = "UPCOMING VISITOR",
                        BackgroundColor = Color.FromHex("#f2f2f2")
                    };
                    if (response.IsSuccess)
                    {
                        // On iOS, if the page two below the top of the stack is a
                        // ManagePeoplePage, a new VisitorsLandingPage is inserted beneath the
                        // current page and the current page is popped, so the user lands on the
                        // landing page. Otherwise it simply pops back. Indexing Count - 2 needs at
                        // least two pages on the stack, or the catch handles the exception.
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                visitorPage.Title = "Visitors";
                                visitorPage.BackgroundColor = Color.FromHex("#f2f2f2");
                                if (Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2] is ManagePeoplePage)
                                {
                                    Application.Current.MainPage.Navigation.InsertPageBefore(new VisitorsLandingPage(), CurrentPage);
                                    await Task.Delay(50);
                                    await Application.Current.MainPage.Navigation.PopAsync();
                                }
                                else
                                {
                                    await Application.Current.MainPage.Navigation.PopAsync();
                                }
                                break;
                            // On Android, a two-tab page (upcoming and past visitors) is pushed,
                            // then the page now second from the top is removed. That is the page
                            // that was on top before the push, so back navigation skips it.
                            case Device.Android:
                                TabbedPage tabbedPage = new TabbedPage
                                {
                                    Title = "Visitors"
                                };
                                tabbedPage.CurrentPage = visitorPage;
                                tabbedPage.Children.Add(visitorPage);
                                tabbedPage.Children.Add(new PastVisitors { Title = "PAST VISITOR",BackgroundColor = Color.FromHex("#f2f2f2") });
                                tabbedPage.BarBackgroundColor = Color.FromRgb(65, 65, 65);
                                tabbedPage.BackgroundColor = Color.FromRgb(38, 38, 38);
                                tabbedPage.BarTextColor = Color.White;
                                await Application.Current.MainPage.Navigation.PushAsync(tabbedPage);
                                Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2]);
                                break;
                            // Any other platform pushes a new landing page without removing the
                            // current one.
                            default:
                                await Application.Current.MainPage.Navigation.PushAsync(new VisitorsLandingPage());
                                break;
                        }

                    }
                    else if (!response.IsSuccess)
                    {
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, response.Message, ConstantMessages.Ok);
                    }
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                // An exception only hides the loading dialog and logs the error; no alert is
                // shown.
                UserDialogs.Instance.HideLoading();
                LogWriter.WriteLog(LogType.Error, "SaveVisitors", "Error while saving visitors", ex);
            }
        }

        /// <summary>
        /// "Add" in add mode and "Save" in edit mode, set by Initialization and SetAddEditModel.
        /// </summary>
        public string SaveButtonText { get { return saveButtonText; } set { SetProperty(ref saveButtonText, value); } }
        /// <summary>
        /// Returns true when the input is valid. A row's IsShowValidation stays set while any of
        /// its fields fails. An invalid mobile number breaks out of the loop, and later rows are
        /// not validated. A mobile number is exactly 10 digits.
        /// </summary>
        private bool IsValidate()
        {
            bool isValid = true;
            foreach (Visitor item in Visitors)
            {
                if (string.IsNullOrWhiteSpace(item.FirstName))
                {
                    item.FirstNameValidationMessage = fNameValidationMessage;
                    item.IsFirstNameRequired = true;
                    item.IsShowValidation = true;
                    isValid = false;
                }
                else
                {
                    item.IsShowValidation = false;
                    item.IsFirstNameRequired = false;
                }
                if (string.IsNullOrWhiteSpace(item.LastName))
                {
                    item.LastNameValidationMessage = lNameValidationMessage;
                    item.IsLastNameRequired = true;
                    item.IsShowValidation = true;
                    isValid = false;
                }
                else
                {
                    item.IsLastNameRequired = false;
                    // IsShowValidation is recomputed after each field, so it ends true if any
                    // field failed. For example, a blank first name with a valid last name and
                    // number sets it true, keeps it true here because IsFirstNameRequired is true,
                    // and keeps it true again after the mobile check.
                    item.IsShowValidation = item.IsFirstNameRequired;
                }
                if (string.IsNullOrWhiteSpace(item.MobileNumber))
                {
                    item.MobileValidationMessage = mnValidationMessage;
                    item.IsMobileNumberRequired = true;
                    item.IsShowValidation = true;
                    isValid = false;
                }
                else
                {
                    // The number is trimmed first, so " 5551234567 " passes and "555-123-4567"
                    // fails. In .NET, \d matches any Unicode decimal digit, not only 0 to 9.
                    if (!Regex.Match(item.MobileNumber.Trim(), @"^\d{10}$").Success)
                    {
                        item.MobileValidationMessage = "Please enter a valid mobile number.";
                        item.IsMobileNumberRequired = true;
                        item.IsShowValidation = true;
                        isValid = false;
                        break;
                    }
                    else
                    {
                        item.IsMobileNumberRequired = false;
                        item.IsShowValidation = item.IsFirstNameRequired || item.IsLastNameRequired;
                    }
                }
            }
            if (StartDateTime == DateTime.MinValue)
            {
                ErrorMessageForDate = "Please select a proper date";
                IsDateInCorrectMessageShow = true;
                isValid = false;
            }
            else
                IsDateInCorrectMessageShow = false;
            if (endDateTime == DateTime.MinValue)
            {
                ErrorMessageForDate = "Please select a proper date";
                IsDateInCorrectMessageShow = true;
                isValid = false;
            }
            else
                IsDateInCorrectMessageShow = false;

            var endTime = Utilities.StripMilliseconds(EndDateTime.TimeOfDay);
            var startTime = Utilities.StripMilliseconds(StartDateTime.TimeOfDay);
            var currTime = Utilities.StripMilliseconds(DateTime.Now.TimeOfDay);
            // The arrival is checked against now only for past visitors; for add mode and upcoming
            // edits, arrival time is checked in SetDateTime when it is picked.
            if (IsPastVisitor && (StartDateTime.Date < DateTime.Now.Date || (StartDateTime.Date == DateTime.Now.Date && startTime < currTime)))
            {
                IsShowArrivalDateMsg = true;
                ErrorMessageForArrivalDate = "Arrival date should be greater than or equal to current date.";
                isValid = false;
            }
            else
                IsShowArrivalDateMsg = false;
            // A departure before now always fails and disables save. For example, with the time
            // now 14:00, a departure today at 13:59 fails.
            if (EndDateTime.Date < DateTime.Now.Date || (EndDateTime.Date == DateTime.Now.Date && endTime < currTime))
            {
                IsDateInCorrectMessageShow = true;
                IsSaveButtonEnable = false;
                ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                isValid = false;
            }
            return isValid;
        }
        /// <summary>
        /// Returns [None] when nothing is selected, so callers can treat None as "no recurrence".
        /// Otherwise it returns the selected days in list order, parsed by Name; Enum.Parse throws
        /// ArgumentException for a name that is not a Days member.
        /// </summary>
        private List<DRATETIX.Entities.Days> GetSelectedDays()
        {
            List<DRATETIX.Entities.Days> recurringDays = new List<DRATETIX.Entities.Days>();
            if (!RecurringDays.Any(a => a.IsSelected))
                recurringDays.Add(DRATETIX.Entities.Days.None);
            else
                foreach (var eachItem in RecurringDays.Where(a => a.IsSelected).ToList())
                {
                    recurringDays.Add((DRATETIX.Entities.Days)Enum.Parse(typeof(DRATETIX.Entities.Days), eachItem.Name));
                }
            return recurringDays;
        }

        /// <summary>
        /// True when there is no recurrence (None), or when a selected day's name equals the
        /// DayOfWeek name of some day stepped from arrival to departure, one day at a time, keeping
        /// the arrival's time of day. Example: an arrival on Friday at 18:00 and a departure on
        /// Sunday at 10:00 checks Friday and Saturday only, because Sunday at 18:00 is after the
        /// departure. A departure before the arrival returns false unless the result is None.
        /// </summary>
        private bool IsDayExists()
        {
            bool isDayExists = false;

            var selectedDays = GetSelectedDays();
            DateTime stDate = StartDateTime;
            if (selectedDays.Any(a => a == DRATETIX.Entities.Days.None))
                return isDayExists = true;
            if (stDate <= EndDateTime)
            {
                do
                {
                    if (selectedDays.Any(a => a.ToString() == stDate.DayOfWeek.ToString()))
                    {
                        isDayExists = true;
                        break;
                    }
                    stDate = stDate.AddDays(1);
                } while (stDate <= EndDateTime);
            }
            return isDayExists;
        }

        /// <summary>
        /// "Yes" on the radio pair means not private.
        /// </summary>
        public bool IsPrivate { get { return isPrivate; } set { SetProperty(ref isPrivate, value); } }
        /// <summary>
        /// "y" means not private with the Yes image selected, and "n" means private with the No
        /// image selected, compared case-insensitively. Any other value changes nothing, and a null
        /// value throws on ToLower.
        /// </summary>
        private void ShareRoomMatesStatus(String value)
        {
            if (value.ToLower() == "y")
            {
                IsPrivate = false;
                RadioButtonImageYes = SvgImageSource.FromFile("ic_radio_selected.svg");
                RadioButtonImageNo = SvgImageSource.FromFile("ic_radio_unselected.svg");
            }
            else if (value.ToLower() == "n")
            {
                IsPrivate = true;
                RadioButtonImageYes = SvgImageSource.FromFile("ic_radio_unselected.svg");
                RadioButtonImageNo = SvgImageSource.FromFile("ic_radio_selected.svg");
            }
        }
        /// <summary>
        /// CheckTermCondition writes the backing field directly and does not go through this
        /// setter. SaveVisitors reads the getter, which returns that field, so the toggled value is
        /// still what gets sent.
        /// </summary>
        public bool NotifyCheck { get { return notifyCheck; } set { SetProperty(ref notifyCheck, value); } }
        /// <summary>
        /// "click" (any case) toggles the flag and swaps the image. Any other value keeps the flag
        /// and only syncs NotifyCheckImageName to it, which is how SetAddEditModel aligns the image
        /// after loading. A null argument throws on ToLower.
        /// </summary>
        private void CheckTermCondition(string from = "")
        {
            if (from.ToLower() == "click")
            {
                if (!notifyCheck)
                {
                    NotifyCheckImageName = "ic_checklogin.png";
                    notifyCheck = true;
                }
                else
                {
                    NotifyCheckImageName = "ic_unchecklogin.png";
                    notifyCheck = false;
                }
            }
            else if (!notifyCheck)
            {
                NotifyCheckImageName = "ic_unchecklogin.png";
                notifyCheck = false;
            }
            else
            {
                NotifyCheckImageName = "ic_checklogin.png";
                notifyCheck = true;
            }
        }

        /// <summary>
        /// Rows shown in the list; the same instance as the visitors field after the constructor
        /// runs.
        /// </summary>
        public List<Visitor> Visitors { get { return visitors; } set { SetProperty(ref visitors, value); } }
        /// <summary>
        /// Public backing fields; writing them directly skips SetProperty, and the display strings
        /// are not updated either.
        /// </summary>
        public DateTime startDateTime;
        public DateTime endDateTime;
        private bool isPrivate;
        private bool notifyCheck;
        /// <summary>
        /// DateTime.MinValue is treated as unset by IsValidate and by the departure branch of
        /// ShowDateTimePicker.
        /// </summary>
        public DateTime StartDateTime { get { return startDateTime; } set { SetProperty(ref startDateTime, value); } }
        public DateTime EndDateTime { get { return endDateTime; } set { SetProperty(ref endDateTime, value); } }
        string displayStartDate;
        /// <summary>
        /// Display text kept in step with StartDateTime by Initialization, SetAddEditModel and
        /// SetDateTime; it is not derived automatically.
        /// </summary>
        public string DisplayStartDate
        {
            get { return displayStartDate; }
            set { SetProperty(ref displayStartDate, value); }
        }
        string notes;
        public string Notes
        {
            get { return notes; }
            set { SetProperty(ref notes, value); }
        }
        string displayEndDate;
        public string DisplayEndDate
        {
            get { return displayEndDate; }
            set { SetProperty(ref displayEndDate, value); }
        }

        string notifyCheckimageName;
        /// <summary>
        /// File name of the notify checkbox image, switched by CheckTermCondition between the
        /// checked and unchecked images.
        /// </summary>
        public string NotifyCheckImageName
        {
            get { return notifyCheckimageName; }
            set { SetProperty(ref notifyCheckimageName, value); }
        }
        ImageSource radioButtonImageYes;
        public ImageSource RadioButtonImageYes { get { return radioButtonImageYes; } set { SetProperty(ref radioButtonImageYes, value); } }
        /// <summary>
        /// Plain auto-property set once in Initialization; it raises no change notification.
        /// </summary>
        public ImageSource ImageAddMoreVisitors { get; set; }
        ImageSource radioButtonImageNo;
        public ImageSource RadioButtonImageNo { get { return radioButtonImageNo; } set { SetProperty(ref radioButtonImageNo, value); } }

        /// <summary>
        /// Embedded resource path, so the image is loaded from the assembly rather than from a
        /// file.
        /// </summary>
        public string ICArrowImg { get { return "DRATETIX.Portable.Images.ic_arrow.svg"; } }
    }

}
