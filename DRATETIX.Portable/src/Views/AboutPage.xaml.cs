/*
 * Builds the about screen: loads the layout, binds an AboutViewModel given this page, and shows
 * the app version from the platform device-info service; any setup exception is logged instead of
 * thrown.
 */
using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;

namespace DRATETIX.Portable.Views
{
    public partial class AboutPage : BaseContentPage
    {
        public AboutPage()
        {
            try
            {
                InitializeComponent();
                BindingContext = new AboutViewModel(this);
                // Resolved through DependencyService, so each platform project supplies
                // IDeviceInfo.
                var deviceInfo = DependencyService.Get<IDeviceInfo>().GetDeviceInfo();
                lblVersionNo.Text = string.Concat("Version ", deviceInfo.AppVersion);
                // Sets the back-button text shown on pages pushed above this one to empty.
                NavigationPage.SetBackButtonTitle(this, string.Empty);

            }
            catch (Exception ex) { LogWriter.WriteLog(LogType.Error, "Aboutpage", ex.Message, ex); }

        }
    }
}
