using System;
using System.Windows.Input;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Views;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        #region Properties

        private string copyRightText;

        #endregion

        #region Constructor
        public AboutViewModel(BaseContentPage page) : base(page)
        {
            this.Title = "About";
            // The "yyyy" format gives the four-digit local year at construction time, so the text
            // is fixed for the life of this view model.
            this.CopyRightText = "© " + DateTime.Now.ToString("yyyy") + ConstantMessages.CopyRightsMsg;
            this.PrivacyPolicyClicked = new Command(GotoPrivacyPolicyPage);
            this.CheckVersion = new Command(CheckAppVersion);
        }

        #endregion

        #region Command

        public ICommand PrivacyPolicyClicked { protected set; get; }
        public ICommand CheckVersion { protected set; get; }

        #endregion

        #region Property change

        public string CopyRightText
        {
            get { return copyRightText; }
            set { SetProperty(ref copyRightText, value); }
        }

        #endregion

        #region Method

        private async void GotoPrivacyPolicyPage()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new PrivacyPolicyPage());
        }

        private void CheckAppVersion()
        {
            try
            {
                var deviceInfo = DependencyService.Get<IDeviceInfo>().GetDeviceInfo();
                // The latest version is read through null-conditional access, so a missing appData
                // or UserData passes null here instead of throwing.
                var appUpdateStatus = DependencyService.Get<IAppVersion>().GetAppVersion(App.appData?.UserData?.AppLatestVersion, deviceInfo.AppVersion);

                // A true status shows nothing from this method.
                if (!appUpdateStatus)
                {
                    Application.Current.MainPage.DisplayAlert(null, ConstantMessages.DRATETIXUptodate, ConstantMessages.Ok);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the service lookups or the version comparison is logged and
                // swallowed, so the command never reports an error to the user.
                LogWriter.WriteLog(LogType.Error, "CheckAppVersion", "Error while checking app version", ex);
            }
        }
        #endregion
    }
}
