using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using static DRATETIX.Portable.Helpers.Utilities;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// View model for the service history page. It refreshes the cached request list on appearing,
    /// shows it newest first, and handles deleting a request.
    /// </summary>
    public class ServiceHistoryViewModel : BaseViewModel
    {
        #region Private members

        private readonly IRequestServiceHistory ServiceHistoryManager;
        private string infoText;
        private ObservableCollection<RequestServiceEx> serviceList;
        private bool isListVisible;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of <see cref="ServiceHistoryViewModel"/> Class
        /// </summary>
        /// <param name="page"></param>
        public ServiceHistoryViewModel(BaseContentPage page) : base(page)
        {
            // Resolved once from the app-wide Autofac container and reused for every load and
            // delete.
            ServiceHistoryManager = App.ApplicationContainer.Resolve<IRequestServiceHistory>();
            Title = "History";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Info Text property to bind with the UI control
        /// </summary>
        public string InfoText
        {
            get { return infoText; }
            set { SetProperty(ref infoText, value); }
        }

        /// <summary>
        /// Service list Property
        /// </summary>
        public ObservableCollection<RequestServiceEx> ServiceList
        {
            get { return serviceList; }
            set { SetProperty(ref serviceList, value); }
        }

        /// <summary>
        /// Edit command
        /// </summary>
        public ICommand EditClicked { get; protected set; }

        /// <summary>
        /// Delete command
        /// </summary>
        public ICommand DeleteClicked { get; protected set; }

        /// <summary>
        /// Boolean property to change the visibility of result text and group list view
        /// </summary>
        public bool IsListVisible
        {
            get { return isListVisible; }
            set { SetProperty(ref isListVisible, value); }
        }

        /// <summary>
        /// Method which deletes service History
        /// </summary>
        public async void DeleteServiceHistory(RequestServiceEx requestService)
        {
            try
            {
                {
                    // The delete is attempted only when connected. The list and cache are changed
                    // only after the server reports success.
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // Show loading indicator
                        UserDialogs.Instance.ShowLoading(ConstantMessages.Loading,MaskType.Black);
                        // The request is identified to the service only by its RequestId.
                        var response = await ServiceHistoryManager.Delete(requestService.RequestId);

                        // The indicator is hidden before the checks so that the early returns
                        // below cannot leave it showing.
                        UserDialogs.Instance.HideLoading();
                        if (response == null)
                            return;
                        if (!GenericUtilities<string>.IsValidToken(response))
                            return;

                        if (response.IsSuccess)
                        {
                            ServiceList.Remove(requestService);
                            // The item is also removed from the shared cache, because LoadList
                            // rebuilds ServiceList from it. Otherwise the deleted request would
                            // reappear on the next visit.
                            App.appData.ServiceHistoryList.Remove(requestService);
                            // The header count is recomputed so it matches the list after the
                            // removal.
                            InfoText = "All Service Requests ( " + ServiceList.Count + " )"; ;
                        }
                        else if (!response.IsSuccess)
                        {
                            await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, response.Message, ConstantMessages.Ok);
                        }
                    }
                    //showing network error message when device is not connected to internet
                    else
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                }
            }
                
            catch (Exception ex)
            {
                // Hide the loading indicator
                UserDialogs.Instance.HideLoading();

                // Write exception to log file
                LogWriter.WriteLog(LogType.Error, "DeleteServiceHistory",
                    "Error on deleting service history", ex);
            }
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Method to set dynamic data to UI
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task LoadList()
        {
            try
            {
                // Check internet avaliability and proceed
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Show loading indicator
                    UserDialogs.Instance.ShowLoading(ConstantMessages.Loading,MaskType.Black);
                    string date = string.Empty;
                    if (App.appData.ServiceHistoryList != null && App.appData.ServiceHistoryList.Count != 0)
                    {
                         // The newest cached DateTime is sent so the service can return only what
                         // changed since then. It stays empty when nothing is cached yet.
                         date = (from d1 in App.appData.ServiceHistoryList orderby d1.DateTime descending select d1).FirstOrDefault().DateTime;
                    }
                    // Call service history manager to get service data
                    var response = await ServiceHistoryManager.GetServiceHistory(date);

                    // Hide the loading indicator
                    if (response == null)
                    {
                        // The final HideLoading is skipped by this early return, so the indicator
                        // must be hidden here.
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    if (!GenericUtilities<RequestServiceResponse>.IsValidToken(response))
                    {
                        // Same as above: returning without hiding would leave the loading mask on
                        // screen.
                        UserDialogs.Instance.HideLoading();
                       
                        return;
                    }
                    if (App.appData.ServiceHistoryList != null && App.appData.ServiceHistoryList.Count != 0)
                    {
                        // ServiceList is rebuilt from App.appData, not from the response, and only
                        // when that cache holds entries. Otherwise it keeps its earlier value,
                        // which may be null.
                        ServiceList = new ObservableCollection<RequestServiceEx>((from p in App.appData.ServiceHistoryList orderby p.DateTime descending select p).ToList());
                    }
                 
                }
                //showing network error message when device is not connected to internet
                else
                {
                    // When offline, no loading indicator was shown, and the list keeps whatever it
                    // held before.
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                }

                // Hide the loading indicator
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Hide the loading indicator
                UserDialogs.Instance.HideLoading();

                // Write exception to log file
                LogWriter.WriteLog(LogType.Error, "LoadList",
                    "Error while loading service list", ex);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Current page OnAppearing Event handler
        /// </summary>
        protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            try
            {
                // Invoke base method
                base.CurrentPageOnAppearing(sender, eventArgs);

                // Load List elements
                await LoadList();
                // ServiceList is null when LoadList never assigned it, for example when offline on
                // the first visit or when the cache was empty.
                if (ServiceList != null && ServiceList.Count() != 0)
                {
                    //Checking the records more than 30 days ago
                    var latestDate = ServiceList.OrderByDescending(a => a.DateTime).ToList().First();
                    // DateTime is stored as a string and parsed with the current culture. A value
                    // that cannot be parsed throws, is logged below, and leaves InfoText and
                    // IsListVisible unchanged.
                    DateTime StartDate = Convert.ToDateTime(latestDate.DateTime);
                    DateTime EndDate = StartDate.AddDays(30);
                    // Only the 200 newest entries are kept. For example, 250 entries become 200
                    // and the 50 oldest are dropped.
                    if (ServiceList.Count > 200)
                    {
                        ServiceList = new ObservableCollection<RequestServiceEx>((from x in ServiceList
                                                                                   orderby x.DateTime descending
                                                                                   select x).ToList().Take(200));
                    }
                    else if (DateTime.Now >= EndDate)
                    {

                        // This branch runs only with 200 or fewer entries and a newest record at
                        // least 30 days old. For example, with the newest on 1 January, it runs
                        // from 31 January onward. It keeps the entries of the 30 days up to that
                        // newest one, as the notification list does.
                        ServiceList = new ObservableCollection<RequestServiceEx>((from x in ServiceList
                                                                                   orderby x.DateTime descending select x).ToList().Where(s => DateTime.Parse(s.DateTime) >= StartDate.AddDays(-30)));
                    }
                    // Changing the visibility of UI components
                    InfoText = "All Service Requests ( " + ServiceList.Count + " )";
                    IsListVisible = true;
                   
                }
                else
                {
                    IsListVisible = false;
                    InfoText = "There are no service records.";

                }
            }
            catch (Exception e)
            {
                // Write exception to log file
                LogWriter.WriteLog(LogType.Error, "CurrentPageOnAppearing",
                    "Error while loading ServiceHistoryPage",
                    e);
            }
        }

        #endregion
    }
}
