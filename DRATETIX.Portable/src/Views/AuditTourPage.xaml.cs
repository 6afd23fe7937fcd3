/*
 * Code-behind for a list page whose view model is built with a reference to the page and serves as
 * its binding context. Tapping a row header passes that row's NoTourDoor to the view model, then
 * rebinds the list to the view model's NoTourDoors; each handler logs exceptions instead of
 * rethrowing.
 */
using System;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DRATETIX.Portable;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuditTourPage : BaseContentPage
    {
        private AuditTourViewModel viewModel;

        public AuditTourPage()
        {
            try
            {
                InitializeComponent();

                viewModel = new AuditTourViewModel(this);
                BindingContext = viewModel;
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception ex)
            {
				LogWriter.WriteLog(LogType.Error, "AuditToruPage", ex.Message, ex);
            }
        }
        
        void ViewCell_Tapped (object sender, EventArgs e)
        {
            try
            {
                var viewCell = (ViewCell)sender;

                // Each tap sets the cell content's background to white; a sender that is not a
                // ViewCell throws and is only logged.
                viewCell.View.BackgroundColor = Color.White;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "ViewCell_Tapped", ex.Message, ex);
            }
        }

        void Handle_Tapped (object sender, System.EventArgs e)
        {
            try
            {
                var gridCell = (Grid)sender;
                // The as-cast gives null when the grid's context is not a NoTourDoor, and that
                // null is passed on unchanged.
                var tourDoor = gridCell.BindingContext as NoTourDoor;
                viewModel.CellHeaderTapped (tourDoor);
                RefreshListView (viewModel.NoTourDoors);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "Handle_Tapped", ex.Message, ex);
            }
        }

		public void RefreshListView(object source)
		{
            try
            {
                // Clearing ItemsSource first drops the current items, so rebinding to the same
                // collection instance still repopulates the list.
                NoTourList.ItemsSource = null;
                // A binding with only a Source and no path binds ItemsSource to the source object
                // itself.
                NoTourList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding { Source = source });
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "RefreshListView", ex.Message, ex);
            }
		}
    }
}
