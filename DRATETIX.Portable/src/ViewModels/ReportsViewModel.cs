using System;
using System.Windows.Input;
using DRATETIX.Portable.Extensions;
using DRATETIX.Portable.Views;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{

    /// <summary>
    /// Class responsible for providing Binding context for view.
    /// </summary>
   public class ReportsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for IsGlimpseVisible. It stays false unless app data exists when the view
        /// model is built.
        /// </summary>
        bool isGlimpseVisible;
        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="page">Page for which this view model should be bind.</param>
        public ReportsViewModel(BaseContentPage page) : base(page)
        {

            Title = "Reports";
            // App.appData may still be null here, for example before stored data has loaded. In
            // that case the Glimpse entry stays hidden.
            if (App.appData != null)
            {
                IsGlimpseVisible = App.appData.IsGlimpsePermission;
            }
            ReportGridRowSpacing = 10;
            // iOS gets tighter row spacing, 1 instead of 10. The value is set only in the
            // constructor and raises no change notification.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ReportGridRowSpacing = 1;
            }
        }

        public string ArrowIcon => "DRATETIX.Portable.Images.ic_arrow.svg";
        public string ARText => "See access activity for your\napartment";
        public string AKText => "Review list of active keys associated\nwith your apartment";
        public string GText => "Glimpse";

        public bool IsGlimpseVisible
        {
            get => isGlimpseVisible;
            set
            {
                // The extra OnPropertyChanged below raises a second notification even when
                // SetProperty found the value unchanged.
                SetProperty(ref isGlimpseVisible, value);
                this.OnPropertyChanged(nameof(IsGlimpseVisible));
            }
        }

        public double ReportGridRowSpacing { get; set; }
        /// <summary>
        /// Command responsible for operations of showing Glimpse Page
        /// </summary>
        public ICommand GCommand
        {
            get
            {
                // Each read of the getter builds a new BlockingCommand. Bindings keep whichever
                // instance they read first.
                return new BlockingCommand(this, async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new GlimpsePage());
                });
            }
        }
        /// <summary>
        /// Command responsible for operations of showing Apartment Key Page.
        /// </summary>
        public ICommand ApartmentKeyCommand
        {
            get
            {
                return new BlockingCommand(this, async () =>
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new ApartmentKeyReportPage());
                });
            }
        }
    }
}
