/*
 * Sets up a coach-marks page whose view model receives the page itself, and swallows the device
 * back button.
 */
using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoachMarksPage : BaseContentPage
    {
        public CoachMarksPage()
        {
            try
            {
                InitializeComponent();
                BindingContext = new CoachMarkViewModel(this);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                NavigationPage.BarTextColorProperty.ToString();
            }
            catch (Exception ex)
            {
                // Setup errors are logged instead of rethrown, so the page can exist without a
                // binding context.
                LogWriter.WriteLog(LogType.Error, "", ex.Message, ex, false);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press handled, so no back navigation happens.
            return true;
        }
    }
}
