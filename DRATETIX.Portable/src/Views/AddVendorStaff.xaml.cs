/*
 * Code-behind for the page that adds vendor staff: the constructor builds a VendorStaffViewModel
 * around the page, binds it, sets both date pickers to today and fixes layout margins. Each time
 * the page appears, it copies the selection held by the view model's multiPage onto the
 * AccessProfilePermission items by Id. Exceptions in both paths are logged and swallowed rather
 * than rethrown.
 */
using System;
using System.Collections.Generic;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using DRATETIX.Portable.Models;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddVendorStaff : BaseContentPage
    {
        private VendorStaffViewModel viewModel;
        public AddVendorStaff()
        {
            try
            {
                InitializeComponent();
                viewModel = new VendorStaffViewModel(this);
                this.BindingContext = viewModel;
                // Both pickers start on today's date with the time part dropped, so the range
                // begins as a single day.
                StartDate.Date = DateTime.Now.Date;
                EndDate.Date = DateTime.Now.Date;
                this.TopStackLayout.Margin = new Thickness(25, 10, 25, 0);
                this.ContentStackLayout.Margin = new Thickness(10, 10, 10, 10);
                this.LabelVehicleCredential.Margin = new Thickness(0, 10, 0, 0);
                NavigationPage.SetBackButtonTitle(this,string.Empty);
            }
            catch (Exception ex)
            {
                // Any step after the one that threw is skipped, so the page may open partly set
                // up.
                LogWriter.WriteLog(LogType.Error, "AddVendorStaff", ex.Message, ex, false);
            }

        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            try
            {
                // With no multiPage, appearing changes nothing.
                if(viewModel.multiPage != null)
                {
                    List<AccessPermission> ObjSelect = viewModel.multiPage.GetSelection();
                    if(viewModel.AccessProfilePermission != null)
                    {
                        foreach (AccessPermission objaccessPermission in viewModel.AccessProfilePermission)
                        {
                            // Matching is by Id, not by reference: if the selection holds Ids 3
                            // and 7, only items with those Ids become selected and every other
                            // item is cleared.
                            if (ObjSelect.Exists(x => x.Id == objaccessPermission.Id))
                            {
                                objaccessPermission.IsSelected = true;
                            }
                            else
                            {
                                objaccessPermission.IsSelected = false;
                            }
                        }
                    }
                    // The list is assigned back to the same property, so its setter runs again
                    // even though the reference is unchanged.
                    viewModel.AccessProfilePermission = viewModel.AccessProfilePermission;
                }
            }
            catch (Exception ex)
            {

                LogWriter.WriteLog(LogType.Error, "ContentPage_Appearing", ex.Message, ex, false);
            }
        }
    }
}
