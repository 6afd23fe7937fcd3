/*
 * Loads the apartment key report each time the page appears and exposes it as a bindable list of
 * rows ready for display. Without a connection nothing is requested and the previous list stays. A
 * successful response replaces the list with a freshly built collection, and each row's name,
 * mobile number and user type are rewritten as labeled text.
 */
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Services.Contracts;
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Apartment Key Reports View Model
    /// </summary>
    public class ApartmentKeyReportsViewModel : BaseViewModel
    {
        #region Global Variables
        /// <summary>
        /// Report service resolved once from the Autofac container in the constructor.
        /// </summary>
        private readonly IApartmentKeyReports apartmentKeyReports;
        private ObservableCollection<ApartmentKeys> apartmentKeyReportsList;
        #endregion

        public ApartmentKeyReportsViewModel(Views.BaseContentPage page) : base(page)
        {
            apartmentKeyReports = App.ApplicationContainer.Resolve<IApartmentKeyReports>();
        }

        /// <summary>
        /// Page Appearing
        /// </summary>
        protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            // The override is async void, so exceptions have to be caught here; they hide the
            // dialog and are logged.
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
                    var apartmentKeyReportsDetails = await apartmentKeyReports.AKReportsList();
                    // When IsValidToken returns false, the method returns at this point and the
                    // list is left unchanged.
                    if (!Utilities.GenericUtilities<ApartmentKeysResponse>.IsValidToken(apartmentKeyReportsDetails))
                        return;

                    UserDialogs.Instance.ShowLoading(ConstantMessages.Loading, MaskType.Black);
                    // A response with IsSuccess false leaves the current list as it is.
                    if (apartmentKeyReportsDetails != null && apartmentKeyReportsDetails.IsSuccess)
                    {
                        // An empty or missing key list clears the previous list.
                        if (apartmentKeyReportsDetails.IsSuccess && apartmentKeyReportsDetails.Data != null && apartmentKeyReportsDetails.Data.ApartmentKeysList.Count > 0)
                        {
                            ObservableCollection<ApartmentKeys> apartmentKeyList = new ObservableCollection<ApartmentKeys>();
                            foreach (var key in apartmentKeyReportsDetails.Data.ApartmentKeysList)
                            {
                                // Null or empty parts become empty text. FirstName "Ann" with no
                                // last name gives "Ann " with a trailing space, and the mobile and
                                // resident lines keep their label and spacing even when the value
                                // is empty.
                                ApartmentKeys keyvar = new ApartmentKeys()
                                {
                                    FirstName = $"{(string.IsNullOrEmpty(key.FirstName) ? "" : key.FirstName)} {(string.IsNullOrEmpty(key.LastName) ? "" : key.LastName)}",
                                    MobileNumber = string.Format("Mobile No.      {0}", (string.IsNullOrEmpty(key.MobileNumber) ? "" : key.MobileNumber)),
                                    UserType = string.Format("Resident        {0}", (string.IsNullOrEmpty(key.UserType) ? "" : key.UserType))
                                };
                                apartmentKeyList.Add(keyvar);
                            }
                            // Assigning a new collection, rather than adding to the old one,
                            // raises a single property change for the whole list.
                            ApartmentKeyReportsList = apartmentKeyList;
                        }
                        else
                        {
                            ApartmentKeyReportsList = new ObservableCollection<ApartmentKeys>();
                        }
                    }
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch(Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                LogWriter.WriteLog(LogType.Error, "CurrentPageOnAppearing", "Error while loading ApartmentKeyReport page", ex);
            }
        }

            /// <summary>
            /// Gets or sets the Apartment Key Reports List
            /// </summary>
            public ObservableCollection<ApartmentKeys> ApartmentKeyReportsList
        {
            get
            {
                return apartmentKeyReportsList;
            }

            set
            {
                SetProperty(ref apartmentKeyReportsList, value);
            }
        }
    }
}
