/*
 * View model for a PIN confirmation screen that holds six digit slots, a confirmation message, an
 * error message and flags the bound page reads. Every property setter goes through SetProperty
 * from BaseViewModel, so the bound view receives change notifications. Setting any of the first
 * four digits, or showing or hiding the sixth slot, sets IsTextChanged to true. Showing or hiding
 * the fifth slot sets IsTextChanged to the opposite of the sixth slot's current visibility, so the
 * order in which the two visibility flags are set decides the final value. The constructor does
 * not keep the page it is given.
 */
using Autofac;
using AutoMapper;
using DRATETIX.Entities;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;

namespace DRATETIX.Portable.Views
{
    public class PinConfirmationViewModel : BaseViewModel
    {
        /// <summary>
        /// The page argument is neither stored nor forwarded, because the base constructor receives
        /// null.
        /// </summary>
        public PinConfirmationViewModel(Page page) : base(null)
        {
            // The cancel button is 35 units high by default and 40 on iOS.
            this.CancelButtonHeight = 35;

            if(Device.RuntimePlatform == Device.iOS)
            {
                this.CancelButtonHeight = 40;
            }

        }

        #region Public Properties

        public double CancelButtonHeight { get; set; }

        private string confirmMessage;
        public string ConfirmMessage
        {
            get
            {
                return confirmMessage;
            }
            set
            {
                SetProperty(ref confirmMessage, value);
            }
        }

        /// <summary>
        /// Every digit slot starts as a single space character, not as an empty string.
        /// </summary>
        private string firstDigit = " ";
        public string FirstDigit
        {
            get
            {
                return firstDigit;
            }
            set
            {
                SetProperty(ref firstDigit, value);
                // IsTextChanged is set even when SetProperty finds the digit unchanged, because
                // this line runs whatever the comparison gives.
                this.IsTextChanged = true;
            }
        }

        private string secondDigit = " ";
        public string SecondDigit
        {
            get
            {
                return secondDigit;
            }
            set
            {
                SetProperty(ref secondDigit, value);
                this.IsTextChanged = true;
            }
        }

        private string thirdDigit = " ";
        public string ThirdDigit
        {
            get
            {
                return thirdDigit;
            }
            set
            {
                SetProperty(ref thirdDigit, value);
                this.IsTextChanged = true;
            }
        }

        private string fourthDigit = " ";
        public string FourthDigit
        {
            get
            {
                return fourthDigit;
            }
            set
            {
                SetProperty(ref fourthDigit, value);
                this.IsTextChanged = true;
            }
        }

        private string fifthDigit = " ";
        public string FifthDigit
        {
            get
            {
                return fifthDigit;
            }
            set
            {
                // Unlike the first four digits, the fifth and sixth setters leave IsTextChanged as
                // it is.
                SetProperty(ref fifthDigit, value);
            }
        }

        private string sixthDigit = " ";
        public string SixthDigit
        {
            get
            {
                return sixthDigit;
            }
            set
            {
                SetProperty(ref sixthDigit, value);

            }
        }

        private string errorMessage = string.Empty;
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                SetProperty(ref errorMessage, value);
            }
        }

        private bool isShowErrorMessage;
        public bool IsShowErrorMessage
        {
            get
            {
                return isShowErrorMessage;
            }
            set
            {
                SetProperty(ref isShowErrorMessage, value);
            }
        }

        /// <summary>
        /// Within this class, only the IsFifthTextVisible setter ever sets this flag back to false.
        /// </summary>
        private bool isTextChanged;
        public bool IsTextChanged
        {
            get
            {
                return isTextChanged;
            }
            set
            {
                SetProperty(ref isTextChanged, value);
            }
        }

        private bool isFifthTextVisible;
        public bool IsFifthTextVisible
        {
            get
            {
                return isFifthTextVisible;
            }
            set
            {
                SetProperty(ref isFifthTextVisible, value);
                // This reads the sixth slot's visibility at the moment the fifth is set. For
                // example, setting IsSixthTextVisible and then IsFifthTextVisible ends with
                // IsTextChanged false, while the reverse order ends with it true.
                if(IsSixthTextVisible == true)
                {
                    this.IsTextChanged = false;
                }
                else
                {
                    this.IsTextChanged = true;
                }
            }
        }

        private bool isSixthTextVisible;
        public bool IsSixthTextVisible
        {
            get
            {
                return isSixthTextVisible;
            }
            set
            {
                SetProperty(ref isSixthTextVisible, value);
                // This runs after the visibility change, so it overrides whatever the fifth-slot
                // setter last wrote.
                this.IsTextChanged = true;
            }
        }
        #endregion

    }
}
