/*
 * Presents one service request for viewing and hands it on for editing. The constructor copies the
 * date, id, title and description, and derives image and layout state from the ImageUrl list, of
 * which at most the first two entries are shown. The Edit command pushes AddRequestServicePage
 * with a new request built from the id, title, description and those image names; the date is not
 * passed on.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Views;

namespace DRATETIX.Portable.ViewModels
{
    public class ServiceDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// A null item leaves every property at its default, showing no images, and the edit
        /// command is still wired. For example, three URLs give FirstImageName and SecondImageName
        /// from the first two entries, ImageCount 3, IsVisible, ArrowIsVisible and ScrollEnabled
        /// true, and ScrollHeight -1.
        /// </summary>
        public ServiceDetailViewModel(BaseContentPage page, RequestServiceEx selectedItem) : base(page)
        {
            Title = "Request Details";
            if (selectedItem != null)
            {
                DateText = selectedItem.DateTime;
                RequestId = selectedItem.RequestId;
                ServiceTitle = selectedItem.Title;
                ServiceDetail = selectedItem.Description;
                FirstImageName = selectedItem.ImageUrl != null && selectedItem.ImageUrl.Count > 0 ? selectedItem.ImageUrl[0] : string.Empty;
                SecondImageName = selectedItem.ImageUrl != null && selectedItem.ImageUrl.Count > 1 ? selectedItem.ImageUrl[1] : string.Empty;
                NoOfImage = selectedItem.ImageUrl != null && selectedItem.ImageUrl.Count > 0 ? "Photo" : string.Empty;
                ImageCount = selectedItem.ImageUrl != null && selectedItem.ImageUrl.Count > 0 ? selectedItem.ImageUrl.Count : 0;
                IsVisible = selectedItem.ImageUrl != null && selectedItem.ImageUrl.Count > 0 ? true : false;
                // The arrow and scrolling are enabled only when a second image exists; a single
                // image is shown without them.
                ArrowIsVisible = selectedItem.ImageUrl != null && selectedItem.ImageUrl.Count > 1 ? true : false;
                ScrollEnabled = selectedItem.ImageUrl != null && selectedItem.ImageUrl.Count > 1 ? true : false;
                // ScrollHeight is -1 when there is at least one image and 0 when there is none.
                ScrollHeight = selectedItem.ImageUrl != null && selectedItem.ImageUrl.Count >= 1 ? -1 : 0;
            }
            EditClicked = new Command(Edit);
        }
        public string DateText
        {
            get
            {
                return dateText;
            }
            set
            {
                SetProperty(ref dateText, value);
            }
        }
        public int RequestId
        {
            get { return requestId; }
            set { SetProperty(ref requestId, value); }
        }
        public string ServiceTitle
        {
            get
            {
                return serviceTitle;
            }
            set
            {
                SetProperty(ref serviceTitle, value);
            }
        }
        public string ServiceDetail
        {
            get
            {
                return serviceDetail;
            }
            set
            {
                SetProperty(ref serviceDetail, value);
            }
        }
        public string NoOfImage
        {
            get
            {
                return noOfImage;
            }
            set
            {
                SetProperty(ref noOfImage, value);
            }
        }
        public string FirstImageName
        {
            get
            {
                return firstImageName;
            }
            set
            {
                SetProperty(ref firstImageName, value);
            }
        }
        public string SecondImageName
        {
            get
            {
                return secondImageName;
            }
            set
            {
                SetProperty(ref secondImageName, value);
            }
        }
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }
        public bool ArrowIsVisible
        {
            get { return arrowIsVisible; }
            set { SetProperty(ref arrowIsVisible, value); }
        }
        public bool ScrollEnabled
        {
            get { return scrollEnabled; }
            set { SetProperty(ref scrollEnabled, value); }
        }
        public int ScrollHeight
        {
            get { return scrollHeight; }
            set { SetProperty(ref scrollHeight, value); }
        }
        /// <summary>
        /// ImageCount is a plain auto-property that raises no change notification; Edit reads it to
        /// decide which image names to pass on.
        /// </summary>
        public int ImageCount { get; set; }
        public ICommand EditClicked { get; protected set; }

        /// <summary>
        /// Only counts of 1 or 2 produce a list, keeping display order. With 0 images, or more than
        /// two, urlList stays null and the new request carries no image list.
        /// </summary>
        async void Edit()
        {
            List<string> urlList = null;
            switch (ImageCount)
            {
                case 1:
                    urlList = new List<string> { FirstImageName };
                    break;
                case 2:
                    urlList = new List<string> { FirstImageName, SecondImageName };
                    break;
            }
            await Application.Current.MainPage.Navigation.PushAsync(new AddRequestServicePage(new RequestServiceEx
            {
                RequestId = this.RequestId,
                Description = this.ServiceDetail,
                Title = this.ServiceTitle,
                ImageUrl = urlList
            }));
        }

        string dateText;
        int requestId;
        string serviceTitle;
        string serviceDetail;
        string noOfImage;
        string firstImageName;
        string secondImageName;
        bool isVisible;
        bool arrowIsVisible;
        bool scrollEnabled;
        int scrollHeight;
    }
}
