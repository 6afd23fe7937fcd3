/*
 * Loads the current user's past visitors and lets them delete them. The constructor resolves the
 * visitor service. When connected, it schedules a main-thread load that keeps Basic guests whose
 * departure is before now and maps each guest to a display model with formatted labels and a
 * blocked flag. It then splits the models by IsPrivate into MyVisitors and SharedVisitors and sets
 * a count label for each. The two delete methods send the model's Id to the same service call. On
 * success each edits only its own list and label, so they rely on the load having filled those
 * lists first.
 */
using System;
using System.Collections.Generic;
using DRATETIX.Entities.Request;
using System.Collections.ObjectModel;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Entities;
using Autofac;
using System.Linq;
using Xamarin.Forms;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using System.Threading.Tasks;
using DRATETIX.Entities.Response;
using Plugin.Connectivity;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Splits visitors whose departure has passed into private and shared lists and deletes them
    /// from the server.
    /// </summary>
    public class PastVisitorsViewModel : BaseViewModel
    {
        #region Declaration

        /// <summary>
        /// Holds private past visitors; stays null when the page opened offline or the load failed
        /// before assignment.
        /// </summary>
        ObservableCollection<VisitorModel> myVisitors;
        ObservableCollection<VisitorModel> sharedVisitors;
        /// <summary>
        /// Label text of the form "My Visitors (n)", recomputed from the list count whenever the
        /// list changes.
        /// </summary>
        string myVisitorsCount;
        string sharedVisitorsCount;
        /// <summary>
        /// Resolved once in the constructor and shared by the load and both delete methods.
        /// </summary>
        private readonly IVisitorManager visitorManager;

        #endregion

        #region Constructor

        public PastVisitorsViewModel(Views.BaseContentPage page) : base(page)
        {
            try
            {
                // Set before the connectivity check, so the title appears even when the load is
                // skipped.
                this.Title = "Visitors";
                // The tab flag is set only on iOS.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    IsTabVisible = true;
                }
                // Resolved before the offline return, so the delete methods still have a service
                // once connectivity comes back.
                visitorManager = App.ApplicationContainer.Resolve<IVisitorManager>();
                // Offline, the alert is shown and the lists stay null, so the counts bind as
                // empty.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    // The alert is not awaited, so the constructor returns while the alert is
                    // still showing.
                    Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                    return;
                }
                // Loads the list without blocking the constructor; the lists are set on the main
                // thread once the call finishes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The async lambda runs as async void on the main thread, so this inner catch
                    // is the only place its exceptions are seen; the outer catch never receives
                    // them.
                    try
                    {
                // GetVisitorsList takes no filter; all past-visitor filtering happens client side
                // below.
                var response = await this.visitorManager.GetVisitorsList();

                // Starts empty so that a null, failed or dataless response still produces two
                // empty lists and counts of 0.
                var pastVisitors = new List<GuestInformation>();

                // A guest is past when its parsed departure is before now and it is Basic.
                // Convert.ToDateTime returns DateTime.MinValue for a null string, so a guest with
                // no departure counts as past. An unparsable date throws, which the inner catch
                // logs, and the lists stay unset.
                if (response != null && response.IsSuccess && response.Data != null && response.Data.GuestDetailsList != null)
                {
                    //past visitors
                    pastVisitors = response.Data.GuestDetailsList.Where(x => Convert.ToDateTime(x.DepartureDate) < DateTime.Now && x.GuestType == GuestType.Basic).ToList();
                }
                //past visitors
                ObservableCollection<VisitorModel> myVisitorList = new ObservableCollection<VisitorModel>();
                // New collections are built and then assigned whole, so each list property raises
                // one change rather than one per added item.
                ObservableCollection<VisitorModel> sharedVisitorList = new ObservableCollection<VisitorModel>();

                foreach (var item in pastVisitors)
                {
                    // A missing name part becomes empty, so a guest with only a first name gets
                    // that name plus a trailing space.
                    string FullName = string.Format("{0} {1}", string.IsNullOrEmpty(item.FirstName) ? "" : item.FirstName, string.IsNullOrEmpty(item.LastName) ? "" : item.LastName);

                    // A shared guest added by someone other than the current card holder is
                    // blocked and disabled; a private guest never is.
                    bool isBlocked = !item.IsPrivate && item.AddedBy != App.appData?.UserData?.CardHolderId;
                    // Arrival and Departure show the abbreviated weekday, month and day, then the
                    // short time, all in the current culture; an empty date gives an empty label.
                    // The Mobile label keeps its prefix even when the number is empty.
                    // MobileNumber, FirstName and LastName keep the raw values for editing.
                    var Visitormodel = new VisitorModel
                    {
                        Id = item.GuestId,
                        Name = FullName,
                        OriginalArrival = item.ArrivalDate,
                        OriginalDeparture = item.DepartureDate,
                        FirstName = item.FirstName,
                        LastName = item.LastName,
                        MobileNumber = item.Mobile,
                        EmailId = string.IsNullOrEmpty(item.EmailId) ? "" : item.EmailId,
                        Mobile = string.Format("Mobile No.   {0}", string.IsNullOrEmpty(item.Mobile) ? "" : item.Mobile),
                        Arrival = (string.IsNullOrEmpty(item.ArrivalDate)) ? string.Empty : string.Format("Arrival           {0:ddd, MMM d} at {1:t}",
                              Convert.ToDateTime(item.ArrivalDate), Convert.ToDateTime(item.ArrivalDate)),
                        Departure = (string.IsNullOrEmpty(item.DepartureDate)) ? string.Empty : string.Format("Departure     {0:ddd, MMM d} at {1:t}",
                            Convert.ToDateTime(item.DepartureDate), Convert.ToDateTime(item.DepartureDate)),
                        GuestType = item.GuestType.ToString(),
                        IsPrivate = item.IsPrivate,
                        Notes = string.IsNullOrEmpty(item.Notes) ? "" : item.Notes,
                        NotifyAtCheckIn = item.NotifyAtCheckIn,
                        Recurring = item.Recurring,
                        IsBlocked = isBlocked,
                        Enable = !isBlocked,
                        AddedBy = item.AddedBy,
                        IsUpcoming = item.IsUpcoming
                    };

                    // Private guests go to My Visitors and all others to Shared Visitors.
                    if (Visitormodel.IsPrivate)
                    {
                        myVisitorList.Add(Visitormodel);

                    }
                    else
                    {
                        sharedVisitorList.Add(Visitormodel);

                    }
                }
                // Assigned before its count line, because the count is read back through the
                // property.
                MyVisitors = myVisitorList;
                // Counts are set from the lists at load and updated again on each delete.
                MyVisitorsCount = string.Format("My Visitors ({0})", MyVisitors.Count.ToString());
                SharedVisitors = sharedVisitorList;
                SharedVisitorsCount = string.Format("Shared Visitors ({0})", SharedVisitors.Count.ToString());
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog(LogType.Error, "PastVisitorsViewModel", "Error while loading PastVisitor page", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches only the synchronous part: resolving the service, the connectivity check
                // and scheduling the load.
                LogWriter.WriteLog(LogType.Error, "PastVisitorsViewModel", "Error while loading PastVisitor page", ex);
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Async void: errors are logged in the catch because no caller can await them. A failed
        /// response leaves the list unchanged and shows no message.
        /// </summary>
        public async void DeleteVisitorAsync(VisitorModel model)
        {
            try
            {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                    // The model's Id holds the guest id copied from GuestId during the load.
                    ServiceResponse<string> response = await visitorManager.DeleteVisitor(model.Id);
                    // A null response ends the method silently, with no alert and no change to the
                    // list.
                    if (response == null) return;
                    if (response.IsSuccess)
                    {
                        // The row is removed only after the server confirms the delete.
                        MyVisitors.Remove(model);
                        // Remove on the ObservableCollection updates the bound list in place; only
                        // the label needs setting again.
                        MyVisitorsCount = string.Format("My Visitors ({0})", MyVisitors.Count.ToString());
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.RecordDeleted, ConstantMessages.Ok);
                    }
                }
                    else
                    {
                        // Offline, no server call is made and the list is unchanged.
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                    }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "DeleteVisitorAsync", "Error on deleting visitor", ex);
            }
        }

        /// <summary>
        /// Same flow as the private delete, applied to the shared list.
        /// </summary>
        public async void DeleteSharedVisitorAsync(VisitorModel model)
        {
            try
            {

                if (CrossConnectivity.Current.IsConnected)
                {
                    ServiceResponse<string> response = await visitorManager.DeleteVisitor(model.Id);
                    if (response == null) return;
                    if (response.IsSuccess)
                    {
                        SharedVisitors.Remove(model);
                        // Convert.ToString gives the same digits as ToString here, so both labels
                        // have the same form.
                        SharedVisitorsCount = string.Format("Shared Visitors ({0})", Convert.ToString(SharedVisitors.Count));
                        await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.RecordDeleted, ConstantMessages.Ok);

                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(ConstantMessages.GaldarixResident, ConstantMessages.NetworkError, ConstantMessages.Ok);
                }
            }
            catch (Exception ex)
            {

                LogWriter.WriteLog(LogType.Error, "DeleteSharedVisitorAsync", "Error on deleting shared visitor", ex);
            }
        }
        #endregion
        #region Property

        public ObservableCollection<VisitorModel> MyVisitors
        {
            get => myVisitors;
            set => SetProperty(ref myVisitors, value, nameof(MyVisitors));
        }
        public ObservableCollection<VisitorModel> SharedVisitors
        {
            get => sharedVisitors;
            set => SetProperty(ref sharedVisitors, value, nameof(SharedVisitors));
        }
        public string MyVisitorsCount
        {
            get => myVisitorsCount;
            set => SetProperty(ref myVisitorsCount, value, nameof(MyVisitorsCount));
        }
        public string SharedVisitorsCount
        {
            get => sharedVisitorsCount;
            set => SetProperty(ref sharedVisitorsCount, value, nameof(SharedVisitorsCount));
        }
        /// <summary>
        /// A plain auto-property with no change notification, so only the value set in the
        /// constructor is seen by bindings created afterwards.
        /// </summary>
        public bool IsTabVisible { get; set; }
        #endregion
    }
}
