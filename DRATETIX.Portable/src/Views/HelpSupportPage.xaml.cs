/*
 * Builds the help and support page by loading its XAML and binding a view model that receives the
 * page itself. Any exception during setup is logged instead of rethrown.
 */
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using System;
using Xamarin.Forms;

namespace DRATETIX.Portable.Views
{
    /// <summary>
    /// help support page xaml cs
    /// </summary>
    public partial class HelpSupportPage : BaseContentPage
    {
        public HelpSupportPage()
        {
            try
            {
                InitializeComponent();
                BindingContext = new HelpSupportViewModel(this);
                // Pages pushed on top of this one show a back button with no text.
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception ex)
            {
                // If InitializeComponent or the view model fails, the page is still created but
                // may have no binding context.
                LogWriter.WriteLog(LogType.Error, "HelpSupportPage", ex.Message, ex, false);
            }
        } 
    }
}
