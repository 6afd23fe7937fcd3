/*
 * Code-behind for the home screen, which shows a set of feature cards laid out in grids. The
 * constructor builds the view and binds a HomeViewModel that receives this page.
 * UiAccordingToSubscription then shows, hides and places the cards according to a property-manager
 * flag and a subscription code, running on the main thread. Back presses are handed to a
 * BackButtonHelper instead of the default navigation.
 */
using DRATETIX.Entities;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace DRATETIX.Portable.Views
{
    public partial class HomePage : BaseContentPage
    {
        /// <summary>
        /// Created in the constructor; every hardware back press on this page is forwarded to it.
        /// </summary>
        public BackButtonHelper objBackButton;

        /// <summary>
        /// Also set as the BindingContext, so XAML bindings resolve against this instance.
        /// </summary>
        HomeViewModel vm;


        public HomePage() 
        {
            try
            {
                InitializeComponent();

                if(Device.RuntimePlatform == Device.Android)
                {
                    // Card corner rounding is changed only on Android; other platforms keep the
                    // value set in XAML.
                    tile.CornerRadius = 30;
                }
                objBackButton = new BackButtonHelper();
                // The view model is given this page so it can reach the page directly, not only
                // through bindings.
                this.BindingContext = vm = new HomeViewModel(this);
                // Sets the title used by the back button of pages pushed on top of this one, so
                // they show no text.
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception)
            {
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Makes the Android window resize when the soft keyboard opens. The setting is
            // re-applied on each appearance, so an earlier value set elsewhere is overwritten.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        }
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Returning true tells Xamarin.Forms the press is handled, so the default pop does
                // not run. If the helper throws, the error is logged and false lets the default
                // back behaviour go ahead.
                objBackButton.FireBackButtonPressed();
                return true;
            }
            catch (Exception ex)
            {
                DRATETIX.Portable.Helpers.LogWriter.WriteLog(DRATETIX.Portable.Helpers.LogType.Error, "OnBackButtonPressed", ex.Message, ex);
                return false;
            }            
        }

        #region
        public void UiAccordingToSubscription(bool isPM, int subs)
        {
            // Layout changes are queued for the main thread, so callers on background threads can
            // use this method. The method returns before the cards move, and errors are caught
            // inside the lambda because they happen later, outside the caller.
            Device.BeginInvokeOnMainThread(() => {
                try
                {
                    if (isPM)
                    {
                        // For property managers, only codes 0 and 2 change the layout: Reports
                        // moves to the top row across both columns and Remote Unlock is hidden.
                        // Any other code leaves the XAML layout unchanged.
                        switch (subs)
                        {                            
                            case 0:
                            case 2://Service
                                gdPM.Children.Add(cvPMReports, 0, 0);
                                Grid.SetColumnSpan(cvPMReports, 2);
                                cvPMRemoteUnlock.IsVisible = false;
                                break;                            
                        }
                    }
                    else
                    {
                        var isReseident = (App.appData.UserData.ResidentType == ResidentType.Resident);
                        cvManangePeople.IsVisible = true;
                        cvServicerquest.IsVisible = true;
                        cvRemoteUnlock.IsVisible = true;
                        cvReports.IsVisible = true;

                        // Default layout: all four cards in a 2x2 grid. The cases below move cards
                        // by calling Add again with a new column and row. A code outside 0–3 keeps
                        // this layout.
                        gdCardHolder.Children.Add(cvManangePeople, 0, 0);
                        gdCardHolder.Children.Add(cvServicerquest, 1, 0);
                        gdCardHolder.Children.Add(cvRemoteUnlock, 0, 1);
                        gdCardHolder.Children.Add(cvReports, 1, 1);

                        switch (subs)
                        {
                            case 0:
                                cvRemoteUnlock.IsVisible = false;
                                cvServicerquest.IsVisible = false;
                                if (!isReseident)
                                {
                                    cvManangePeople.IsVisible = false;
                                    gdCardHolder.Children.Add(cvReports, 0, 0);
                                    Grid.SetColumnSpan(cvReports, 2);
                                }
                                else {
                                    gdCardHolder.Children.Add(cvManangePeople, 0, 0);
                                    gdCardHolder.Children.Add(cvReports, 0, 1);
                                    Grid.SetColumnSpan(cvManangePeople, 2);
                                    Grid.SetColumnSpan(cvReports, 2);
                                }
                                break;
                            // Example: for a resident, Manage People is at (0,0), Reports at (1,0)
                            // and Remote Unlock is at (0,1) across both columns. For a
                            // non-resident, Reports takes the whole top row instead.
                            case 1: //Remote unlock
                                cvRemoteUnlock.IsVisible = true;
                                Grid.SetColumnSpan(cvRemoteUnlock, 2);
                                cvServicerquest.IsVisible = false;
                                if (!isReseident)
                                {
                                    cvManangePeople.IsVisible = false;
                                    gdCardHolder.Children.Add(cvReports, 0, 0);
                                    Grid.SetColumnSpan(cvReports, 2);
                                }
                                else {
                                    cvManangePeople.IsVisible = true;
                                    gdCardHolder.Children.Add(cvManangePeople, 0, 0);
                                    gdCardHolder.Children.Add(cvReports, 1, 0);
                                }
                                break;
                            case 2: // Service
                                cvServicerquest.IsVisible = true;
                                cvRemoteUnlock.IsVisible = false;

                                gdCardHolder.Children.Add(cvReports, 0, 1);
                                Grid.SetColumnSpan(cvReports, 2);

                                if (!isReseident)
                                {
                                    cvManangePeople.IsVisible = false;
                                    gdCardHolder.Children.Add(cvServicerquest, 0, 0);
                                    Grid.SetColumnSpan(cvServicerquest, 2);
                                }
                                else {
                                    cvManangePeople.IsVisible = true;
                                    gdCardHolder.Children.Add(cvManangePeople, 0, 0);
                                    gdCardHolder.Children.Add(cvServicerquest, 1, 0);
                                }

                                break;
                            // Residents keep the default 2x2 layout. Non-residents get Service
                            // Request across the top row, with Remote Unlock and Reports below it.
                            case 3: //All
                                cvManangePeople.IsVisible = true;
                                if (!isReseident)
                                {
                                    cvManangePeople.IsVisible = false;
                                    cvServicerquest.IsVisible = true;
                                    gdCardHolder.Children.Add(cvServicerquest, 0, 0);
                                    Grid.SetColumnSpan(cvServicerquest, 2);
                                    gdCardHolder.Children.Add(cvRemoteUnlock, 0, 1);
                                    gdCardHolder.Children.Add(cvReports, 1, 1);
                                }
                                break;
                        }
                    }

                }
                catch(Exception ex)
                {
                    // Logged and not rethrown, so a failure leaves the cards however far the
                    // layout got.
                    LogWriter.WriteLog(LogType.Error, "Error in method UiAccordingToSubscription", ex.Message,ex);
                }
            });
        }
        #endregion
    }
}
