/*
 * Lets a resident pick a door from a list and confirm the unlock with a fingerprint or a PIN. A
 * tap checks connectivity, stores the door on the view model, then shows either a fingerprint
 * popup (Android with biometric hardware) or a PIN confirmation popup (no hardware). The
 * fingerprint service raises OnPinPage to switch to PIN entry. That handler is attached only while
 * the page is visible. The page passes itself to its view model and forwards location changes to
 * it.
 */
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;

namespace DRATETIX.Portable.Views
{
    public partial class ResidentUnlockDoorsPage : BaseContentPage
    {
        ResidentUnlockDoorsViewModel residentUnlockDoorsViewModel;
        /// <summary>
        /// Set on each door tap and null until the first one; the PIN fallback needs it to detach
        /// the popup's status listener.
        /// </summary>
        FingerPrintPopupPage fingerPrintPopup;
        /// <summary>
        /// Resolved through DependencyService, so it is null when no platform implementation is
        /// registered; OnAppearing and OnDisappearing check for that.
        /// </summary>
        IFingerPrintInfo fingerPrintInfo;
        public ResidentUnlockDoors door;
        public ResidentUnlockDoorsPage()
        {
            try
            {
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                InitializeComponent();
                fingerPrintInfo = DependencyService.Get<IFingerPrintInfo>();
                // The subscription is made while the page is shown and removed when it is hidden.
                BindingContext = residentUnlockDoorsViewModel = new ResidentUnlockDoorsViewModel(this);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    searchCommunity.WidthRequest = 300;
                }
            }
            catch (Exception e)
            {
                // Construction errors are logged, not rethrown, so the page is still created even
                // if setup stopped partway.
                LogWriter.WriteLog(LogType.Error, nameof(ResidentUnlockDoorsPage), e.Message, e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (fingerPrintInfo != null)
            {
                // Removing before adding keeps a single subscription if OnAppearing runs twice
                // without OnDisappearing; removing a handler that is not attached has no effect.
                fingerPrintInfo.OnPinPage -= FingerPrintInfo_OnPinPage;
                fingerPrintInfo.OnPinPage += FingerPrintInfo_OnPinPage;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (fingerPrintInfo != null)
            {
                fingerPrintInfo.OnPinPage -= FingerPrintInfo_OnPinPage;
            }
        }

        private async Task FingerPrintInfo_OnPinPage()
        {
            // Both values are set only in the tap handler, so this does nothing until a door has
            // been tapped.
            if(residentUnlockDoorsViewModel.residentUnlockDoorsItem!= null && fingerPrintPopup != null)
            {
                fingerPrintInfo.OnFingerPrintStatus -= fingerPrintPopup.FingerPrintInfo_OnFingerPrintStatus; //When user attemps three times biometric is not succeed then have to remove finger printpopup event listners, if not which will give null reference exception
                // The PIN page confirms the same door that was stored on the view model when it
                // was tapped.
                await PopupNavigation.PushAsync(new PinConfirmationPage(residentUnlockDoorsViewModel.residentUnlockDoorsItem));
            }
        }

        private async void DoorsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // When offline, an alert is shown and the tap stops before any door is selected or
                // any popup is pushed.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok); });
                    return;
                }

                ResidentUnlockDoors tapedItem = e.Item as ResidentUnlockDoors;

                if (tapedItem == null)
                {
                    return;
                }
                // Stored so the PIN fallback in FingerPrintInfo_OnPinPage knows which door to
                // confirm.
                residentUnlockDoorsViewModel.residentUnlockDoorsItem = tapedItem;
                bool isHardwareExists = fingerPrintInfo.CheckHardwareExists();
                // Built even when it will not be pushed, so the PIN fallback can still detach its
                // listener.
                fingerPrintPopup = new FingerPrintPopupPage(tapedItem, fingerPrintInfo);
                // Android with hardware shows the fingerprint popup, and no hardware on any
                // platform shows the PIN page. iOS with hardware pushes neither popup here.
                if (isHardwareExists && Device.RuntimePlatform == Device.Android)
                {
                    // There is no display api support for iOS. So display status based on pin
                    await PopupNavigation.PushAsync(fingerPrintPopup);
                }
                else if (!isHardwareExists)
                {
                    // Open popups are cleared first, so the PIN page is the only popup on the
                    // stack.
                    if (PopupNavigation.PopupStack.Count > 0)
                    {
                        await PopupNavigation.PopAllAsync();
                    }
                    await PopupNavigation.PushAsync(new PinConfirmationPage(tapedItem));
                }
                (sender as ListView).SelectedItem = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(DoorsListView_ItemTapped), "Error occurred on my visitor list view item tapped", ex);
            }
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;
        } 
        /// <summary>
        /// Forwards to the view model; any error is logged and not passed back to the caller.
        /// </summary>
        public void FetchLocationChange()
        {
            try
            {
                residentUnlockDoorsViewModel.FetchLocationChange();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(FetchLocationChange), "Error occurred on fetching location change", ex);
            }
        }
    }
}
