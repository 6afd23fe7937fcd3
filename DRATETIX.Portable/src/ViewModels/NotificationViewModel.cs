/*
 * Loads the notification history whenever the list page appears, using an INotificationList
 * service taken from the Autofac container. The call runs on a background task. It checks
 * connectivity, shows a loading dialog around the fetch, sorts the results newest first, caches
 * them in App.NotificationHistoryList and storage, and resets the saved badge count to zero. A
 * main-thread step then trims the list and sets InfoText. Any exception is logged and shown as "No
 * records found.".
 */
using System;
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Services.Contracts;
using System.Collections.ObjectModel;
using DRATETIX.Entities;
using System.Linq;
using DRATETIX.Portable.Models;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace DRATETIX.Portable.ViewModels
{
    public class NotificationViewModel : BaseViewModel
    {
        #region Declarations

        /// <summary>
        /// Resolved once in the constructor and reused for every load.
        /// </summary>
        private readonly INotificationList NotificationManager;
        private string infoText;
        ObservableCollection<NotificationHistory> notificationList;

        #endregion

        #region Constructor

        public NotificationViewModel(Views.BaseContentPage page) : base(page)
        {
            NotificationManager = App.ApplicationContainer.Resolve<INotificationList>();
        }
        #endregion

        #region Overridden Method

        protected override void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            base.CurrentPageOnAppearing(sender, eventArgs);
           
            // The page event is not held up by the network call. Every UI change inside
            // LoadNotificationHistory is sent back through Device.BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                await LoadNotificationHistory();
            });
        }

        #endregion
        private async Task LoadNotificationHistory()
        {
            try
            {
                // When offline it returns without showing a dialog, so the previous list and
                // InfoText stay as they were.
                if (!(await Utilities.IsConnected()))
                    return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.None);
                });

                ServiceResponse<NotificationHistoryResponse> notificationHistory = await NotificationManager.GetNotificationList(null);
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.HideLoading();
                });

                // The loading dialog is hidden before these early returns.
                if (notificationHistory == null || !notificationHistory.IsSuccess)
                    return;
                if (!DRATETIX.Portable.Helpers.Utilities.GenericUtilities<NotificationHistoryResponse>.IsValidToken(notificationHistory))
                    return;

                if (notificationHistory.Data == null)
                    return;

                // An empty result leaves NotificationList unchanged, but control still reaches the
                // badge reset below.
                if (notificationHistory.Data.NotificationHistoryList.Count > 0)
                {

                    // The sort compares NotificationDate as a string, not as a parsed date.
                    NotificationList = new ObservableCollection<NotificationHistory>(notificationHistory.Data.NotificationHistoryList.OrderByDescending(x => x.NotificationDate).ToList());

                    if (NotificationList != null)
                    {
                        // The sorted copy is kept on App and written to storage under
                        // "NotificationHistoryDetails".
                        App.NotificationHistoryList = NotificationList.ToList();
                        await StorageHelper.Write(App.NotificationHistoryList, "NotificationHistoryDetails");
                    }
                    else
                    {
                        NotificationList = new ObservableCollection<NotificationHistory>(App.NotificationHistoryList?.OrderByDescending(x => x.NotificationDate).ToList());
                    }
                }
                // This runs on every successful response that has data, so opening the page clears
                // the unread badge.
                App.appData.NotificationCount = 0;
                await Helpers.StorageHelper.Write(App.appData, AppConstant.NotificationBadge);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (NotificationList != null && NotificationList.Count() != 0)
                    {
                        // The newest entry sets the reference point for the 30-day window below.
                        NotificationHistory newestNotification = NotificationList.OrderByDescending(a => a.NotificationDate).ToList().First();
                        DateTime StartDate = Convert.ToDateTime(newestNotification.NotificationDate);
                        DateTime EndDate = StartDate.AddDays(30);
                        // Over 200 items keeps only the newest 200, and the date filter is then
                        // skipped. Otherwise the filter applies once now is at least 30 days past
                        // the newest entry. For example, if the newest entry is day 0 and today is
                        // day 35, only items dated day -30 or later remain.
                        if (notificationList.Count > 200)
                        {
                            NotificationList = new ObservableCollection<NotificationHistory>(notificationList.OrderByDescending(x => x.NotificationDate).ToList().Take(200).ToList());
                        }
                        else if (DateTime.Now >= EndDate)
                        {
                            NotificationList = new ObservableCollection<NotificationHistory>(NotificationList.OrderByDescending(x => x.NotificationDate).ToList().Where(s => DateTime.Parse(s.NotificationDate) >= StartDate.AddDays(-30)).ToList());
                        }
                        // The count shown is taken after any trimming.
                        InfoText = "Notifications ( " + notificationList.Count + " )";
                    }
                    else if (NotificationList == null || NotificationList.Count == 0)
                    {
                        InfoText = "No records found. ";
                    }
                });
            }
            catch (Exception ex)
            {
                // The dialog may still be open if the exception came before the first HideLoading
                // call.
                UserDialogs.Instance.HideLoading();
                InfoText = "No records found. ";
                LogWriter.WriteLog(LogType.Error, "LoadNotificationHistory", "Error while loading Notification history", ex);
            }
        }

        #region Properties

        public string InfoText
        {
            get => infoText;
            set => SetProperty(ref infoText, value, nameof(InfoText));
        }

        public ObservableCollection<NotificationHistory> NotificationList
        {
            get => notificationList;
            set => SetProperty(ref notificationList, value, nameof(NotificationList));
        }

        #endregion
    }
}
