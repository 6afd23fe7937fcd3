/*
 * Page for changing a PIN; errors during construction or appearance are logged rather than thrown,
 * so the page may show without a bound view model.
 */
using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
namespace DRATETIX.Portable.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePinPage : BaseContentPage {
        public ChangePinPage(bool IsFromForgetPin = false) {
            try {
                InitializeComponent();
                // The view model gets the page itself and the flag, so one page serves both the
                // normal change and the forgotten-PIN path.
                BindingContext = new ChangePINViewModel(this, IsFromForgetPin);
            } catch (Exception ex) {
                LogWriter.WriteLog(LogType.Error, "ChangePinPage", ex.Message, ex); ;
            }
        }

        /// <summary>
        /// Sets the app-wide Android keyboard mode to resize on each appearance; nothing here
        /// restores it when the page is left.
        /// </summary>
        protected override void OnAppearing() {
            try {
                base.OnAppearing();
                (Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()).UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            } catch (Exception ex) {
                LogWriter.WriteLog(LogType.Error, "OnAppearing", ex.Message, ex);
            }
        }
    }
}
