/*
 * Sets up a page for adding or editing a guest. The constructor creates a view model from this
 * page and an optional guest, binds it, and chains the entries through NextView, with the phone
 * entry's TextLength set to 10. When an entry loses focus, a non-empty email that fails the view
 * model's check gets the invalid-email message.
 */
using DRATETIX.Portable.ViewModels;
using System;
using DRATETIX.Entities;
using DRATETIX.Portable.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    /// <summary>
    /// AddFriendsFamilyPage (Page Model)
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddFriendsFamilyPage : BaseContentPage
    {
        #region Fields
        /// <summary>
        /// Set only in the constructor and read by Entry_Unfocused.
        /// </summary>
        AddFriendsFamilyViewModel addFriendsFamilyViewModel;
        #endregion

        #region Constructor

        /// <summary>
        /// AddFriendsFamilyPage Initial Method
        /// </summary>
        /// <param name="guestInformation">Pass Guest Information for Edit</param>
        public AddFriendsFamilyPage(GuestInformation guestInformation = null)
        {
            // Any setup failure is logged and swallowed, so the page can still appear unbound or
            // with entries partly chained.
            try
            {
                InitializeComponent();
                // A null guestInformation is passed through unchanged.
                addFriendsFamilyViewModel = new AddFriendsFamilyViewModel(this, guestInformation);
                this.BindingContext = addFriendsFamilyViewModel;
                txtFirstName.NextView = txtLastName;
                txtLastName.NextView = txtPhoneNo;
                txtPhoneNo.NextView = txtEmail;
                txtPhoneNo.TextLength = 10;
                txtEmail.NextView = txtNote;
                NavigationPage.SetBackButtonTitle(this, string.Empty);
            }
            catch (Exception ex)
            {
                Helpers.LogWriter.WriteLog(Helpers.LogType.Error, "AddFriendsFamilyPage", ex.Message, ex, false);

            }
        }

        #endregion

        #region Events

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // A null or empty email skips the check, so a blank email never shows the message.
            // This handler sets the message but never clears it.
            if(!string.IsNullOrEmpty(addFriendsFamilyViewModel.EmailId) && !addFriendsFamilyViewModel.IsValidateEmail(addFriendsFamilyViewModel.EmailId))
            {
                addFriendsFamilyViewModel.EmailValidationMessage = addFriendsFamilyViewModel.InvalidEmailMessage;
            }
        }

        #endregion
    }
}
