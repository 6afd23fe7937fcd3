using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    /// <summary>
    /// The signed-in user's profile, with links to settings, help and about.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : BaseContentPage
    {
        public AccountPage()
        {
            try
            {
                InitializeComponent();
                BindingContext = new AccountViewModel(this);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "AccountPage", ex.Message, ex);
            }
        }
    }
}
