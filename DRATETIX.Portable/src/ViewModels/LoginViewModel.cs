/*
 * Drives the login screen. Changes to the email, the phone number or the terms checkbox each
 * re-run a validation that sets IsEnable and the inline error. The continue and keyboard-done
 * commands send the pair to the login manager. On success it builds and stores the app-wide
 * session data and opens the PIN setup page; otherwise ErrorText and ErrorHeight report the
 * problem. The constructor also hooks the login page's back button so that a second press soon
 * after the first closes the app.
 */
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Extensions;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from the application container in the constructor.
        /// </summary>
        private readonly ILoginManager LoginManager;
        private string infoText;
        private string copyRightText;
        private string errorText;
        private string email;
        private string phoneNo;
        private bool isEnable;
        private string imageName;
        /// <summary>
        /// Set to 0 whenever the error text is cleared and to -1 whenever an error message is
        /// shown.
        /// </summary>
        private int errorHeight;
        private LoginPage loginPage;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first back press always shows the toast rather than
        /// closing the app.
        /// </summary>
        private DateTime backTime;
        private IAppHelper appHelper;
        public string InfoText
        {
            get { return infoText; }
            set { SetProperty(ref infoText, value); }
        }

        public string CopyRightText
        {
            get { return copyRightText; }
            set { SetProperty(ref copyRightText, value); }
        }

        public string ErrorText
        {
            get { return errorText; }
            set { SetProperty(ref errorText, value); }
        }

        public string Email
        {
            get { return email; }
            set
            {
                SetProperty(ref email, value);
                // Every change re-runs EnableButton, so the button state and inline error follow
                // the input as it is typed.
                EnableButton();
            }
        }

        public string PhoneNo
        {
            get { return phoneNo; }
            set
            {
                SetProperty(ref phoneNo, value);
                EnableButton();
            }
        }

        public bool IsEnable
        {
            get { return isEnable; }
            set
            {
                SetProperty(ref isEnable, value);
                OnPropertyChanged("IsEnable");
            }
        }

        public string ImageName
        {
            get { return imageName; }
            set { SetProperty(ref imageName, value); }
        }

        public ICommand TermsnConditionClicked { protected set; get; }

        public ICommand CheckBoxClicked { protected set; get; }

        public ICommand ContinueClicked { protected set; get; }

        public ICommand DoneClicked { protected set; get; }

        public int ErrorHeight
        {
            get { return errorHeight; }
            set { SetProperty(ref errorHeight, value); }
        }

        public LoginViewModel(BaseContentPage page) : base(page)
        {
            ErrorHeight = 0;
            LoginManager = DRATETIX.Portable.App.ApplicationContainer.Resolve<ILoginManager>();            
            // The checkbox state is held only in this image name; "ic_checklogin.png" counts as
            // accepted, and EnableButton requires it.
            ImageName = "ic_checklogin.png";
            InfoText = ConstantMessages.TermsnConditionMsg;
            CopyRightText = Convert.ToChar(169) + " " + DateTime.Now.ToString("yyyy") + ConstantMessages.CopyRightsMsg;
            TermsnConditionClicked = new BlockingCommand(this, async () => await GotoTermCondtionPage());
            ContinueClicked = new BlockingCommand(this, async () => await Continue());
            DoneClicked = new BlockingCommand(this, async () => await KeypadDoneClicked());
            CheckBoxClicked = new BlockingCommand(this, CheckTermCondition);
            appHelper = DependencyService.Get<IAppHelper>();
            // The cast requires the page to be a LoginPage; any other page throws
            // InvalidCastException here.
            loginPage = (LoginPage)CurrentPage;

            try
            {
                // If the back button can't be hooked, the exception is swallowed and the view
                // model is built without the handler.
                loginPage.objBackButton.BackButtonPressed += (sender, e) =>
                {
                    // A press more than 3000 ms after the recorded one restarts the window and
                    // shows the toast; a press inside it closes the app. Example: presses at 0 s
                    // and 2 s close the app, while presses at 0 s and 5 s each show the toast.
                    if ((backTime.AddMilliseconds(3000)) < DateTime.Now)
                    {
                        backTime = DateTime.Now;
                        appHelper.ShowToastMessage(ConstantMessages.CloseMessage, 3000);
                    }
                    else
                    {
                        appHelper.CloseApp();
                    }
                };
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs each time the page appears and sets the navigation bar text to black.
        /// </summary>
        protected override void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            App.NavPage.BarTextColor = Color.Black;
        }

        private async Task GotoTermCondtionPage()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new TermsAndConditions());
        }

        /// <summary>
        /// Does nothing unless the form is currently valid. Continue then runs on a thread-pool
        /// thread, and its dialog and navigation calls go through BeginInvokeOnMainThread.
        /// </summary>
        private async Task KeypadDoneClicked()
        {
            if (this.IsEnable)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                }
                await Task.Run(async () => await Continue());
            }
        }
        private async Task Continue()
        {
            try
            {
                // Checking IsEnable again covers both entry points, the button and the keyboard's
                // done key.
                if (!IsEnable) return;
                email = Regex.Replace(email, @"\s+", string.Empty).TrimEnd();
                var email_ = Validations.ValidateMail(email);
                var phone_ = Validations.IsPhoneNumber(phoneNo);
                if (email_ && phone_)
                {
                    // With no connection it returns before the loading dialog is shown.
                    if (!await Utilities.IsConnected())
                        return;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.ShowLoading(string.Empty);
                    });
                    // As used here, Item1 is the success flag, Item2 a message, and Item3 the
                    // response carrying the user type and security token.
                    var result = await LoginManager.IsLogin(new ValidateUserRequest { EmailId = email, MobileNumber = phoneNo });
                    // A missing response shows an error; the loading dialog is hidden below.
                    if (result.Item3 == null)
                    {
                        ErrorText = string.IsNullOrEmpty(result.Item2) ? ConstantMessages.ExceptionMsg : result.Item2;
                        ErrorHeight = -1;
                    }
                    else if (result.Item1)
                    {                        
                        // The new session holds the user type, email, phone and security token,
                        // plus three remaining attempts and the current time as the temporary PIN
                        // time. It is written to storage before the PIN page is opened.
                        App.appData = new AppProperties
                        {
                            UserData = new User
                            {
                                UserType = result.Item3.UserType,
                                Email = email,
                                UserPhoneNo = phoneNo
                            },
                            SecurityToken = result.Item3.SecurityToken,
                            IsValidated = true,
                            TemporaryPinTime = DateTime.Now,
                            AttemptsRemaing = 3
                        };
                        await Helpers.StorageHelper.Write<AppProperties>(App.appData);
                        // The navigation and the dialog hide are posted to the main thread because
                        // this method may be running off it.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new SetPinPage());
                            UserDialogs.Instance.HideLoading();
                        });
                    }
                    else
                    {
                        ErrorText = result.Item2;
                        ErrorHeight = -1;
                    }
                }
                else
                {
                    // When both fields are invalid, the email message is the one shown.
                    ErrorText = !email_ ? ConstantMessages.ValidEmailidMsg : ConstantMessages.ValidPhoneNoMsg;
                    ErrorHeight = -1;
                }
                // Runs after every branch that returns normally, including the validation failure,
                // where no loading dialog was ever shown.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.HideLoading();
                });
            }
            catch (Exception ex)
            {
                // Any exception is logged, replaced by the generic message, and the loading dialog
                // is hidden.
                LogWriter.WriteLog(LogType.Error, "Continue", ex.Message);
                ErrorText = ConstantMessages.ExceptionMsg;
                ErrorHeight = -1;
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.HideLoading();
                });
            }
            
        }
        /// <summary>
        /// Decides the button state from the current fields. Example: a valid email with an invalid
        /// phone number disables the button with no visible error, while an invalid email shows the
        /// email message with ErrorHeight -1.
        /// </summary>
        private void EnableButton()
        {
            try
            {
                // Empty fields or an unticked box disable the button and clear any error rather
                // than flag it.
                if (string.IsNullOrWhiteSpace(email) || (string.IsNullOrWhiteSpace(phoneNo)) || ImageName != "ic_checklogin.png")
                {
                    IsEnable = false;
                    ErrorText = string.Empty;
                    ErrorHeight = 0;
                }
                else
                {
                    var email_ = Validations.ValidateMail(email);
                    var phone_ = Validations.IsPhoneNumber(phoneNo);
                    if (email_ && phone_)
                    {
                        ErrorText = string.Empty;
                        ErrorHeight = 0;
                        IsEnable = true;
                    }
                    else
                    {
                        IsEnable = false;
                        ErrorText = !email_ ? ConstantMessages.ValidEmailidMsg : string.Empty;
                        ErrorHeight = string.IsNullOrEmpty(ErrorText) ? 0 : -1;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "EnableButton", ex.Message);
            }
        }
        private void CheckTermCondition()
        {
            // Toggles between the two images; any other value becomes the ticked image. The button
            // state is then re-evaluated.
            ImageName = ImageName == "ic_checklogin.png" ? "ic_unchecklogin.png" : "ic_checklogin.png";
            EnableButton();
        }
    }
}
