/*
 * Sets up a PIN-entry page whose view model gets the page itself, then chains three PIN fields
 * from temporary to new to confirm PIN. The confirm field runs the view model's done command.
 */
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
  
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetPinPage : BaseContentPage
    {
        public BackButtonHelper objBackButton;
        public SetPinPage()
        {
            objBackButton = new BackButtonHelper();
            var vm = new ViewModels.SetPinViewModel(this);
            BindingContext = vm;
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            // The named fields exist only after InitializeComponent, so this wiring must come
            // after it.
            this.txtTempPin.NextView = this.txtNewPin;
            this.txtNewPin.NextView = this.txtConfirmPin;
            // The temporary PIN takes six characters, while the new and confirm PINs take four.
            this.txtTempPin.TextLength = 6;
            this.txtNewPin.TextLength = 4;
            this.txtConfirmPin.TextLength = 4;
            this.txtConfirmPin.DoneCommand = vm.DoneClicked;
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                objBackButton.FireBackButtonPressed();
            }
            catch (Exception ex)
            {
                Helpers.LogWriter.WriteLog(Helpers.LogType.Error, "OnBackButtonPressed", ex.Message, ex, false);
            }

            // Returning true marks the back press handled, even when the helper throws and the
            // error is only logged.
            return true;
        }
    }
}
