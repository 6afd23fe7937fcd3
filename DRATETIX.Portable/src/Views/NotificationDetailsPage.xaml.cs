/*
 * Shows one notification history entry through a view model built from the page and that entry;
 * construction errors are logged rather than thrown.
 */
#region Namespaces

using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Entities;
using Xamarin.Forms;

#endregion

namespace DRATETIX.Portable.Views
{
    public partial class NotificationDetailsPage : BaseContentPage
    {
        private NotificationDetailsViewModel viewModel;

        #region --- Constructor ---

        public NotificationDetailsPage(NotificationHistory item = null)
        {
            InitializeComponent();
            try
            {
                // If this throws, the title and back-button settings are skipped, yet the page
                // still opens.
                BindingContext = viewModel = new NotificationDetailsViewModel(this, item);
                Title = "Notifications";
                // Empty text leaves only the arrow on pages pushed from here.
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception e)
            {
                LogWriter.WriteLog(LogType.Error, "NotificationDetailsPage", e.Message, e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        #endregion
    }
}
