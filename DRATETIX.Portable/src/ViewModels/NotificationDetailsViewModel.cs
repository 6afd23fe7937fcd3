/*
 * Holds one notification's date, subject and body for a details page. The constructor copies them
 * from a NotificationHistory, and each property raises a change notification through SetProperty
 * so bound views update.
 */
using Xamarin.Forms;
using DRATETIX.Entities;
using Autofac;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Services.Contracts;
using Acr.UserDialogs;
using DRATETIX.Portable.Helpers;
using DRATETIX.Entities.Response;

namespace DRATETIX.Portable.ViewModels
{
    public class NotificationDetailsViewModel : BaseViewModel
    {
        #region Declaration 

        private string notificationDate;
        private int notificationId;
        private string subject;
        public string body;

        #endregion

        #region Constructor

        /// <summary>
        /// The notificationDetails argument is dereferenced right away, so it must not be null.
        /// Only date, subject and body are copied, so NotificationId keeps its default of 0 unless
        /// it is set later.
        /// </summary>
        public NotificationDetailsViewModel(Views.BaseContentPage page, NotificationHistory notificationDetails) : base(page)
        {
            Title = "Notification History";
            NotificationDate = notificationDetails.NotificationDate;
            Subject = notificationDetails.Subject;
            Body = notificationDetails.Body;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The date stays the string it was given, with no parsing or formatting.
        /// </summary>
        public string NotificationDate
        {
            get => notificationDate;
            set => SetProperty(ref notificationDate, value, nameof(NotificationDate));
        }
        public int NotificationId
        {
            get => notificationId;
            set => SetProperty(ref notificationId, value, nameof(NotificationId));
        }
        public string Subject
        {
            get => subject;
            set => SetProperty(ref subject, value, nameof(Subject));
        }
        public string Body
        {
            get => body;
            set => SetProperty(ref body, value, nameof(Body));
        }

        #endregion
    }
}
