/*
 * Sets up a page bound to CommunityAppartmentViewModel and allows going back only when it sits
 * directly above a HomePage on App.NavPage's stack. The constructor sets the visible back button
 * from the stack's top, and OnBackButtonPressed applies the same test to the page under the top.
 */
using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CommunityAppartmentPage : BaseContentPage
	{
        public CommunityAppartmentPage()
		{
            try
            {
			    InitializeComponent();
                BindingContext = new CommunityAppartmentViewModel(this);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                var HasBackButton = false;
                if (App.NavPage?.Navigation?.NavigationStack?.Count > 0)
                {
                    // The constructor runs before this page is pushed, so the current top is the
                    // page it will sit on.
                    if (App.NavPage?.Navigation?.NavigationStack[App.NavPage.Navigation.NavigationStack.Count - 1] is HomePage homePage)
                    {
                        HasBackButton = true;
                    }
                }
                NavigationPage.SetHasBackButton(this, HasBackButton);
            }
            catch (Exception ex)
            {
                // Setup failures are logged but not rethrown, so the page is still created.
                LogWriter.WriteLog(LogType.Error, "", ex.Message, ex, false);
            }
        }
        protected override bool OnBackButtonPressed()
		{
            bool actionhandle = false;
            if (App.NavPage.Navigation.NavigationStack.Count > 1)
            {
                if (App.NavPage?.Navigation?.NavigationStack[App.NavPage.Navigation.NavigationStack.Count - 2] is HomePage homePage)
                {
                    actionhandle = true;
                }
            }
            // Returning false lets Xamarin.Forms pop the page, while true marks the press as
            // handled, so the hardware back button does nothing unless HomePage is beneath the
            // top.
            return !actionhandle;

        }
	}
}
