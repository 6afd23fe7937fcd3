/*
 * Shows the details of a service request through a view model built from the passed item, and
 * flips an arrow image as its horizontal image strip scrolls.
 */
using System;
using Xamarin.Forms;

using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Helpers;

namespace DRATETIX.Portable.Views
{
    public partial class ServiceDetailPage : BaseContentPage
    {
        public ServiceDetailPage(RequestServiceEx item = null)
        {
            // Set before InitializeComponent so that the XAML bindings resolve against this view
            // model.
            BindingContext = new ServiceDetailViewModel(this,item);
            InitializeComponent();
           
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override void OnAppearing()
        {
            try
            {
                imageScrollView.Scrolled += (sender, e) => { onScrolled(); };
                if (firstImage.IsLoading)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        firstImage.LoadingPlaceholder = "Spinner.svg";

                    });
                }
            }
            catch(Exception ex)
            {
                // Errors are logged and not rethrown.
                LogWriter.WriteLog(LogType.Error, "OnAppearing", ex.Message, ex, false);
            }
        }
        void onScrolled()
        {
            // At ScrollX 20 or more the arrow is mirrored to 180; below that, e.g. at 5, it goes
            // back to 360, which shows it unflipped.
            if (imageScrollView.ScrollX >= 20)
            {
                RightArrow.RotationY = 180;
            }
            else if (imageScrollView.ScrollX <= 20)
            {
                RightArrow.RotationY = 360;
            }
        }
    }
}
