/*
 * Builds the page from its compiled XAML and binds it to a view model, logging any construction
 * failure instead of letting it escape.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    using Helpers;
    using ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GlimpsePage : BaseContentPage
    {
        public GlimpsePage()
        {
            try
            {
                InitializeComponent();

                BindingContext = new GlimpseViewModel(this);
                // An empty title leaves the back button on pages pushed above this one without
                // text.
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception ex)
            {
                // Since the exception is swallowed, a failure can still yield a page with no
                // binding context.
                LogWriter.WriteLog(LogType.Error, nameof(GlimpsePage), ex.Message, ex, false);
            }
        }
    }
}
