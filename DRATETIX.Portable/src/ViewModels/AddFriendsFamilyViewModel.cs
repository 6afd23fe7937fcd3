/*
 * Drives a form that adds a new friends-and-family guest or, when a GuestInformation is passed in,
 * edits an existing one. The constructor resolves the manager from the Autofac container, prefills
 * the fields from the guest and wires the Save, Cancel and checkbox commands. Save first runs
 * IsValidate, which sets a message for each failing field; SaveFriendsFamily then checks
 * connectivity and sends an add or edit request. On success it shows an alert and leaves the form.
 * If the previous page was the people-management page, the friends list is swapped in as the
 * return target. The property setters also set or clear field messages as the user types.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using FFImageLoading.Svg.Forms;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using static DRATETIX.Portable.Helpers.Utilities;

namespace DRATETIX.Portable.ViewModels
{
    public class AddFriendsFamilyViewModel : BaseViewModel
    {
        #region Fields

        private readonly IFriendsFamilyManager friendsFamilyManager;
        /// <summary>
        /// A null value means add mode. A non-null value switches the form to update mode and
        /// supplies the GuestId for the edit request.
        /// </summary>
        private GuestInformation guestInformation;
        private const string fNameValidationMessage = "Please enter first name.";
        private const string lNameValidationMessage = "Please enter last name.";
        private const string mnValidationMessage = "Please enter a mobile number.";
        public readonly string InvalidEmailMessage = "Please enter a valid email address.";
        #endregion

        #region Properties

        private string notes = string.Empty;
        private string saveButtonText;
        private string firstNameValidationMessage;
        private string lastNameValidationMessage;
        private string mobileValidationMessage;
        private string emailValidationMessage;
        private string firstName;
        private string lastName;
        private string mobile;
        private string emailId;
        private bool notifyAtCheckIn;
        /// <summary>
        /// Backing state for the checkbox. This value, not NotifyAtCheckIn, is sent as the
        /// request's NotifyAtCheckIn.
        /// </summary>
        private bool check;
        private ImageSource imageName;

        #endregion

        #region Constructor

        public AddFriendsFamilyViewModel(BaseContentPage page, GuestInformation guestInformation) : base(page)
        {
            try
            {
                // These defaults suit add mode: the box starts checked. In edit mode,
                // BindInitialData overwrites the title, button text, image and Check.
                ImageName = SvgImageSource.FromFile("ic_check_box_checked.svg");
                Title = "Add Friends & Family";
                SaveButtonText = "Add";
                Check = true;

                friendsFamilyManager = App.ApplicationContainer.Resolve<IFriendsFamilyManager>();

                this.guestInformation = guestInformation;
                // This must follow the assignment of guestInformation; otherwise BindInitialData
                // returns early and the form stays in add mode.
                BindInitialData();

                CheckBoxClicked = new Command(() =>
                {
                    CheckBoxOperation();
                });

                Save = new Command(async () =>
                {
                    // IsValidate checks every field before returning, so all messages appear
                    // together rather than stopping at the first failure.
                    if (!IsValidate()) { return; }
                    await SaveFriendsFamily();
                });

                Cancel = new Command(async () => await Application.Current.MainPage.Navigation.PopAsync());
            }
            catch (Exception ex)
            {
                // An exception here is logged and swallowed; any command assigned after the
                // failing step stays null.
                LogWriter.WriteLog(LogType.Error, nameof(AddFriendsFamilyViewModel), "Error while loading AddFriendsFamily page", ex);
            }
        }

        #endregion


        #region Method

        private void ResetMessage()
        {
            FirstNameValidationMessage = string.Empty;
            LastNameValidationMessage = string.Empty;
            MobileValidationMessage = string.Empty;
            EmailValidationMessage = string.Empty;
        }
        private void CheckBoxOperation()
        {

            // The image is chosen for the state after the toggle: checked leads to the unchecked
            // file, and unchecked leads to the checked file. The field is flipped directly, so
            // only ImageName raises a change notification, not Check.
            var NewImageName = check ? "ic_checkbox_unchecked.svg" : "ic_check_box_checked.svg";
            check = !check;
            ImageName = SvgImageSource.FromFile(NewImageName);
        }
        private void BindInitialData()
        {
            if (guestInformation == null) { return; }

            Title = "Update Friends & Family";
            SaveButtonText = "UPDATE";
            FirstName = guestInformation.FirstName;
            LastName = guestInformation.LastName;
            EmailId = guestInformation.EmailId;
            Mobile = guestInformation.Mobile;
            Notes = guestInformation.Notes;
            NotifyAtCheckIn = guestInformation.NotifyAtCheckIn;

            // The image and Check are synced with the stored flag, so saving without touching the
            // box sends the same value back.
            if (!NotifyAtCheckIn)
            {
                ImageName = SvgImageSource.FromFile("ic_checkbox_unchecked.svg");
                Check = false;
            }
            else
            {
                ImageName = SvgImageSource.FromFile("ic_check_box_checked.svg");
                Check = true;
            }
        }
        private async Task SaveFriendsFamily()
        {
            try
            {
                // When offline, the method returns before the loading dialog is shown, so there is
                // nothing to hide.
                var connectionStatus = await IsConnected();
                if (!connectionStatus)
                {
                    return;
                }

                // Every branch below hides this dialog again: the null, invalid-token, success and
                // failure branches, and the catch.
                UserDialogs.Instance.ShowLoading("Loading", MaskType.Black);

                ServiceResponse<string> response;

                // An edit sends a flat record keyed by GuestId. An add wraps the person in a
                // one-item GuestDetails list and sets notes and the flag at the request level.
                if (guestInformation != null)
                {
                    var request = new EditGuestRequest
                    {
                        GuestId = guestInformation.GuestId,
                        FirstName = FirstName,
                        LastName = LastName,
                        MobileNumber = Mobile,
                        EmailId = EmailId,
                        NotifyAtCheckIn = Check,
                        Notes = Notes,
                        GuestType = GuestType.FF,
                    };

                    response = await friendsFamilyManager.Edit(request);
                }
                else
                {
                    var request = new AddGuestRequest
                    {
                        GuestDetails = new List<UserBasicInformation> {
                            new UserBasicInformation
                            {
                                FirstName =FirstName,
                                LastName=LastName,
                                MobileNumber=Mobile,
                                EmailId=EmailId
                            }
                        },
                        Notes = Notes,
                        NotifyAtCheckIn = Check,
                        GuestType = GuestType.FF,
                    };

                    response = await friendsFamilyManager.Save(request);
                }

                if (response == null)
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                else if (!GenericUtilities<string>.IsValidToken(response))
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                else if (response.IsSuccess)
                {
                    UserDialogs.Instance.HideLoading();

                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.RecordSave, ConstantMessages.Ok);
                    await NavToPrevPage();
                }
                else if (!response.IsSuccess)
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, response.Message, ConstantMessages.Ok);
                    // The server message must match exactly for the ten-member limit to also leave
                    // the form. Any other failure keeps the user on the form to correct the input.
                    if (response.Message.Equals("You can not add more than 10 friends and family members."))
                    {
                        await NavToPrevPage();
                    }

                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                LogWriter.WriteLog(LogType.Error, nameof(SaveFriendsFamily), "Error while saving friends and family record", ex);
            }
        }
        private async Task NavToPrevPage()
        {
            // Inspects the page just beneath the current one, at Count - 2, so the stack must hold
            // at least two pages. For example, with [Home, ManagePeople, AddFF], index 1 is a
            // ManagePeoplePage: a FriendsFamilyPage is inserted before this form, and the pop
            // lands on it instead of on ManagePeople.
            if (Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2] is ManagePeoplePage)
            {
                Application.Current.MainPage.Navigation.InsertPageBefore(new FriendsFamilyPage(), CurrentPage);
                await Task.Delay(50);
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            else
            {
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }
        private bool IsValidate()
        {
            var IsValid = true;

            if (string.IsNullOrWhiteSpace(FirstName))
            {
                FirstNameValidationMessage = fNameValidationMessage;
                IsValid = false;
            }
            if (string.IsNullOrWhiteSpace(LastName))
            {
                LastNameValidationMessage = lNameValidationMessage;
                IsValid = false;
            }
            if (string.IsNullOrWhiteSpace(Mobile))
            {
                MobileValidationMessage = mnValidationMessage;
                IsValid = false;
            }
            else if (!Regex.Match(Mobile, @"^\d{10}$").Success)
            {
                MobileValidationMessage = "Please enter a valid mobile number.";
                IsValid = false;
            }
            // Email is optional: only a non-blank value is checked.
            if (!string.IsNullOrWhiteSpace(EmailId))
            {
                if (!IsValidateEmail(EmailId))
                {
                    EmailValidationMessage = InvalidEmailMessage;
                    IsValid = false;
                }
            }

            return IsValid;
        }
        public bool IsValidateEmail(string email)
        {
            var regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
            return regex.Match(email).Success;
        }
        #endregion

        #region Property change

        public string Notes
        {
            get { return notes; }
            set { SetProperty(ref notes, value); }
        }
        public string SaveButtonText
        {
            get { return saveButtonText; }
            set { SetProperty(ref saveButtonText, value); }
        }
        public string FirstNameValidationMessage
        {
            get { return firstNameValidationMessage; }
            set { SetProperty(ref firstNameValidationMessage, value); }
        }
        public string LastNameValidationMessage
        {
            get { return lastNameValidationMessage; }
            set { SetProperty(ref lastNameValidationMessage, value); }
        }
        public string MobileValidationMessage
        {
            get { return mobileValidationMessage; }
            set { SetProperty(ref mobileValidationMessage, value); }
        }

        public string EmailValidationMessage
        {
            get { return emailValidationMessage; }
            set { SetProperty(ref emailValidationMessage, value); }
        }
        public string FirstName
        {
            get { return firstName; }
            set
            {
                // The message appears only when a previously non-blank name is cleared. A field
                // that was never filled shows nothing until Save runs IsValidate.
                if (!string.IsNullOrWhiteSpace(firstName) && string.IsNullOrWhiteSpace(value.Trim()))
                {
                    FirstNameValidationMessage = fNameValidationMessage;
                }
                else
                {
                    FirstNameValidationMessage = string.Empty;
                }
                SetProperty(ref firstName, value);
            }
        }
        public string LastName
        {
            get { return lastName; }
            set
            {
                if (!string.IsNullOrWhiteSpace(lastName) && string.IsNullOrWhiteSpace(value))
                {
                    LastNameValidationMessage = lNameValidationMessage;
                }
                else
                {
                    LastNameValidationMessage = string.Empty;
                }
                SetProperty(ref lastName, value);
            }
        }
        public string Mobile
        {
            get { return mobile; }
            set
            {
                if (!string.IsNullOrWhiteSpace(mobile) && string.IsNullOrWhiteSpace(value))
                {
                    MobileValidationMessage = mnValidationMessage;
                }
                else if (!string.IsNullOrWhiteSpace(mobile) && value.Length == 10 && !Regex.Match(value, @"\d{10}").Success)
                {
                    MobileValidationMessage = "Please enter a vailid mobile number.";
                }
                else
                {
                    MobileValidationMessage = string.Empty;
                }
                SetProperty(ref mobile, value);
            }
        }
        public string EmailId
        {
            get { return emailId; }
            set
            {
                // The message is kept while the value is invalid and cleared once it is valid;
                // the full check happens in IsValidate.
                if (!string.IsNullOrWhiteSpace(emailId) && !IsValidateEmail(value.Trim()))
                {
                    EmailValidationMessage = emailValidationMessage;
                }
                else
                {
                    EmailValidationMessage = string.Empty;
                }
                SetProperty(ref emailId, value);
            }
        }
        /// <summary>
        /// This is prefilled only from an existing guest, to set the checkbox; saving reads Check
        /// instead.
        /// </summary>
        public bool NotifyAtCheckIn
        {
            get { return notifyAtCheckIn; }
            set { SetProperty(ref notifyAtCheckIn, value); }
        }
        public bool Check
        {
            get { return check; }
            set { SetProperty(ref check, value); }
        }
        public ImageSource ImageName
        {
            get { return imageName; }
            set { SetProperty(ref imageName, value); }
        }
        #endregion

        #region Command
        /// <summary>
        /// The private setters mean only the constructor assigns these commands.
        /// </summary>
        public ICommand Save { private set; get; }
        public ICommand Cancel { private set; get; }
        public ICommand CheckBoxClicked { private set; get; }
        #endregion
    }

    /// <summary>
    /// A plain data holder that pairs a URL and a file path with an ImageSource; it has no
    /// behaviour of its own.
    /// </summary>
    public class ImageDetails
    {
        public string URL { get; set; }
        public ImageSource ImageSource { get; set; }
        public string ImagePath { get; set; }
    }
}
