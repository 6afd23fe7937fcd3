/*
 * Builds the login page with a view model that holds the page, chains the email field to the phone
 * field, hands the phone field's done action to the view model, and passes back presses to a
 * helper.
 */
using System;
using Autofac;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Services;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DRATETIX.Portable.Common;

namespace DRATETIX.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : Views.BaseContentPage
    {
        public BackButtonHelper objBackButton;

        public LoginPage()
        {
            try
            {
                objBackButton = new BackButtonHelper();
                // The binding context is set before InitializeComponent, so XAML bindings resolve
                // against this view model as the controls are built.
                BindingContext = new LoginViewModel(this); 
                InitializeComponent();

                txtEmailid.NextView = txtPhoneNo;
                txtPhoneNo.DoneCommand = ((LoginViewModel)BindingContext).DoneClicked;
                txtPhoneNo.TextLength = 10;


                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the constructor never throws.
                LogWriter.WriteLog(LogType.Error, "LoginPage", ex.Message, ex, false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                objBackButton.FireBackButtonPressed();
            }
            catch 
            {
            }

            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page,
            // even if the helper threw.
            return true;
        }
    }
}
