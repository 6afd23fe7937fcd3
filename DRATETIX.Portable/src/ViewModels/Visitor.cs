/*
 * Holds the bindable state of one visitor entry on an edit form. The first name, last name and
 * mobile setters each work out a validation message from the incoming value and store the value
 * even when it is invalid. Each message is therefore null until its setter first runs, empty when
 * valid, and user-facing text otherwise. The remaining properties wrap fields through SetProperty,
 * which raises change notifications for display flags, images and the temporary id. The required
 * flags and IsShowValidation are independent of the messages and are set from outside.
 */
using System;
using Xamarin.Forms;
using DRATETIX.Portable.Views;
using System.Net.Http;
using Newtonsoft.Json;
using DRATETIX.Portable.Extensions;
using DRATETIX.Entities;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Common;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using Plugin.Connectivity;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using Acr.UserDialogs;
using Autofac;
using System.Text.RegularExpressions;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Bindable state for one visitor on the edit form; the name and mobile setters update their
    /// validation messages as the value changes, before the new value is stored and raised.
    /// </summary>
    public class Visitor : BaseViewModel
    {
        #region Declarations

        /// <summary>
        /// These fields are public, so code that writes them directly skips SetProperty and bound
        /// views are not notified.
        /// </summary>
        public string arrowDirectionImageSource;
        public bool isHeaderArrowVisible;
        public string firstName;
        private string lastName;
        private string mobileNumber;
        public bool isShowValidation;
        public bool isVisitorVisible;
        /// <summary>
        /// Stays Guid.Empty until assigned through TempVisitorId or the field.
        /// </summary>
        public Guid tempvisitorId;
        private bool isShowDeleteImage;
        /// <summary>
        /// Read by the view; no setter here clears it except through a later MobileNumber
        /// assignment.
        /// </summary>
        private string mobileValidationMessage;
        private string firstNameValidationMessage;
        private string lastNameValidationMessage;
        /// <summary>
        /// None of these flags is read by the name or mobile setters, so a message is produced
        /// whether or not the field is marked required.
        /// </summary>
        private bool isFirstNameRequired;
        private bool isLastNameRequired;
        private bool isMobileNumberRequired;

        #endregion

        #region Constructor

        /// <summary>
        /// Passes no page to the base view model, so this instance is a data holder and does not
        /// react to page appearing.
        /// </summary>
        public Visitor() : base(null)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// A plain auto-property with no change notification, unlike the wrapped properties below.
        /// </summary>
        public int VisitorId { get; set; }

        /// <summary>
        /// Returns the same embedded resource path on every read; it has no setter and never raises
        /// a change.
        /// </summary>
        public string DeleteImageSource
        {
            get
            {
                return "DRATETIX.Portable.Images.ic_delete.svg";
            }
        }

        public string ArrowDirectionImageSource
        {
            get
            {
                return arrowDirectionImageSource;
            }
            set
            {
                SetProperty(ref arrowDirectionImageSource, value);
            }
        }

        public bool IsHeaderArrowVisible
        {
            get
            {
                return isHeaderArrowVisible;
            }
            set
            {
                SetProperty(ref isHeaderArrowVisible, value);
            }
        }

        /// <summary>
        /// Has no backing field or notification, so it must be set before the view binds to it.
        /// </summary>
        public ImageSource HeaderImageSource { get; set; }

        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                // The value is trimmed before the check, so a null value throws here rather than
                // counting as empty; a string of spaces sets the message.
                if (string.IsNullOrWhiteSpace(value.Trim()))
                {
                    FirstNameValidationMessage = "Please enter a first name.";

                }
                else
                {
                    FirstNameValidationMessage = string.Empty;
                }
                // The message is set before the value, so any binding on the value sees the
                // current message.
                SetProperty(ref firstName, value);
            }
        }

        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                // Same rule as the first name: spaces only set the message, null throws on Trim.
                if (string.IsNullOrWhiteSpace(value.Trim()))
                {
                    LastNameValidationMessage = "Please enter a last name.";

                }
                else
                {
                    LastNameValidationMessage = string.Empty;
                }
                SetProperty(ref lastName, value);
            }
        }

        public string MobileNumber
        {
            get
            {
                return mobileNumber;
            }
            set
            {
                // Checks run in order: empty or spaces first, then format. A null value throws on
                // Trim before any message is set.
                if (string.IsNullOrWhiteSpace(value.Trim()))
                {
                    MobileValidationMessage = "Please enter a mobile number.";
                }
                else if (!(Regex.Match(value.Trim(), @"^\d{10}$").Success))
                {
                    MobileValidationMessage = "Please enter a valid mobile number.";
                }
                else
                {
                    MobileValidationMessage = string.Empty;

                }
                // The value is stored even when invalid; only the message records the failure.
                SetProperty(ref mobileNumber, value);
            }
        }

        /// <summary>
        /// Only flips visibility; the validation messages are kept up to date whether or not this
        /// is true.
        /// </summary>
        public bool IsShowValidation
        {
            get
            {
                return isShowValidation;
            }
            set
            {
                SetProperty(ref isShowValidation, value);
            }
        }

        public bool IsVisitorVisible
        {
            get
            {
                return isVisitorVisible;
            }
            set
            {
                SetProperty(ref isVisitorVisible, value);
            }
        }

        public Guid TempVisitorId
        {
            get
            {
                return tempvisitorId;
            }
            set
            {
                SetProperty(ref tempvisitorId, value);
            }
        }

        /// <summary>
        /// Set from outside to show or hide the delete icon whose path comes from
        /// DeleteImageSource.
        /// </summary>
        public bool IsShowDeleteImage
        {
            get
            {
                return isShowDeleteImage;
            }
            set
            {
                SetProperty(ref isShowDeleteImage, value);
            }
        }

        /// <summary>
        /// Assigned only by the MobileNumber setter or from outside; setting it directly does not
        /// change the stored number.
        /// </summary>
        public string MobileValidationMessage
        {
            get
            {
                return mobileValidationMessage;
            }
            set
            {
                SetProperty(ref mobileValidationMessage, value);
            }
        }

        public string FirstNameValidationMessage
        {
            get
            {
                return firstNameValidationMessage;
            }
            set
            {
                SetProperty(ref firstNameValidationMessage, value);
            }
        }

        public string LastNameValidationMessage
        {
            get
            {
                return lastNameValidationMessage;
            }
            set
            {
                SetProperty(ref lastNameValidationMessage, value);
            }
        }

        public bool IsFirstNameRequired
        {
            get
            {
                return isFirstNameRequired;
            }
            set
            {
                SetProperty(ref isFirstNameRequired, value);
            }
        }

        public bool IsLastNameRequired
        {
            get
            {
                return isLastNameRequired;
            }
            set
            {
                SetProperty(ref isLastNameRequired, value);
            }
        }

        /// <summary>
        /// Holds only the flag; MobileNumber produces its empty-number message whether or not this
        /// is true.
        /// </summary>
        public bool IsMobileNumberRequired
        {
            get
            {
                return isMobileNumberRequired;
            }
            set
            {
                SetProperty(ref isMobileNumberRequired, value);
            }
        }
        #endregion
    }
}
