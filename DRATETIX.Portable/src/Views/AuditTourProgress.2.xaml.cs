using System;

using Xamarin.Forms;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.ViewModels;

namespace DRATETIX.Portable.Views
{
	public partial class AuditTourProgress : BaseContentPage
	{
        /// <summary>
        /// Code-behind for the audit progress page; all displayed state comes from the view model
        /// bound below.
        /// </summary>
        NoTourDoor tourDoorData = null;
        BleModule bleModule;
        IBleDeviceScanner bleScanner = null;
        AuditTourInProgressViewModel viewModel;
        LockData lockData = null;
        public AuditTourProgress(BleModule bleModule, NoTourDoor ntourDoorData, IBleDeviceScanner scanner, LockData lockDta)
		{
            try
            {
                InitializeComponent();
                // No back button, so leaving the page goes through the bound cancel command rather
                // than plain navigation.
                NavigationPage.SetHasBackButton(this, false);
                this.bleModule = bleModule;
                tourDoorData = ntourDoorData;
                // View model receives this page and the same BLE module, door and lock data the
                // page stores.
                viewModel = new AuditTourInProgressViewModel(this, bleModule, tourDoorData, lockDta);
                BindingContext = viewModel;
                bleScanner = scanner;
                lockData = lockDta;
            }
            catch(Exception ex)
            {
                // Any failure here is only logged, so the page can still be shown with no binding
                // context and blank labels.
                LogWriter.WriteLog(LogType.Error, "AuditTourProgress", ex.Message, ex);
            }

        }
	}
}
