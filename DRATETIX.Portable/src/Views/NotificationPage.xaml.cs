/*
 * Lists notification history, with a view model given this page as its binding context, and opens
 * a details page for the tapped entry.
 */
using DRATETIX.Entities;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Plugin.Connectivity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : BaseContentPage
    {
        NotificationViewModel viewModel;

        public NotificationPage()
        {
            InitializeComponent();
            // The field and the binding context hold the same instance.
            BindingContext = viewModel = new NotificationViewModel(this);
            Title = "Notifications";
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            try
            {
                listNotification.ItemSelected += async (sender, e) =>
                {
                    // Clearing the selection after navigation raises ItemSelected again with a
                    // null item, which returns here.
                    if (e.SelectedItem == null)
                    {
                        return;
                    }
                    NotificationHistory item = e.SelectedItem as NotificationHistory;
                    // Selection is cleared only after the push finishes, so the same entry can be
                    // tapped again.
                    await Application.Current.MainPage.Navigation.PushAsync(new NotificationDetailsPage(item));
                    //Deselect Item
                    ((ListView)sender).SelectedItem = null;
                };
            }
            catch (Exception ex)
            {
                // The try covers only subscribing the handler, since the handler body runs later.
                LogWriter.WriteLog(LogType.Error, nameof(NotificationPage), ex.Message, ex, false);
            }
        }
    }
}
