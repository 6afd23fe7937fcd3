using System;
using DRATETIX.Portable.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    /// <summary>
    /// Opened from the sign-in page's "Terms &amp; Conditions" link. The code holds no terms text,
    /// so the page shows only its title.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditions : BaseContentPage
    {
        public TermsAndConditions()
        {
            try
            {
                InitializeComponent();
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "TermsAndConditions", ex.Message, ex);
            }
        }
    }
}
