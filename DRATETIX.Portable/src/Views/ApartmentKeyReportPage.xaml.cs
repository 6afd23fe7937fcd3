/*
 * Sets up the apartment key reports page by binding it to a view model built around the page
 * itself, logging any setup failure instead of throwing it.
 */
using System;
using Xamarin.Forms;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;

namespace DRATETIX.Portable.Views
{
    public partial class ApartmentKeyReportPage : BaseContentPage
    {
        ApartmentKeyReportsViewModel viewModel;
        public ApartmentKeyReportPage()
        {
            try
            {
                InitializeComponent();
                BindingContext = viewModel = new ApartmentKeyReportsViewModel(this);
                Title = "Apartment Keys Reports";
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch(Exception exception)
            {
                // Because the exception is swallowed here, construction still completes and the
                // page may appear without its view model or title.
                LogWriter.WriteLog(LogType.Error, "ApartmentKeyReportPage", exception.Message, exception);
            }

        }
    }
}
