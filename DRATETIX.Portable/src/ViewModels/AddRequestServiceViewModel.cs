/*
 * Runs a form for creating or editing a service request with a subject, a description and up to
 * two photos. The constructor wires the commands. When a RequestServiceEx is passed in, it
 * switches to edit mode and preloads that request's fields and image URLs. Photos live in the
 * ImageDetails list, and each change to it is followed by SetImage, which maps the count onto the
 * two preview slots and CanAddImage. Save validates the form, then calls SaveData for a new
 * request or Edit for an existing one; both encode the listed images as base64 through
 * AddImageDetailsInRequest before calling the request service.
 */
using Acr.UserDialogs;
using Autofac;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Extensions;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using Xamarin.Forms;
using DRATETIX.Portable.Views;
using static DRATETIX.Portable.Models.RequestServiceModel;

namespace DRATETIX.Portable.ViewModels
{
    public class AddRequestServiceViewModel : BaseViewModel
    {

        #region Field Members

        /// <summary>
        /// Request service resolved from the Autofac container in the constructor and used by
        /// SaveData and Edit to send the request.
        /// </summary>
        private readonly IRequestService requestManager;
        /// <summary>
        /// Null for a new request. When it is set, BindingInitialData and Save switch to edit mode,
        /// and Edit uses its RequestId to find the cached history entry after a successful update.
        /// </summary>
        private RequestServiceEx requestService;
        /// <summary>
        /// Written by reference by the Android permission popup before each capture; when it ends
        /// up false the capture is skipped.
        /// </summary>
        private bool hasPermission;
        /// <summary>
        /// Ordered list of at most two images; index 0 feeds the first preview slot and index 1 the
        /// second. A captured entry carries ImagePath and ImageSource, while a preloaded entry
        /// carries only URL. ClearImage replaces the whole list rather than emptying it.
        /// </summary>
        private List<ImageDetails> ImageDetails = new List<ImageDetails>();
        public bool firstImageDelete = false;
        private string submitButtonText;
        private bool isError;
        private bool firstImageVisible;
        private bool secondImageVisible;
        private string error;
        private string subject;
        private int requestId;
        private string request;
        private string requestImage;
        private bool canAddImage;
        private ImageSource firstImage;
        private ImageSource secondImage;
        #endregion

        #region Constructor

        public AddRequestServiceViewModel(BaseContentPage page, RequestServiceEx requestServiceData) : base(page)
        {
            try
            {
                // Defaults for a new request; BindingInitialData runs last in this constructor and
                // overwrites the title and button text in edit mode.
                Title = "Request Service";
                SubmitButtonText = "Submit";
                CanAddImage = true;
                IsError = false;
                requestService = requestServiceData;
                ImageCaptureCommand = new BlockingCommand(this, async () =>
                {
                    // Only Android asks for camera permission at this point; other platforms go
                    // straight to the capture.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        var permissionLst = DependencyService.Get<IPermission>(DependencyFetchTarget.GlobalInstance).DRATETIXCameraPermission();
                        // hasPermission is passed by reference so the popup can write its result
                        // into the field that the next line checks.
                        DependencyService.Get<IPermission>(DependencyFetchTarget.GlobalInstance).ShowPermissionPopup(PermissionRequestCode.Camera, permissionLst, ref hasPermission, this);
                        if (!hasPermission)
                        {
                            return;
                        }
                    }
                    await SetRequestCam();
                });
                SaveCommand = new BlockingCommand(this, async () =>
                {
                    await Save();
                });
                CancelCommand = new BlockingCommand(this, async () =>
                {
                    // Cancel only pops the page; it neither clears the form nor deletes captured
                    // image files.
                    await Application.Current.MainPage.Navigation.PopAsync();
                });
                // The command parameter names the slot, "first" or "second". Any other value
                // leaves the list unchanged and only refreshes the slots.
                DeleteImageCommand = new BlockingCommand(this, (param) => Delete(Convert.ToString(param)));
                requestManager = App.ApplicationContainer.Resolve<IRequestService>();
                NavigateToHistoryCommand = new BlockingCommand(this, async () =>
                {

                    // The form is emptied after the history page is pushed, so captured files are
                    // deleted and the fields are blank if the user comes back to this page.
                    await Application.Current.MainPage.Navigation.PushAsync(new ServiceHistoryPage());
                    EmptyScreen();
                });
                // Called after every command exists, so edit-mode data overrides the defaults set
                // at the top of the constructor.
                BindingInitialData();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "AddRequestServiceViewModel", "Error while loading AddRequestService page", ex);
            }
        }

        #endregion

        /// <summary>
        /// Set captured image
        /// </summary>
        /// <returns></returns>
        public async Task SetRequestCam()
        {
            // Caps the list at two images; a capture request beyond that does nothing.
            if (ImageDetails.Count >= 2)
                return;

            // The file name uses the next position: with one image already listed, the new file is
            // "Image_2". A null result means no photo was taken, and the list stays as is.
            var file = await ImageUtility.CaptureImage("RequestService", $"Image_{ImageDetails.Count + 1}", 40, 10);
            if (file == null)
                return;

            // The lambda reopens the file stream each time the source is read. ImagePath is kept
            // so the bytes can be read for upload and the file deleted later.
            ImageDetails.Add(new ImageDetails() { ImagePath = file.Path, ImageSource = ImageSource.FromStream(() => file.GetStream()) });

            if (ImageDetails.Count == 2)
                CanAddImage = false;
            // SetImage recomputes both slots and CanAddImage from the new count.
            SetImage();
        }

        /// <summary>
        /// Page appear
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected override void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            base.CurrentPageOnAppearing(sender, eventArgs);
        }

        #region Methods

        /// <summary>
        /// Set initial data 
        /// </summary>
        private void BindingInitialData()
        {
            // A null requestService keeps the new-request defaults set by the constructor.
            if (requestService != null)
            {
                Title = "Update Service Request";
                SubmitButtonText = "Update";
                RequestId = requestService.RequestId;
                Request = requestService.Description;
                Subject = requestService.Title;

                // With no URL list the method returns before SetImage, so both slots stay hidden
                // and CanAddImage keeps its constructor value of true.
                if (requestService.ImageUrl == null)
                    return;
                foreach (var item in requestService.ImageUrl)
                {
                    // Preloaded images have a URL and no local file, so Delete and ClearImage only
                    // remove them from the list.
                    ImageDetails.Add(new ImageDetails() { URL = item });
                }

                SetImage();
                // This runs after SetImage and can override it. With three URLs, SetImage falls to
                // its default case (both slots hidden, adding allowed), and this line then sets
                // CanAddImage to false.
                CanAddImage = ImageDetails.Count < 2 ? true : false;
            }
        }

        /// <summary>
        /// Set captured image from camera or  image resource
        /// </summary>
        private void SetImage()
        {
            // Slot state depends only on the count. One image shows the first slot, two show both
            // and block adding, and any other count hides both and allows adding. For example,
            // deleting the first of two images leaves the former second at index 0, so it moves
            // into the first slot.
            switch (ImageDetails.Count)
            {
                case 1:
                    CanAddImage = true;
                    FirstImageVisible = true;
                    // A non-blank URL takes precedence over the captured source. The string
                    // becomes an ImageSource through the Xamarin.Forms implicit conversion, which
                    // loads an absolute non-file URI from the web and treats anything else as a
                    // file.
                    FirstImage = string.IsNullOrWhiteSpace(ImageDetails[0].URL) ? ImageDetails[0].ImageSource : ImageDetails[0].URL;
                    SecondImageVisible = false;
                    break;
                case 2:
                    CanAddImage = false;
                    FirstImageVisible = true;
                    FirstImage = string.IsNullOrWhiteSpace(ImageDetails[0].URL) ? ImageDetails[0].ImageSource : ImageDetails[0].URL;
                    SecondImageVisible = true;
                    SecondImage = string.IsNullOrWhiteSpace(ImageDetails[1].URL) ? ImageDetails[1].ImageSource : ImageDetails[1].URL;
                    break;
                default:
                    CanAddImage = true;
                    SecondImageVisible = false;
                    FirstImageVisible = false;
                    break;
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Fixed embedded-resource name of the icon shown for removing an image.
        /// </summary>
        public string CrossImage
        {
            get { return "DRATETIX.Portable.Images.ic_closephoto.svg"; }
        }

        /// <summary>
        /// Gets or sets the button text for submit
        /// </summary>
        public string SubmitButtonText
        {
            get
            {
                return submitButtonText;
            }

            set
            {
                SetProperty(ref submitButtonText, value);
            }
        }

        /// <summary>
        /// Get or sets the Is error for validation text
        /// </summary>
        public bool IsError
        {
            get
            {
                return isError;
            }

            set
            {
                SetProperty(ref isError, value);
            }
        }
        /// <summary>
        /// Get or sets whether the first image is visible
        /// </summary>
        public bool FirstImageVisible
        {
            get
            {
                return firstImageVisible;
            }

            set
            {
                SetProperty(ref firstImageVisible, value);
            }
        }
        /// <summary>
        /// Get or sets whether the second image is visible
        /// </summary>
        public bool SecondImageVisible
        {
            get
            {
                return secondImageVisible;
            }

            set
            {
                SetProperty(ref secondImageVisible, value);
            }
        }
        /// <summary>
        /// Gets or sets the error message text
        /// </summary>
        public string Error
        {
            get
            {
                return error;
            }

            set
            {
                SetProperty(ref error, value);
            }
        }

        /// <summary>
        /// Gets or sets the Subject heading text
        /// </summary>
        public string Subject
        {
            get
            {
                return subject;
            }

            set
            {
                SetProperty(ref subject, value);
            }
        }

        /// <summary>
        /// Gets or sets the Request Id
        /// </summary>
        public int RequestId
        {
            get
            {
                return requestId;
            }

            set
            {
                SetProperty(ref requestId, value);
            }
        }

        /// <summary>
        /// Gets or sets the request text
        /// </summary>
        public string Request
        {
            get
            {
                return request;
            }

            set
            {
                SetProperty(ref request, value);
            }
        }

        /// <summary>
        /// Gets or sets the request image
        /// </summary>
        public string RequestImage
        {
            get
            {
                return requestImage;
            }

            set
            {
                SetProperty(ref requestImage, value);
            }
        }
        /// <summary>
        /// Get or sets the CanAddImage
        /// </summary>
        public bool CanAddImage
        {
            get
            {
                return canAddImage;
            }
            set
            {
                SetProperty(ref canAddImage, value);
            }
        }
        /// <summary>
        /// Gets or Sets FirstImage
        /// </summary>
        public ImageSource FirstImage
        {
            get
            {
                return firstImage;
            }

            set
            {
                SetProperty(ref firstImage, value);
            }
        }
        /// <summary>
        /// Gets or Sets SecondImage
        /// </summary>
        public ImageSource SecondImage
        {
            get
            {
                return secondImage;
            }

            set
            {
                SetProperty(ref secondImage, value);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets the Image capture command
        /// </summary>
        public ICommand ImageCaptureCommand { get; }

        /// <summary>
        /// Gets the save command
        /// </summary>
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Gets the cancel  command
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Gets the delete image command
        /// </summary>
        public ICommand DeleteImageCommand { get; }

        /// <summary>
        /// Gets the navigate to history command
        /// </summary>
        public ICommand NavigateToHistoryCommand { get; }

        /// <summary>
        /// Exactly one branch runs, because SaveData never assigns requestService. When Validate
        /// fails, its message stays in Error and nothing is sent.
        /// </summary>
        private async Task Save()
        {
            if (Validate())
            {
                if (requestService == null)
                {
                    await SaveData();
                }
                if (requestService != null)
                {
                    await Edit();
                }
            }
        }

        #endregion

        /// <summary>
        /// Save Service request
        /// </summary>
        /// <returns></returns>
        private async Task SaveData()
        {
            try
            {
                // When no connection is reported, the method returns before the loading dialog is
                // shown, and the form keeps its content.
                if (!await Utilities.IsConnected())
                    return;
                UserDialogs.Instance.ShowLoading("Loading", MaskType.Black);
                RequestServiceModel model = new RequestServiceModel
                {
                    Title = Subject,
                    Description = Request,
                    ImageBase64StringList = new List<string>(),

                };
                // Fills ImageBase64StringList from ImageDetails before the request is sent.
                await this.AddImageDetailsInRequest(model);

                ServiceResponse<string> response = await requestManager.Add(model);
                // When IsValidToken returns false, only the loading dialog is hidden; the form
                // keeps its content and no message is set.
                if (!Utilities.GenericUtilities<string>.IsValidToken(response)) { UserDialogs.Instance.HideLoading(); return; }
                if (response.IsSuccess)
                {
                    // EmptyScreen runs first because it sets IsError to false. The next two lines
                    // then show the success text through the same Error/IsError pair that failures
                    // use.
                    EmptyScreen();
                    IsError = true;
                    Error = ConstantMessages.RequestSuccessful;
                }
                else
                {
                    Error = response.Message;
                    IsError = true;
                }
                // The normal path hides the dialog here; the catch block hides it on exceptions.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                IsError = true;
                Error = ConstantMessages.ExceptionMsg;
                LogWriter.WriteLog(LogType.Error, "SaveData", "Error while saving request service", ex);//Write Error Log
            }
        }

        /// <summary>
        /// Edit Service request
        /// </summary>
        /// <returns></returns>
        private async Task Edit()
        {
            try
            {
                if (!await Utilities.IsConnected())
                    return;
                UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
                RequestServiceModel model = new RequestServiceModel
                {
                    RequestId = RequestId,
                    Title = Subject,
                    Description = Request,
                    ImageBase64StringList = new List<string>(),
                };

                await this.AddImageDetailsInRequest(model);
                ServiceResponse<string> response = await requestManager.EditRequestService(model);
                IsError = true;
                if (!Utilities.GenericUtilities<string>.IsValidToken(response)) { UserDialogs.Instance.HideLoading(); return; }
                if (response.IsSuccess)
                {
                    // Flags the matching cached history entry for update. If no entry has this
                    // RequestId, Find returns null, and the property access throws into the catch
                    // below.
                    App.appData.ServiceHistoryList.Find(x => x.RequestId == requestService.RequestId).IsToUpdate = true;
                    EmptyScreen();
                    UserDialogs.Instance.HideLoading();
                    // Removes the page just below this one in the navigation stack, then pops this
                    // page, so the user lands two levels back. For a stack [A, B, C] with C
                    // current, B is removed and the pop shows A.
                    Application.Current.MainPage.Navigation.RemovePage(Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count -
                                         2]);
                    await Task.Delay(50);
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    Error = response.Message;
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                IsError = true;
                Error = ConstantMessages.ExceptionMsg;
                LogWriter.WriteLog(LogType.Error, "Edit", "Error while editing request service", ex);//Write Error Log
            }
        }

        /// <summary>
        /// Converts each listed image to base64 in list order. Captured images are read from their
        /// local file and preloaded ones are downloaded from their URL, so an edit also resends
        /// unchanged server images. An entry with neither source, or with an empty byte array, adds
        /// nothing. A failed read or download throws to the caller's catch.
        /// </summary>
        private async Task AddImageDetailsInRequest(RequestServiceModel model)
        {
            foreach (var item in ImageDetails)
            {
                byte[] imageAsBytes = null;
                if (item.ImageSource != null && !string.IsNullOrWhiteSpace(item.ImagePath))
                    imageAsBytes = File.ReadAllBytes(item.ImagePath);
                else if (!string.IsNullOrWhiteSpace(item.URL))
                {
                    using (HttpClient client = new HttpClient())
                    {
                        imageAsBytes = await client.GetByteArrayAsync(item.URL);
                    }
                }
                var bas64String = imageAsBytes != null ? Convert.ToBase64String(imageAsBytes) : string.Empty;
                if (!string.IsNullOrWhiteSpace(bas64String))
                    model.ImageBase64StringList.Add(bas64String);
            }
        }

        /// <summary>
        /// Removes the image in the named slot, deletes its local file if it was captured, then
        /// refreshes the slots. For example, "first" with two images removes index 0, and the
        /// remaining image moves into the first slot. Exceptions are only logged.
        /// </summary>
        private void Delete(string param)
        {
            try
            {
                ImageDetails imageDetail = null;
                switch (param)
                {
                    case "first":
                        imageDetail = (ImageDetails?.Count > 0) ? ImageDetails[0] : null;
                        break;
                    case "second":
                        // "second" with only one image finds nothing, so the list stays unchanged
                        // and SetImage simply redraws the same state.
                        imageDetail = (ImageDetails?.Count > 1) ? ImageDetails[1] : null;
                        break;
                }

                if (imageDetail != null)
                {

                    if (!string.IsNullOrWhiteSpace(imageDetail.ImagePath))
                        ImageUtility.Delete(imageDetail.ImagePath);
                    ImageDetails.Remove(imageDetail);
                }
                SetImage();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "Delete", "Error while deleting image", ex);//Write Error Log
            }
        }

        /// <summary>
        /// Deleting Images if any
        /// </summary>
        private void ClearImage()
        {
            // Deletes the files of captured images only, then replaces the list with a new empty
            // one and hides both slots. Any exception ends the method silently and skips the
            // remaining steps, including the list reset.
            try
            {
                if (ImageDetails != null)
                {
                    foreach (var item in ImageDetails)
                    {
                        if (!string.IsNullOrEmpty(item.ImagePath))
                        {
                            ImageUtility.Delete(item.ImagePath);
                        }
                    }
                }
                ImageDetails = new List<ImageDetails>();
                SetImage();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Validating the form fields
        /// </summary>
        private bool Validate()
        {
            // The subject is checked before the description, so only the first missing field's
            // message is shown.
            if (string.IsNullOrWhiteSpace(Subject))
            {
                Error = "Please enter a subject heading.";
                IsError = true;
                return false;
            }
            if (string.IsNullOrWhiteSpace(Request))
            {
                Error = "Please enter a description.";
                IsError = true;
                return false;
            }
            // Passing validation clears any message left by an earlier attempt.
            Error = string.Empty;
            IsError = false;
            return true;
        }

        /// <summary>
        /// Resets the inputs, the message and, through ClearImage, the images. requestService is
        /// not reset, so an instance in edit mode stays in edit mode.
        /// </summary>
        private void EmptyScreen()
        {
            CanAddImage = true;
            IsError = false;
            Request = Subject = string.Empty;
            ClearImage();
        }
    }
}
