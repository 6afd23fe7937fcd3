/*
 * Backs the page for adding a staff member or vendor. It holds the form fields as bindable
 * properties, loads the access profile permissions and the category and title choices during
 * construction, and exposes the commands the page binds to. Choosing a category switches which
 * form section is shown and sets the title, while the permission collection feeds both a
 * multi-select modal and a comma-joined summary string. Saving checks the required fields and
 * connectivity, passes this view model to the staff/vendor manager and clears the form on success.
 * The camera command shows the captured photo and also keeps it as a Base64 string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using AutoMapper;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    public class VendorStaffViewModel : BaseViewModel
    {
        #region Commands
        /// <summary>
        /// Opens the multi-select access permission page. The page is built on the first tap and
        /// reused on later taps.
        /// </summary>
        public ICommand OpenAcessProfilePopup { get; }
        public ICommand TakePictureFromCamera { get; }
        public ICommand OnCategorySelectedIndexChanged { get; }
        /// <summary>
        /// Validates the form, sends it, and reports the result in an alert.
        /// </summary>
        public ICommand Save { get; }

        /// <summary>
        /// Pops the current page off the navigation stack.
        /// </summary>
        public ICommand Cancel { get; }
        #endregion

        #region Properties      
        /// <summary>
        /// Written by the camera command. On Android it is passed by ref to the permission popup;
        /// on other platforms it is set to true. Nothing here resets it between taps, so once it is
        /// true it stays true.
        /// </summary>
        private bool hasPermission = false;
        /// <summary>
        /// Built lazily from a list copy of the AccessProfilePermission items when first needed,
        /// then reused while it is non-null.
        /// </summary>
        public SelectMultipleBasePage<AccessPermission> multiPage = null;
        private readonly IStaffVendorManager staffVendorManager;
        private readonly ICommunitySettingsManager communitySettingsManager;
        /// <summary>
        /// Photo preview for the form; null means no photo has been taken or the form was reset.
        /// </summary>
        private ImageSource captureImage;
        public ImageSource Img
        {
            get
            {
                return captureImage;
            }
            set
            {
                SetProperty(ref captureImage, value);
            }
        }

        /// <summary>
        /// The category choices, filled by GetManagePeopleType.
        /// </summary>
        private List<StaffVendor> category;
        public List<StaffVendor> Category
        {
            get
            {
                return category;
            }
            set
            {
                SetProperty(ref category, value);
            }
        }

        private StaffVendor selectedCategory;
        /// <summary>
        /// Nothing is selected at start, so the form content stays hidden until the user picks a
        /// category.
        /// </summary>
        public StaffVendor SelectedCategory
        {
            get
            {
                return selectedCategory;
            }
            set
            {
                SetProperty(ref selectedCategory, value);
                // Staff shows the staff section and hides the vendor one, and Vendor does the
                // reverse. Any other value only hides the whole content and leaves the section
                // flags and Title unchanged.
                switch (selectedCategory)
                {
                    case StaffVendor.Staff:
                        Title = "Staff";
                        IsVisbleContent = true;
                        IsVisibleStaffSection = true;
                        IsVisibleVendorSection = false;
                        break;
                    case StaffVendor.Vendor:
                        IsVisbleContent = true;
                        IsVisibleStaffSection = false;
                        IsVisibleVendorSection = true;
                        Title = "Vendor";
                        break;
                    default:
                        IsVisbleContent = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Gates the whole form body on a category having been chosen.
        /// </summary>
        private bool isVisbleContent;
        public bool IsVisbleContent
        {
            get
            {
                return isVisbleContent;
            }
            set
            {
                SetProperty(ref isVisbleContent, value);
            }
        }

        /// <summary>
        /// True when Img is non-null after a camera attempt; ResetObject sets it back to false.
        /// </summary>
        private bool isImageCapture;
        public bool IsImageCapture
        {
            get
            {
                return isImageCapture;
            }
            set
            {
                SetProperty(ref isImageCapture, value);
            }
        }

        private bool isVisibleVendorSection;
        public bool IsVisibleVendorSection
        {
            get
            {
                return isVisibleVendorSection;
            }
            set
            {
                SetProperty(ref isVisibleVendorSection, value);
            }
        }

        private bool isVisibleStaffSection;
        public bool IsVisibleStaffSection
        {
            get
            {
                return isVisibleStaffSection;
            }
            set
            {
                SetProperty(ref isVisibleStaffSection, value);
            }
        }


        private string firstName;
        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                SetProperty(ref firstName, value);
            }
        }

        private string lastName;
        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                SetProperty(ref lastName, value);
            }
        }

        private string primaryWorkNumber;
        public string PrimaryWorkNumber
        {
            get
            {
                return primaryWorkNumber;
            }
            set
            {
                SetProperty(ref primaryWorkNumber, value);
            }
        }

        private string emailAdress;
        public string EmailAddress
        {
            get
            {
                return emailAdress;
            }
            set
            {
                SetProperty(ref emailAdress, value);
            }
        }

        private string mobileNumber;
        public string MobileNumber
        {
            get
            {
                return mobileNumber;
            }
            set
            {
                SetProperty(ref mobileNumber, value);
            }
        }

        private bool haveAnyVehical;
        public bool HaveAnyVehical
        {
            get
            {
                return haveAnyVehical;
            }
            set
            {
                SetProperty(ref haveAnyVehical, value);
            }
        }

        /// <summary>
        /// This backing field is separate from vehicalCredentialNumber further down, and
        /// ResetObject clears both.
        /// </summary>
        private string vehicalCredentailNumber;
        public string VahicalCredentailNumber
        {
            get
            {
                return vehicalCredentailNumber;
            }
            set
            {
                SetProperty(ref vehicalCredentailNumber, value);
            }
        }

        private string company;
        public string Company
        {
            get
            {
                return company;
            }
            set
            {
                SetProperty(ref company, value);
            }
        }

        private List<string> companies;
        public List<string> Companies
        {
            get
            {
                return companies;
            }
            set
            {
                SetProperty(ref companies, value);
            }
        }

        private string department;
        public string Department
        {
            get
            {
                return department;
            }
            set
            {
                SetProperty(ref department, value);
            }
        }

        /// <summary>
        /// The honorific choices, filled by GetTitle.
        /// </summary>
        private List<string> userTitle;
        public List<string> UserTitle
        {
            get
            {
                return userTitle;
            }
            set
            {
                SetProperty(ref userTitle, value);
            }
        }

        private string selectedTitle;
        public string SelectedTitle
        {
            get
            {
                return selectedTitle;
            }
            set
            {
                SetProperty(ref selectedTitle, value);
            }
        }

        /// <summary>
        /// Holds the default DateTime value until ResetObject sets it to today's date.
        /// </summary>
        private DateTime startDate;
        public DateTime StartDate
        {
            get
            {
                return startDate;
            }
            set
            {
                SetProperty(ref startDate, value);
            }
        }

        private DateTime endDate;
        public DateTime EndDate
        {
            get
            {
                return endDate;
            }
            set
            {
                SetProperty(ref endDate, value);
            }
        }

        private string credentialNumber;
        public string CredentialNumber
        {
            get
            {
                return credentialNumber;
            }
            set
            {
                SetProperty(ref credentialNumber, value);
            }
        }

        /// <summary>
        /// Summary text recomputed by the AccessProfilePermission setter whenever the collection is
        /// replaced.
        /// </summary>
        private string assignedAccessPermission;
        public string AssignedAccessPermission
        {
            get
            {
                return assignedAccessPermission;
            }
            set
            {
                SetProperty(ref assignedAccessPermission, value);
            }
        }

        private ObservableRangeCollection<AccessPermission> accessProfilePermission;
        public ObservableRangeCollection<AccessPermission> AccessProfilePermission
        {
            get
            {
                return accessProfilePermission;
            }
            set
            {
                SetProperty(ref accessProfilePermission, value);
                // Worked example: for items A (selected), B, and C (selected), the summary becomes
                // "A,C". A null collection, or one with nothing selected, gives the fallback text
                // instead.
                if (AccessProfilePermission != null && AccessProfilePermission.ToList().Exists(x => x.IsSelected))
                {
                    AssignedAccessPermission = string.Join(",", accessProfilePermission.Where(x => x.IsSelected).Select(x => x.Name).ToList());
                }
                else
                {
                    AssignedAccessPermission = "No Access Profile Permission.";
                }
            }
        }

        private string vehicalCredentialNumber;
        public string VehicalCredentialNumber
        {
            get
            {
                return vehicalCredentialNumber;
            }
            set
            {
                SetProperty(ref vehicalCredentialNumber, value);
            }
        }

        private string vehicleRegistration;
        public string VehicleRegistration
        {
            get
            {
                return vehicleRegistration;
            }
            set
            {
                SetProperty(ref vehicleRegistration, value);
            }
        }

        private string vehicleMake;
        public string VehicleMake
        {
            get
            {
                return vehicleMake;
            }
            set
            {
                SetProperty(ref vehicleMake, value);
            }
        }

        private string vehicleModel;
        public string VehicleModel
        {
            get
            {
                return vehicleModel;
            }
            set
            {
                SetProperty(ref vehicleModel, value);
            }
        }

        private string vehicleState;
        public string VehicleState
        {
            get
            {
                return vehicleState;
            }
            set
            {
                SetProperty(ref vehicleState, value);
            }
        }

        private int cardId;
        public int CardId
        {
            get
            {
                return cardId;
            }
            set
            {
                SetProperty(ref cardId, value);
            }
        }

        private int instId;
        public int InstId
        {
            get
            {
                return instId;
            }
            set
            {
                SetProperty(ref instId, value);
            }
        }

        /// <summary>
        /// Nullable; ResetObject sets it back to null.
        /// </summary>
        private int? staffVendorId;
        public int? StaffVendorId
        {
            get
            {
                return staffVendorId;
            }
            set
            {
                SetProperty(ref staffVendorId, value);
            }
        }

        private Dictionary<int, string> auxField;
        public Dictionary<int, string> AuxField
        {
            get
            {
                return auxField;
            }
            set
            {
                SetProperty(ref auxField, value);
            }
        }

        private List<int> accessProfileId;
        public List<int> AccessProfileId
        {
            get
            {
                return accessProfileId;
            }
            set
            {
                SetProperty(ref accessProfileId, value);
            }
        }      

        private string alternateNumber;
        public string AlternateNumber
        {
            get
            {
                return alternateNumber;
            }
            set
            {
                SetProperty(ref alternateNumber, value);
            }
        }

        private string primaryNumber;
        public string PrimaryNumber
        {
            get
            {
                return primaryNumber;
            }
            set
            {
                SetProperty(ref primaryNumber, value);
            }
        }

        private string vehicleNumber;
        public string VehicleNumber
        {
            get
            {
                return vehicleNumber;
            }
            set
            {
                SetProperty(ref vehicleNumber, value);
            }
        }
        #endregion


        #region constructor
        #region ViewModel
        /// <summary>
        /// The steps run in order. The managers must be resolved before
        /// BindAcessProfilePermissions, which uses communitySettingsManager, and the lists are
        /// filled before the commands are created. If any step throws, the exception is logged and
        /// every command not yet assigned stays null.
        /// </summary>
        public VendorStaffViewModel(BaseContentPage page) : base(page)
        {
            try
            {
                Title = "ADD STAFFS & VENDOR";
                //Component Dependancy inject
                staffVendorManager = App.ApplicationContainer.Resolve<IStaffVendorManager>();
                communitySettingsManager = App.ApplicationContainer.Resolve<ICommunitySettingsManager>();
                // Blocks the constructor until the community settings call returns.
                BindAcessProfilePermissions();
                GetTitle();
                GetManagePeopleType();
                // Assigned so the binding has a command; it does nothing.
                OnCategorySelectedIndexChanged = new Command(() => { });
                Save = new Command(async () =>
                 {
                     try
                     {
                         // The validator shows its own alert for the first problem it finds.
                         if (IsManadatoryFieldEmpty())
                         {
                             return;
                         }
                         // When offline, the command returns without showing any message from this
                         // method.
                         var isConnected = await Utilities.IsConnected();
                         if (!isConnected)
                             return;
                         // Every path below hides this loader again, including the exception
                         // handler.
                         UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
                         // Passes the view model itself as the source of the record to save.
                         var response = await staffVendorManager.Save(this);
                         // A null response is reported as a network error.
                         if (response == null)
                         {
                             UserDialogs.Instance.HideLoading();
                             await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                             return;
                         }
                         if (response.IsSuccess)
                         {
                             UserDialogs.Instance.HideLoading();
                             await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.RecordSaveSuccessfully, ConstantMessages.Ok);
                             // The form is cleared only on success; after a failure the entered
                             // values stay for a retry.
                             ResetObject();
                             return;
                         }
                         // The remaining case is a failed save, so the server's message is shown
                         // as is.
                         if (!response.IsSuccess)
                         {
                             UserDialogs.Instance.HideLoading();
                             await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, response.Message, ConstantMessages.Ok);
                         }

                     }

                     catch (Exception ex)
                     {
                         // Hides the loader so the mask does not stay over the page after an
                         // exception.
                         LogWriter.WriteLog(LogType.Error, "VendorStaffViewModel", "Error while loading VendorStaff page", ex);
                         UserDialogs.Instance.HideLoading();
                     }
                 });
                Cancel = new Command(async () =>
                {
                    await Task.Delay(50);
                    await Application.Current.MainPage.Navigation.PopAsync();

                });

                TakePictureFromCamera = new Command(async () =>
                {
                    try
                    {
                        // Android asks for camera permission at runtime through the platform
                        // service; other platforms are treated as granted.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            List<string> PermissionName = DependencyService.Get<DRATETIX.Portable.Interfaces.IPermission>().DRATETIXCameraPermission();
                            DependencyService.Get<DRATETIX.Portable.Interfaces.IPermission>().ShowPermissionPopup(PermissionRequestCode.RemoteUnlock, PermissionName, ref hasPermission);
                        }
                        else
                        {
                            hasPermission = true;
                        }

                        if (!hasPermission)
                            return;
                        // Initialize must complete before the availability checks below are
                        // meaningful.
                        await CrossMedia.Current.Initialize();
                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                        {
                            await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, "No camera available ", ConstantMessages.Ok);
                            return;
                        }

                        // CustomPhotoSize is a percentage of the full size when PhotoSize is
                        // Custom, and CompressionQuality runs from 0 to 100, so these values give
                        // a small file.
                        var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            Directory = "StaffandVendor",
                            SaveToAlbum = false,
                            Name = "Test1.png",
                            CustomPhotoSize = 40,
                            CompressionQuality = 10,
                            PhotoSize = PhotoSize.Custom,

                        });

                        // Null means the user cancelled. The finally block still runs, so
                        // IsImageCapture follows whatever Img already held.
                        if (file == null)
                            return;
                        // The factory reopens the file stream each time the image source loads.
                        Img = ImageSource.FromStream(() =>
                        {
                            return file.GetStream();
                        });
                        // Read from the saved file path; an empty string is stored if the read
                        // fails.
                        Base64BitString = GetBase64ImageString(file);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // This runs after success, cancel, denied permission, or any exception,
                        // keeping the flag in step with Img.
                        if (Img != null)
                        {
                            IsImageCapture = true;
                        }
                        else
                        {
                            IsImageCapture = false;
                        }
                    }
                  });

                OpenAcessProfilePopup = new Command(async () =>
                {
                    if (multiPage == null)
                    {
                        // Uses a list copy of the collection, but the AccessPermission items
                        // inside are the same objects.
                        multiPage = new SelectMultipleBasePage<AccessPermission>(AccessProfilePermission.ToList(), true, null)
                        {
                            Title = "Check all that apply"
                        };
                    }
                    await Application.Current.MainPage.Navigation.PushModalAsync(multiPage);
                });

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "TakePictureFromCamera", "Error while loading VendorStaff page", ex);
            }
        }

        /// <summary>
        /// Checks first name, last name, email presence, and email format in that order, stops at
        /// the first failure, and alerts only that one. The alerts are not awaited, so the method
        /// returns at once with true when a field fails. Worked example: FirstName "Ann" with
        /// LastName " " shows the last-name alert, returns true, and never checks the email.
        /// </summary>
        private bool IsManadatoryFieldEmpty()
        {
            bool hasMissingField = false;
            if (String.IsNullOrWhiteSpace(FirstName))
            {
                Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.PleaseEnter + ConstantMessages.FirstName, ConstantMessages.Ok);
                hasMissingField = true;
            }
            else if (String.IsNullOrWhiteSpace(LastName))
            {
                Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.PleaseEnter + ConstantMessages.LastName, ConstantMessages.Ok);
                hasMissingField = true;
            }
            else if (String.IsNullOrWhiteSpace(EmailAddress))
            {
                Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.PleaseEnter + ConstantMessages.EmailAddress, ConstantMessages.Ok);
                hasMissingField = true;
            }
            else if(!Validations.ValidateMail(EmailAddress)) 
            {
                Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.PleaseEnter + " Valid " + ConstantMessages.EmailAddress, ConstantMessages.Ok);
                hasMissingField = true;

            }
                
            
            return hasMissingField;
        }

        /// <summary>
        /// Returns an empty string when the file cannot be read.
        /// </summary>
        public string GetBase64ImageString(MediaFile file)
        {
            string base64String = String.Empty;
            try
            {
                return base64String = Convert.ToBase64String(System.IO.File.ReadAllBytes(file.Path));
            }
            catch (Exception)
            {
            }
            // Reached only after the read threw, so this is still the empty string.
            return base64String;
        }

        /// <summary>
        /// Set by the camera command and cleared to null by ResetObject.
        /// </summary>
        public string Base64BitString { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Loads the permissions from community settings. Missing data of any kind, or an
        /// exception, leaves the collection empty.
        /// </summary>
        private void BindAcessProfilePermissions()
        {
            try
            {
                // Assigned first so that the collection is non-null even on failure, which
                // OpenAcessProfilePopup relies on when it calls ToList, and so that the summary
                // starts with the fallback text.
                AccessProfilePermission = new ObservableRangeCollection<AccessPermission>();
                var response = Task.Run(async () =>
                {
                    return await communitySettingsManager.CommunitySettings();
                }).Result;
                // Any missing layer of the response, or an empty list, is treated as nothing to
                // show.
                if (response == null || !response.IsSuccess || response.Data == null || response.Data.AccessProfilePermissionList == null || response.Data.AccessProfilePermissionList.Count == 0)
                {
                    return;
                }
                // Maps the entity records to the view-side AccessPermission model.
                var list = Mapper.Map<List<DRATETIX.Entities.AccessProfilePermission>, List<AccessPermission>>(response.Data.AccessProfilePermissionList);
                // Adds to the existing collection instead of replacing it, so the setter does not
                // run again and AssignedAccessPermission keeps its earlier text.
                AccessProfilePermission.AddRange(list, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "BindAcessProfilePermissions", "Error while binding access profile", ex);
            }
        }

        /// <summary>
        /// Only Staff and Vendor are offered.
        /// </summary>
        private void GetManagePeopleType()
        {
            Category = new List<StaffVendor>();
            Category.Add(StaffVendor.Staff);
            Category.Add(StaffVendor.Vendor);
        }

        private void GetTitle()
        {
            UserTitle = new List<string>();
            UserTitle.Add("Mr.");
            UserTitle.Add("Mrs.");
        }

        /// <summary>
        /// Clears the form after a successful save. SelectedCategory is left as it is, so the same
        /// section stays visible, while Title is emptied.
        /// </summary>
        private void ResetObject()
        {
            Img = null;
            Base64BitString = null;
            FirstName = string.Empty;
            LastName = string.Empty;
            PrimaryWorkNumber = string.Empty;
            EmailAddress = string.Empty;
            MobileNumber = string.Empty;
            VahicalCredentailNumber = string.Empty;
            Department = string.Empty;
            Title = string.Empty;
            CardId = 0;
            Company = "";
            // Both dates are set to today at midnight.
            StartDate = DateTime.Now.Date;
            EndDate = DateTime.Now.Date;
            CredentialNumber = string.Empty;
            // Unselects each permission in place; the collection is not replaced, so the setter
            // does not rebuild AssignedAccessPermission here.
            if (AccessProfilePermission != null && AccessProfilePermission.Any())
            {
                foreach (var accessPermission in AccessProfilePermission)
                {
                    accessPermission.IsSelected = false;
                }
            }
            VehicleRegistration = string.Empty;
            StaffVendorId = null;
            IsImageCapture = false;
            VehicalCredentialNumber = string.Empty;
        }
        #endregion
        #endregion


    }
}
