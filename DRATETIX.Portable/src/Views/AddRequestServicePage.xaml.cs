/*
 * Sets up the page for a new service request, or for an existing one passed in: it sizes the
 * layout for new requests, binds a view model built from the request, then picks toolbar items.
 */
using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    public partial class AddRequestServicePage : BaseContentPage
    {
        private AddRequestServiceViewModel viewModel;
        public AddRequestServicePage(RequestServiceEx requestService = null)
        {

            try
            {
                this.InitializeComponent();
                // For new requests only, an App.Height of 800 gives a grid of 630 and an editor of
                // 210.
                if (requestService == null)
                {
                    mainGrd.HeightRequest = App.Height - 170;
                    custEditor.HeightRequest = mainGrd.HeightRequest / 3;
                }
                // The view model is assigned before CheckToolbar runs, because CheckToolbar reads
                // NavigateToHistoryCommand from it.
                BindingContext = viewModel = new AddRequestServiceViewModel(this,requestService);
                this.CheckToolbar(requestService);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }

            catch (Exception ex)
            {
                // Setup errors are logged, not thrown, so the page may be left partly built.
                LogWriter.WriteLog(LogType.Error, "AddRequestServicePage", ex.Message, ex);
            }

        }

        private void CheckToolbar(RequestServiceEx requestService)
        {
            // New requests get a History button; existing ones have their toolbar items removed.
            if (requestService == null)
            {
                ToolbarItems.Add(new ToolbarItem()
                {
                    Text = "History",
                    Command = viewModel.NavigateToHistoryCommand
                });
            }
            else
            {
                if (ToolbarItems.Count > 0)
                {
                    ToolbarItems.Clear();
                }
            }
        }
    }
}
