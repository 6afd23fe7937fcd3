/*
 * Code-behind for a visitor-editing page that builds its view model from this page and an optional
 * existing visitor, then shows the view model's visitor list in a ListView. Header taps expand or
 * collapse a visitor row, and delete taps remove a visitor; both then rebind the list through
 * RefreshListView. The Appearing handler reads back what the date-time control and multi-select
 * page left on the view model. It validates departure against arrival and the current time, and
 * syncs the recurring-day selection flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageVisitorPage : BaseContentPage
    {
        /// <summary>
        /// Shared by every handler; if the view model constructor throws, this stays null and later
        /// handlers fail into their own catch blocks, where the error is logged.
        /// </summary>
        ManageVisitorModel viewModel;

        public ManageVisitorPage(Models.VisitorModel existingVisitor = null)
        {
            InitializeComponent();
            try
            {
                this.BindingContext = viewModel = new ManageVisitorModel(this, existingVisitor);
                // Pages pushed from here show a back button with no title text.
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                Visitors.ItemsSource = viewModel.Visitors;

            }
            catch (Exception e)
            {
                LogWriter.WriteLog(LogType.Error, nameof(ManageVisitorPage), e.Message, e, false);
            }
        }

        private void Header_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The sender is the tapped header layout; its first child's BindingContext holds
                // the visitor's temporary id, which is parsed as a Guid, so a non-Guid value
                // throws and is logged.
                var HeaderAccordionDesign = (StackLayout)((StackLayout)sender).Children[0];

                Guid visitorTemporaryId = new Guid(Convert.ToString(HeaderAccordionDesign.BindingContext));

                List<Visitor> lstLoadAllVisitors = viewModel.Visitors;

                // With a single visitor the header does nothing, so that visitor never collapses.
                if (lstLoadAllVisitors.Count == 1)
                    return;

                // An unmatched id gives null, and the property read below then throws into the
                // catch.
                Visitor selectedVisitor = lstLoadAllVisitors.FirstOrDefault(a => a.TempVisitorId == visitorTemporaryId);

                // Collapsing shows the down arrow and expanding shows the up arrow; the arrow
                // stays visible either way.
                if (selectedVisitor.IsVisitorVisible == true)
                {
                    selectedVisitor.IsVisitorVisible = false;
                    selectedVisitor.ArrowDirectionImageSource = "DRATETIX.Portable.Images.ic_arrow_down.svg";
                    selectedVisitor.IsHeaderArrowVisible = true;
                }
                else
                {
                    selectedVisitor.IsVisitorVisible = true;
                    selectedVisitor.ArrowDirectionImageSource = "DRATETIX.Portable.Images.ic_arrow_up.svg";
                    selectedVisitor.IsHeaderArrowVisible = true;
                }

                // The same list instance is assigned back so the Visitors setter runs before the
                // list is rebound.
                viewModel.Visitors = lstLoadAllVisitors;

                RefreshListView(viewModel.Visitors);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(Header_Clicked), "Error while header click in visitors", ex);
            }
        }

        private void DeleteVisitorLocally_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The tapped delete image sits in the row layout, whose first child carries the
                // visitor's temporary id.
                var itemStackLayout = ((FFImageLoading.Forms.CachedImage)sender).Parent;

                var stackLayout = ((Xamarin.Forms.StackLayout)itemStackLayout).Children[0];

                Guid visitorTemporaryId = new Guid(Convert.ToString(stackLayout.BindingContext));

                List<Visitor> visitors = viewModel.Visitors;

                Visitor visitorToRemove = visitors.FirstOrDefault(a => a.TempVisitorId == visitorTemporaryId);

                // An unknown id leaves the list as it is, but the list is still rebound.
                if (visitorToRemove != null)
                    visitors.Remove(visitorToRemove);

                viewModel.BindVisitorList();
                // Visitors is set to the list captured before the removal, after BindVisitorList
                // has run.
                viewModel.Visitors = visitors;
                RefreshListView(viewModel.Visitors);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(DeleteVisitorLocally_Tapped), "Error while deleting local visitors", ex);
            }
        }

        private void ContentPage_Appearing(System.Object sender, System.EventArgs e)
        {
            try
            {
                // A picked date-time goes to the start or the end according to IsStartDate, and
                // then the whole range is rechecked.
                if (viewModel.dateTimeControl != null)
                {
                    DateTime dateTime = viewModel.dateTimeControl.Value;

                    if (viewModel.IsStartDate)
                    {
                        viewModel.StartDateTime = dateTime;
                        // The text is built from the abbreviated weekday, month and day plus the
                        // culture's short time.
                        viewModel.DisplayStartDate = String.Format("{0:ddd, MMM d} at {1:t}", viewModel.StartDateTime, viewModel.StartDateTime);
                    }
                    else
                    {
                        viewModel.EndDateTime = dateTime;
                        viewModel.DisplayEndDate = String.Format("{0:ddd, MMM d} at {1:t}", viewModel.EndDateTime, viewModel.EndDateTime);
                    }

                    TimeSpan timeFrom = viewModel.StartDateTime.TimeOfDay.StripMilliseconds();
                    TimeSpan timeTo = viewModel.EndDateTime.TimeOfDay.StripMilliseconds();
                    TimeSpan currentTime = DateTime.Now.TimeOfDay.StripMilliseconds();

                    // The checks run in order: an end already past (an earlier day, or today with
                    // the end time before now), then a start day after the end day, then a
                    // same-day range where the end time is not after the start time. For example,
                    // a same-day range from 10:00 to 10:00 reaches the third branch.
                    if (viewModel.EndDateTime.Date < DateTime.Now.Date || (viewModel.EndDateTime.Date == DateTime.Now.Date && timeTo < currentTime))
                    {
                        viewModel.IsDateInCorrectMessageShow = true;
                        viewModel.IsSaveButtonEnable = false;
                        viewModel.ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                        return;
                    }
                    else if (viewModel.StartDateTime.Date > viewModel.EndDateTime.Date)
                    {
                        viewModel.IsDateInCorrectMessageShow = true;
                        viewModel.IsSaveButtonEnable = false;
                        viewModel.ErrorMessageForDate = "Please reconfirm your visitor departure date to make sure that it is after the expected arrival.";
                        return;
                    }
                    else if (viewModel.StartDateTime.Date == viewModel.EndDateTime.Date && timeTo <= timeFrom)
                    {
                        // This branch disables Save without setting ErrorMessageForDate, so any
                        // earlier message text stays shown.
                        viewModel.IsDateInCorrectMessageShow = true;
                        viewModel.IsSaveButtonEnable = false;
                        return;
                    }
                    else
                    {
                        // Save is enabled only when every check above passes.
                        viewModel.IsSaveButtonEnable = true;
                        viewModel.IsDateInCorrectMessageShow = false;
                    }
                }
                if (viewModel.multiPage != null)
                {

                    // Each recurring day is marked selected exactly when its Id appears in the
                    // selection returned by the multi-select page.
                    List<Models.RecurringDays> selectedRecurringDayList = viewModel.multiPage.GetSelection();

                    if (viewModel.RecurringDays != null)
                    {
                        foreach (Models.RecurringDays item in viewModel.RecurringDays)
                        {
                            if (selectedRecurringDayList.Exists(x => x.Id == item.Id))
                            {
                                item.IsSelected = true;
                            }
                            else
                            {
                                item.IsSelected = false;
                            }
                        }
                    }
                    // Assigning the collection to itself makes its setter run again.
                    viewModel.RecurringDays = viewModel.RecurringDays;
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(ContentPage_Appearing), ex.Message, ex);
            }
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            ((ViewCell)sender).View.BackgroundColor = Color.White;
        }

        public void RefreshListView(object source)
        {
            try
            {
                // Clearing ItemsSource first means that passing the same list instance still
                // rebinds the rows.
                this.Visitors.ItemsSource = null;
                this.Visitors.SetBinding(ListView.ItemsSourceProperty, new Binding { Source = source });
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(RefreshListView), ex.Message, ex);
            }
        }

        /// <summary>
        /// To scroll the list to the last visitor when a new visitor is added
        /// </summary>
        public void ScrollVisitorsList(List<Visitor> lstVisitors)
        {
            try
            {
                // Last throws on an empty list; that exception is caught and logged, and no scroll
                // happens.
                var lastItem = lstVisitors.Last();
                Visitors.ScrollTo(lastItem, ScrollToPosition.Start, true);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, nameof(ScrollVisitorsList), ex.Message, ex);
            }
        }
    }
}
