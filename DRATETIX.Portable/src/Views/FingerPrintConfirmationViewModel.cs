/*
 * Holds the confirmation text, error state and icon name for a fingerprint confirmation screen,
 * and every setter passes through the base class SetProperty.
 */
using DRATETIX.Portable.ViewModels;
using System.Runtime.CompilerServices;

namespace DRATETIX.Portable.Views
{
    public class FingerPrintConfirmationViewModel : BaseViewModel
    {
        private string confirmMessage;
        private bool isShowErrorMessage;
        /// <summary>
        /// Starts as an empty string rather than null, while confirmMessage stays null until it is
        /// assigned.
        /// </summary>
        private string errorMessage = string.Empty;
        /// <summary>
        /// Default icon file name, kept until FingerPrintIcon is given another value.
        /// </summary>
        private string fingerPrintIcon = "ic_fingerscanner.png";

        public FingerPrintConfirmationViewModel()
            : base()
        {

        }
        public string ConfirmMessage
        {
            get { return confirmMessage; }
            set { SetProperty(ref confirmMessage, value); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set 
            {
                SetProperty(ref errorMessage, value); 
            }
        }

        /// <summary>
        /// Starts false and is set apart from ErrorMessage, so the text and its visibility change
        /// independently.
        /// </summary>
        public bool IsShowErrorMessage
        {
            get { return isShowErrorMessage; }
            set 
            {
                SetProperty(ref isShowErrorMessage, value); 
            }
        }

        public string FingerPrintIcon
        {
            get { return fingerPrintIcon; }
            set
            {
                SetProperty(ref fingerPrintIcon, value);
            }
        }

    }
}
