/*
 * Builds the fitness center page and binds it to a view model built from the given glimpse data.
 * Any exception during setup is logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FitnessCenterPage : BaseContentPage
    {
		public FitnessCenterPage(List<GlimpseInfo> glimpseData)
        {
			try
			{
				InitializeComponent();
				// The view model receives this page as well as the data.
				this.BindingContext = new FitnessCenterViewModel(this, glimpseData);
				// Pages pushed on top of this one show a back button with no title text.
				NavigationPage.SetBackButtonTitle(this, string.Empty);
			}
			catch (Exception e)
			{
				LogWriter.WriteLog(LogType.Error, "FitnessCenterPage", e.Message, e, false);
			}
        }
    }
}
