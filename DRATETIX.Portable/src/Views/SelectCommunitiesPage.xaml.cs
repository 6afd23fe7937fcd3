/*
 * Shows the community selection page backed by a SelectCommunityViewModel, and allows going back
 * only when the page below it in App.NavPage's stack is a CommunityAppartmentPage or HomePage.
 */
using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;

namespace DRATETIX.Portable.Views
{
    public partial class SelectCommunitiesPage : BaseContentPage
    {
        public SelectCommunitiesPage(bool isCommunity)
        {
            InitializeComponent();
            try
            {
                BindingContext = new SelectCommunityViewModel(this, isCommunity);

                var hasBackButton = false;
                // This page is not pushed yet, so the stack top is the page opening it; from any
                // other page, or from an empty stack, no back button shows.
                if ((App.NavPage?.Navigation?.NavigationStack?.Count > 0) && 
                    ((App.NavPage?.Navigation?.NavigationStack[App.NavPage.Navigation.NavigationStack.Count - 1] is CommunityAppartmentPage) ||
                     App.NavPage?.Navigation?.NavigationStack[App.NavPage.Navigation.NavigationStack.Count - 1] is HomePage))
                {
                    hasBackButton = true;
                }

                NavigationPage.SetBackButtonTitle(this, string.Empty);
                NavigationPage.SetHasBackButton(this, hasBackButton);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(SelectCommunitiesPage), ex.Message, ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var isActionHandled = false;
            try
            {
                // Index Count - 2 is the page just under this one, and with fewer than two entries
                // the press is blocked.
                if ((App.NavPage?.Navigation?.NavigationStack?.Count > 1) && 
                                               ((App.NavPage?.Navigation?.NavigationStack[App.NavPage.Navigation.NavigationStack.Count - 2] is CommunityAppartmentPage) ||
                                                  App.NavPage?.Navigation?.NavigationStack[App.NavPage.Navigation.NavigationStack.Count - 2] is HomePage))
                {
                    isActionHandled = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(OnBackButtonPressed), ex.Message, ex);
            }

            // Returning false lets Xamarin.Forms pop the page; returning true swallows the press,
            // which is what happens when the check fails or throws.
            return !isActionHandled;
        }
    }
}
