/*
 * Builds the people-management page, binds it to a view model that receives the page itself, and
 * logs construction errors instead of throwing.
 */
using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;

namespace DRATETIX.Portable.Views
{
	public partial class ManagePeoplePage : BaseContentPage
	{
		public ManagePeoplePage()
		{
			try
			{
				InitializeComponent();
				BindingContext = new ManagePeopleViewModel(this);
				NavigationPage.SetBackButtonTitle(this, string.Empty);
			}
			catch (Exception ex)
			{
				// An error skips the remaining steps, so the page may be left without its view
				// model.
				LogWriter.WriteLog(LogType.Error, "ManagePeoplePage", ex.Message, ex, false);
			}
		}
	}
}
