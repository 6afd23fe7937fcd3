/*
 * Shows one resident's details: the id-taking constructor creates a view model, binds the page to
 * its Resident, and logs any setup failure instead of throwing, which can leave the page without a
 * binding context.
 */
using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResidentDetailPage : BaseContentPage
    {
        private ResidentDetailViewModel vm;

        public ResidentDetailPage()
        {
            InitializeComponent();
            // An empty title here removes the back-button text on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        public ResidentDetailPage(string ResidentId)
        {
            InitializeComponent();
            try
            {
                vm = new ResidentDetailViewModel(this, ResidentId);
                BindingContext = vm.Resident;
                Title = "View Resident";
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ResidentDetailPage", ex.Message, ex, false);
            }
        }
    }
}
