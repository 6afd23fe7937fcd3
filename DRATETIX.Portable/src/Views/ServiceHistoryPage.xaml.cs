/*
 * Lists the user's service requests, opens a detail page for a tapped request and deletes a
 * request after confirmation. The constructor creates the view model with this page and makes it
 * the binding context. It then wires list selection to push a ServiceDetailPage. OnDelete asks the
 * user to confirm and then passes the request to the view model; errors are logged.
 */
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Renderers;
using DRATETIX.Portable.ValueConverters;
using DRATETIX.Portable.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceHistoryPage : BaseContentPage
    {
        #region Private Variable
        /// <summary>
        /// Same instance as BindingContext, kept so OnDelete can call DeleteServiceHistory on it.
        /// </summary>
        private ServiceHistoryViewModel viewModel;
        #endregion
        #region Constructor
        public ServiceHistoryPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new ServiceHistoryViewModel(this);
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            try
            {
                lstServiceHistory.ItemSelected += async (sender, e) =>
                {
                    // Setting SelectedItem to null below raises ItemSelected again with a null
                    // item; returning here stops that second event from navigating.
                    if (e.SelectedItem == null)
                    {
                        return;
                    }
                    RequestServiceEx request = e.SelectedItem as RequestServiceEx;
                    await Application.Current.MainPage.Navigation.PushAsync(new ServiceDetailPage(request), true);
                    // Clearing the selection after navigation lets the same row be tapped again.
                    lstServiceHistory.SelectedItem = null;
                };
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(ServiceHistoryPage), ex.Message, ex);
            }
        }
        #endregion

        #region Public Methods
        public async void OnDelete(object sender, EventArgs e)
        {
            try
            {
                // Expects a MenuItem whose CommandParameter is the row's RequestServiceEx; any
                // other sender makes a cast throw, which is logged below.
                var menuItem = ((MenuItem)sender);
                var requestService = (RequestServiceEx)menuItem.CommandParameter;
                Boolean confirmResult = await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, string.Format("Are you sure you want to delete {0} from your service request list ? ", requestService.Title), ConstantMessages.Yes, ConstantMessages.No);
                // Declining leaves the list unchanged.
                if (confirmResult)
                {
                    viewModel.DeleteServiceHistory(requestService);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(OnDelete), "Error occurred on delete service history", ex);
            }
        }
        #endregion
    }

    
}
